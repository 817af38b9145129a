/*
 * Exercises client helpers one at a time: password and AES conversion, event naming, packing of
 * addresses and strings, parsing of a relay server list, and routing of connections through a
 * relay. SetRetranslator changes what later ViaRetranslator and ConnectClient calls answer, as the
 * last test shows by calling it twice.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using GalvoRia.BaseClient;
using GalvoRia.Realtime.BaseTypes;
using GalvoRia.Realtime.BaseTypes.Enums;
using GalvoRia.Realtime.BaseTypes.Structs;
using GalvoRia.Users.BaseTypes;
using Xunit;

namespace GalvoRia.Tests
{
    public class UsersAndRealtimeTests
    {
        [Fact]
        public void TypedPasswordsAreStoredAsBase64Md5()
        {
            // Compares against the stored form of the text. With false as the second argument, the
            // text is taken as already stored and comes back unchanged.
            Assert.Equal("X04CY1muQyGdumbhnZBRoM==", PasswordHelper.ConvertPassword("password"));
            Assert.Equal("already-converted", PasswordHelper.ConvertPassword("already-converted", false));
        }

        [Fact]
        public void AesHelperDecryptsWhatItEncrypts()
        {
            byte[] secret = AESCryptography.AESEncrypt("config of user 7");

            // The 16-character text encrypts to 32 bytes. Sixteen zero bytes must fail with
            // CryptographicException or a type derived from it.
            Assert.Equal(32, secret.Length);
            Assert.Equal("config of user 7", AESCryptography.AESDecrypt(secret));
            Assert.ThrowsAny<CryptographicException>(() => AESCryptography.AESDecrypt(new byte[16]));
        }

        [Fact]
        public void EventNamesMarkTheSubstreamOnlyForSignalEvents()
        {
            // The signal-loss name gains a substream suffix for substream 1, but the
            // recording-start name does not. A tag with no name throws KeyNotFoundException.
            Assert.Equal("Потеря видеосигнала субпотока", RealTime.EventNameByTag(EventTag.VideoOff, 1));
            Assert.Equal("Потеря видеосигнала", RealTime.EventNameByTag(EventTag.VideoOff));
            Assert.Equal("Начало видеозаписи", RealTime.EventNameByTag(EventTag.VideoStart, 1));
            Assert.Throws<System.Collections.Generic.KeyNotFoundException>(() => RealTime.EventNameByTag(EventTag.External));
        }

        [Fact]
        public void AddressesAndStringsConvertBothWays()
        {
            int ip = ClientService.ipAddressToInt32("127.0.0.1");

            // The octets lie in memory in text order, so 127 is the first byte BitConverter reads.
            Assert.Equal(BitConverter.ToInt32(new byte[] { 127, 0, 0, 1 }, 0), ip);
            Assert.Equal("127.0.0.1", ClientService.Int32ToIPAddress(ip));
            Assert.Equal("камера", ClientService.ByteArrayToString(ClientService.StringToByteArray("камера")));
            Assert.Null(ClientService.ByteArrayToString(new byte[] { 5, 1 }));

            // Writes a count of 2 and then two length-prefixed strings. A count of 9 with nothing
            // after it gives null.
            var ms = new MemoryStream();
            var w = new BinaryWriter(ms);
            w.Write(2); w.Write("a"); w.Write("b");
            Assert.Equal(new[] { "a", "b" }, ClientService.ByteArrayToStringArray(ms.ToArray()));
            Assert.Null(ClientService.ByteArrayToStringArray(BitConverter.GetBytes(9)));
        }

        [Fact]
        public void ARelayListWithABrokenServerRecordIsRefusedWhole()
        {
            // The first record claims 1000 channels but carries only 4 state bytes. That one
            // record makes the whole two-server list throw InvalidDataException.
            var broken = new ServerConfig { InputFormat = InputFormat.GALVORIA, Version = 30, ServerName = "a", ChannelCount = 1000, RealTimeState = new byte[] { 9, 9, 9, 9 } };
            var whole = new ServerConfig { InputFormat = InputFormat.GALVORIA, Version = 30, ServerName = "b", ChannelCount = 2, RealTimeState = new byte[2] };
            byte[] buf = new RetranslatorConfig { Version = 1, ServerCount = 2, IPaddress = new[] { 11, 12 }, ServerConfig = new[] { broken, whole } }.ToByteArray();

            Assert.Throws<InvalidDataException>(() => new RetranslatorConfig(buf));
            // A single server's record that is cut short still reads as an unknown server.
            Assert.Equal(InputFormat.UNKNOWN, new ServerConfig(new byte[] { 2, 30 }).InputFormat);
        }

        [Fact]
        public void RelayedServerIsReachedAtTheRelayOnTheNextPort()
        {
            int server = ClientService.ipAddressToInt32("127.0.0.5");
            int relay = ClientService.ipAddressToInt32("127.0.0.1");
            // Listens on a free loopback port, and the relay is the loopback address, so a
            // connection routed through the relay lands here.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            try
            {
                // The list holds the relay and the server, so the server is reached through the
                // relay and sits at index 1.
                ClientService.SetRetranslator(new[] { relay, server }, relay);
                int access;

                Assert.True(ClientService.ViaRetranslator(server, out access));
                Assert.Equal(relay, access);
                Assert.Equal(1, ClientService.ServerIndexByAddress(server));

                // Asking for port - 1 on the server must connect to the relay on the next port,
                // with a 10-second receive timeout.
                using (TcpClient client = ClientService.ConnectClient(server, port - 1))
                {
                    Assert.NotNull(client);
                    Assert.Equal(port, ((IPEndPoint)client.Client.RemoteEndPoint).Port);
                    Assert.Equal(10000, client.ReceiveTimeout);
                }

                // Once the server is off the list, it is reached directly at its own address.
                ClientService.SetRetranslator(new[] { relay }, relay);
                Assert.False(ClientService.ViaRetranslator(server, out access));
                Assert.Equal(server, access);
            }
            finally
            {
                listener.Stop();
            }
        }
    }
}

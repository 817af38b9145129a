/*
 * Reads and writes a versioned list of servers. The data starts with a version byte and a 32-bit
 * count, and each server is then stored as a 32-bit address followed by a ServerConfig record.
 */
using System;
using System.IO;

namespace GalvoRia.Realtime.BaseTypes.Structs
{
    public struct RetranslatorConfig
    {
        public byte Version;
        public int ServerCount;
        public int[] IPaddress;
        public ServerConfig[] ServerConfig;

        public RetranslatorConfig(byte[] buf)
            : this()
        {
            using (MemoryStream MemoryStream = new MemoryStream(buf))
            {
                BinaryReader reader = new BinaryReader(MemoryStream);
                Version = reader.ReadByte();
                ServerCount = reader.ReadInt32();
                // Каждый сервер занимает не меньше 5 байт (адрес и формат входа).
                if (ServerCount < 0 || ServerCount > (MemoryStream.Length - MemoryStream.Position) / 5)
                    throw new InvalidDataException();
                // Each server needs at least 5 bytes: a 4-byte address plus the one-byte format of
                // an UNKNOWN entry. So 101 bytes left after the count allow at most 20 servers. A
                // truncated entry still throws EndOfStreamException out of this constructor.
                IPaddress = new int[ServerCount];
                ServerConfig = new ServerConfig[ServerCount];
                for (int i = 0; i < ServerCount; i++)
                {
                    IPaddress[i] = reader.ReadInt32();
                    ServerConfig[i] = new ServerConfig(reader);
                }
            }
        }
        public byte[] ToByteArray()
        {
            byte[] buf;
            using (MemoryStream MemoryStream = new MemoryStream())
            {
                BinaryWriter writer = new BinaryWriter(MemoryStream);
                writer.Write(Version);
                writer.Write(ServerCount);
                // The loop runs ServerCount times, so IPaddress and ServerConfig must each hold at
                // least that many entries.
                for (int i = 0; i < ServerCount; i++)
                {
                    writer.Write(IPaddress[i]);
                    ServerConfig[i].ToByteArray(writer);
                }
                buf = MemoryStream.ToArray();
            }
            return buf;
        }
    }
}

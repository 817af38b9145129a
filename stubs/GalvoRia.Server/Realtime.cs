// Stand-in for the GalvoRia video server (see GalvoRiaServer.cs): port 4500 (server and channel
// requests of 022, the kept watching connection, writer settings through the realtime port, and
// 026's users after a Curve25519 key exchange) and port 4800 (017's writer settings).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using GalvoRia.Archive.BaseTypes.Enums;
using GalvoRia.Archive.WriterBase.Enums;
using GalvoRia.BaseClient;
using GalvoRia.Realtime.BaseTypes;
using GalvoRia.Realtime.BaseTypes.Enums;
using GalvoRia.Realtime.BaseTypes.Structs;
using GalvoRia.Users.BaseTypes;
using GalvoRia.Users.BaseTypes.Enums;

namespace GalvoRia.Server
{
    public partial class GalvoRiaServer
    {
        private const byte WriterVersion = 3;

        private static readonly Dictionary<Tag, WriterTag> WriterOverRealtime = new Dictionary<Tag, WriterTag>
        {
            { Tag.GetWriterParameters, WriterTag.GetWriterParam },
            { Tag.SetWriterParameters, WriterTag.SetWriterParam },
            { Tag.CheckWriter, WriterTag.CheckWriter },
            { Tag.SetWorkState, WriterTag.SetWorkState },
            { Tag.SetExternalEventRecord, WriterTag.SetExternalEventRecord }
        };

        private static readonly Tag[] UserTags =
        {
            Tag.GetAllAdministrators, Tag.CheckUser, Tag.GetUser, Tag.UpdateUser, Tag.CreateNewUser, Tag.GetAllUsers,
            Tag.GetAllServers, Tag.IsInstaller, Tag.GetAllUsersString, Tag.GetPolyscreenShapes, Tag.SetPolyscreenShapes, Tag.GetAllInstallers
        };

        /// <summary>
        /// One feature byte a channel: every camera is a network camera with a sub-stream, the
        /// other bits follow its settings.
        /// </summary>
        private byte[] Features()
        {
            return Channels.Select(ch => (byte)(RealTime.SUPPORTS_SUBCHANNEL | RealTime.IS_IP |
                (ch.Params.PTZProtocol != "" ? RealTime.IS_PTZ : 0) |
                (ch.Params.FreeLiveAccess ? RealTime.FREE_LIVE_ACCESS : 0) |
                (ch.Params.FreeArchiveAccess ? RealTime.FREE_ARCHIVE_ACCESS : 0) |
                (ch.Params.EmergencyMode ? RealTime.EMERGENCY_MODE : 0))).ToArray();
        }

        private byte[] Config()
        {
            return new ServerConfig { InputFormat = InputFormat.GALVORIA, Version = Version, ServerName = Name, ChannelCount = Channels.Count, RealTimeState = Features() }.ToByteArray();
        }

        /// <summary>
        /// The high byte of a request tag carries the user index of a watching client; a reply
        /// carries the low byte alone.
        /// </summary>
        private byte[] Realtime(Connection c, byte[] head, byte[] body, ref byte tag)
        {
            switch ((Tag)tag)
            {
                case Tag.Config: return Config();
                case Tag.RealTimeState: return Features();
                case Tag.GetServerName: return ClientService.StringToByteArray(Name);
                case Tag.GetRecordState: return Channels.Select(ch => (byte)RecordState(ch)).ToArray();
                case Tag.GetOnlineState: return OnLineState.ToByteArray(Channels.Select(ch => ch.Signal ? OnLineState.OnLineOnLineState : OnLineState.OffLineOnLineState).ToArray());
                case Tag.Connect: return Identify(c, body, ref tag);
                case Tag.MotionDetect:
                    // The watched cameras: an empty list watches the server alone.
                    c.Cameras = body ?? new byte[0];
                    tag = NoAnswer;
                    return null;
                case Tag.Close:
                    c.Watching = false;
                    tag = NoAnswer;
                    return null;
                case Tag.PublicKey: return KeyExchange(c, body, ref tag);
            }
            if (UserTags.Contains((Tag)tag))
                return UserRequest(c, body, ref tag);
            if (WriterOverRealtime.ContainsKey((Tag)tag))
                return Writer(c, WriterOverRealtime[(Tag)tag], head[2], body, ref tag);

            Channel ch = head[2] < Channels.Count ? Channels[head[2]] : null;
            if (ch != null)
                switch ((Tag)tag)
                {
                    case Tag.GetPictureFormats: return PictureFormat.PictureFormatArrayToByteArray(PictureFormats);
                    case Tag.GetChannelParam: return ch.Params.ToByteArray(Version, 0);
                    case Tag.SetChannelParam: return SetChannelParameters(head[2], ch, body, ref tag);
                    case Tag.GetCameraName:
                        return Write(w =>
                        {
                            w.Write(ch.Params.CameraName);
                            w.Write(ch.Params.ViewName);
                            w.Write(ch.Params.ViewTime);
                            w.Write(ch.Params.OriginalOSD);
                        });
                    case Tag.GetDetectorState:
                        // The motion detector runs where the writer records on its events.
                        return new[] { (byte)(ch.Writer.WorkMode == ChanelWorkMode.RecordOnEvent || ch.Writer.WorkMode == ChanelWorkMode.RecordOnEvents ? WorkState.On : WorkState.Off) };
                }
            tag = Error;
            return null;
        }

        /// <summary>
        /// A known login that is not blocked gets a user index in the header's camera field and
        /// the server's config, then the server clock; from then on the connection receives the
        /// notifications. An unknown one gets 65535 there.
        /// </summary>
        private byte[] Identify(Connection c, byte[] body, ref byte tag)
        {
            string login = ClientService.ByteArrayToString(body);
            UserData user = login == null ? null : Users[login];
            if (user == null || user.Fdel)
            {
                c.Send(tag, 0, 0xFF, 0xFF, null);
            }
            else
            {
                ushort index = m_nextUser;
                m_nextUser = (ushort)(m_nextUser % 254 + 1);
                c.Send(tag, 0, (byte)index, 0, Write(w =>
                {
                    w.Write(Guid.NewGuid().ToByteArray());
                    w.Write(Version);
                    w.Write((byte)0);
                    w.Write(Config());
                }));
                c.Send((byte)Tag.SendDateTime, 0, (byte)Channels.Count, 0, BitConverter.GetBytes(DateTime.Now.ToBinary()));
                c.Watching = true;
            }
            tag = NoAnswer;
            return null;
        }

        private byte[] SetChannelParameters(byte channel, Channel ch, byte[] body, ref byte tag)
        {
            ChannelParameters cp = new ChannelParameters();
            int audioCodec = 0;
            try
            {
                cp.FromByteArray(body, Version, ref audioCodec);
            }
            catch
            {
                tag = Error;
                return null;
            }
            string name = ch.Params.CameraName;
            ch.Params = cp;
            if (name != cp.CameraName)
                Push(c => true, Tag.NewCameraName, channel, null);
            return null;
        }

        private static ExtendedWorkState RecordState(Channel ch)
        {
            if (ch.Writer.State != WorkState.On)
                return ExtendedWorkState.RecordOff;
            if (ch.Writer.WorkMode == ChanelWorkMode.ConstantRecord)
                return ExtendedWorkState.ConstantRecordOn;
            bool external = ch.Writer.WorkMode == ChanelWorkMode.RecordOnExternalEvent || ch.Writer.WorkMode == ChanelWorkMode.RecordOnEvents;
            return external && ch.ExternalEvent ? ExtendedWorkState.RecordOnEventOn : ExtendedWorkState.RecordOnEventReady;
        }

        /// <summary>
        /// Writer settings of one channel, on port 4800 or through the realtime port; a changed
        /// record state goes to the clients that watch the camera.
        /// </summary>
        private byte[] Writer(Connection c, WriterTag op, byte channel, byte[] body, ref byte tag)
        {
            Channel ch = channel < Channels.Count ? Channels[channel] : null;
            bool hasArgument = op != WriterTag.SetWorkState && op != WriterTag.SetExternalEventRecord || body != null && body.Length == 1;
            if (ch == null || !hasArgument)
            {
                tag = Error;
                return null;
            }
            ExtendedWorkState state = RecordState(ch);
            switch (op)
            {
                case WriterTag.GetWriterParam: return ch.Writer.ToArray(WriterVersion);
                case WriterTag.CheckWriter: return new[] { WriterVersion };
                case WriterTag.SetWorkState: ch.Writer.State = (WorkState)body[0]; break;
                case WriterTag.SetExternalEventRecord: ch.ExternalEvent = body[0] != 0; break;
                case WriterTag.SetWriterParam:
                    // A version 0 block ends before the stream byte, which then stays MainStream.
                    if (body == null || body.Length < 20)
                    {
                        tag = Error;
                        return null;
                    }
                    ch.Writer.FromArray(body);
                    break;
                default:
                    tag = Error;
                    return null;
            }
            if (RecordState(ch) != state)
                Push(w => w.Cameras.Contains(channel), Tag.Beep, channel, new[] { (byte)RecordState(ch) });
            return null;
        }

        private static byte[] KeyExchange(Connection c, byte[] body, ref byte tag)
        {
            if (body == null || body.Length != 32)
            {
                tag = Error;
                return null;
            }
            byte[] key = new byte[32];
            RandomNumberGenerator.Create().GetBytes(key);
            key = Elliptic.Curve25519.ClampPrivateKey(key);
            c.SessionKey = Elliptic.Curve25519.GetSharedSecret(key, body);
            return Elliptic.Curve25519.GetPublicKey(key);
        }

        /// <summary>
        /// A user request is [IV length][IV][AES-CBC of login, password and arguments] under the
        /// key of the last exchange; the answer goes back under the same key and IV, a refusal as
        /// a bare error tag.
        /// </summary>
        private byte[] UserRequest(Connection c, byte[] body, ref byte tag)
        {
            Tag request = (Tag)tag;
            try
            {
                using (Aes aes = Aes.Create())
                {
                    aes.Key = c.SessionKey;
                    aes.IV = body.Skip(1).Take(body[0]).ToArray();
                    byte[] plain = aes.CreateDecryptor().TransformFinalBlock(body, 1 + body[0], body.Length - 1 - body[0]);
                    byte[] answer = UserAnswer(request, new BinaryReader(new MemoryStream(plain)), ref tag);
                    if (answer == null || tag != (byte)request)
                        return null;
                    return aes.CreateEncryptor().TransformFinalBlock(answer, 0, answer.Length);
                }
            }
            catch
            {
                tag = Error;
                return null;
            }
        }

        private byte[] UserAnswer(Tag request, BinaryReader r, ref byte tag)
        {
            string login = r.ReadString();
            string password = r.ReadString();
            UserData user = Users[login];
            if (user == null || user.Fdel && request != Tag.GetUser)
                return Refuse(Tag.AccessDenied, ref tag);
            if (user.Password != password)
                return Refuse(Tag.AccessDeniedInvalidPassword, ref tag);
            bool admin = user.CurrentUserGroup == UserGroup.Administrator;
            switch (request)
            {
                case Tag.GetUser:
                    string other = r.ReadString();
                    if (other != login && !admin)
                        return Refuse(Tag.AccessDeniedNoRights, ref tag);
                    return Users[other] == null ? null : Users[other].ToByteArray();
                case Tag.IsInstaller: return new[] { (byte)(user.CurrentUserGroup == UserGroup.Installer ? 1 : 0) };
                case Tag.GetAllServers: return Strings(user.AccessServers.Select(s => s.Value).ToArray());
                case Tag.GetPolyscreenShapes: return Users.PolyscreenShapes;
                case Tag.SetPolyscreenShapes:
                    Users.PolyscreenShapes = r.ReadBytes(r.ReadInt32());
                    return null;
            }
            if (!admin)
                return Refuse(Tag.AccessDeniedNoRights, ref tag);
            switch (request)
            {
                case Tag.CheckUser: return new[] { (byte)(Users[r.ReadString()] != null ? 1 : 0) };
                case Tag.GetAllUsers: return UserList(u => true);
                case Tag.GetAllAdministrators: return UserList(u => u.CurrentUserGroup == UserGroup.Administrator);
                case Tag.GetAllInstallers: return UserList(u => u.CurrentUserGroup == UserGroup.Installer);
                case Tag.GetAllUsersString: return ClientService.StringToByteArray(Users.ToString());
            }
            UserData data = new UserData(r);
            if (request == Tag.CreateNewUser ? Users[data.Login] != null : Users[data.Login] == null)
                return Refuse(Tag.Error, ref tag);
            Users[data.Login] = data;
            return null;
        }

        private static byte[] Refuse(Tag why, ref byte tag)
        {
            tag = (byte)why;
            return null;
        }

        private byte[] UserList(Func<UserData, bool> which)
        {
            UserData[] list = Users.Store.Where(which).ToArray();
            return Write(w =>
            {
                w.Write(list.Length);
                foreach (UserData u in list)
                    u.WriteUserData(w);
            });
        }
    }
}

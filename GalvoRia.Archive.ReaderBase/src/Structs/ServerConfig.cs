/*
 * Reads and writes one server's settings: a Connected flag and, only when it is set, an input
 * format byte, a version byte and a free-access mask. The mask is four Int64 words for version 12
 * and later, or one word before that, the same threshold as ArchiveMarker.MaskSize. Any field that
 * isn't read keeps DefaultServerConfig's value.
 */
using System.IO;
using GalvoRia.Realtime.BaseTypes.Enums;

namespace GalvoRia.Archive.ReaderBase.Structs
{
    public struct ServerConfig
    {
        public bool Connected;
        public InputFormat InputFormat;
        public byte Version;
        public long[] FreeAccessMask;
        public ServerConfig(BinaryReader reader)
        {
            this = new ServerConfig();
            // Starting from the defaults means a disconnected entry, or a failed read, still has a
            // four-word mask and 0xFF for format and version.
            this = DefaultServerConfig();

            // Read errors are caught here, so fields read before the error are kept and the
            // caller's reader stays wherever reading stopped.
            try
            {
                Connected = reader.ReadBoolean();
                if (!Connected)
                {
                    return;
                }
                InputFormat = (InputFormat)reader.ReadByte();
                Version = reader.ReadByte();
                if (Version >= 12)
                    for (int i = 0; i < 4; i++)
                        FreeAccessMask[i] = reader.ReadInt64();
                else
                    FreeAccessMask[0] = reader.ReadInt64();

            }
            catch
            {
            }
        }
        public ServerConfig(byte[] buf)
        {
            this = new ServerConfig();
            // A null buffer gives the defaults without reading anything.
            if (buf == null)
            {
                this = DefaultServerConfig();
            }
            else
            {
                using (var r = new MemoryStream(buf))
                {
                    var reader = new BinaryReader(r);
                    this = new ServerConfig(reader);
                }
            }
        }
        public void ToByteArray(BinaryWriter writer)
        {
            writer.Write(Connected);
            // A disconnected server is written as its flag byte alone. A connected one takes 35
            // bytes at version 12 and later, or 11 bytes below that.
            if (Connected)
            {
                writer.Write((byte)InputFormat);
                writer.Write(Version);
                if (Version >= 12)
                    for (int i = 0; i < 4; i++)
                        writer.Write(FreeAccessMask[i]);
                else
                    writer.Write(FreeAccessMask[0]);
            }
        }
        public byte[] ToByteArray()
        {
            byte[] buf;
            using (var s = new MemoryStream())
            {
                var writer = new BinaryWriter(s);
                ToByteArray(writer);
                buf = s.ToArray();
            }
            return buf;
        }
        public static ServerConfig DefaultServerConfig()
        {
            return new ServerConfig { Version = 0xFF, InputFormat = (InputFormat)0xFF, Connected = false, FreeAccessMask = new long[4] };
        }
    }
}

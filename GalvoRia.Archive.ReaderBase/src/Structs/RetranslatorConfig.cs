/*
 * Holds a version byte plus, for each server, an Int32 address and a ServerConfig. The buffer
 * layout is the version, the server count, then address/ServerConfig pairs.
 */
using System.IO;

namespace GalvoRia.Archive.ReaderBase.Structs
{
    public struct RetranslatorConfig
    {
        public byte Version;
        public int ServerCount;
        public int[] IPaddress;
        public ServerConfig[] ServerConfig;
        public static RetranslatorConfig DefaultRetranslatorConfig = new RetranslatorConfig { Version = 0xFF, ServerCount = 0, IPaddress = null, ServerConfig = null };
        public RetranslatorConfig(byte[] buf)
        {
            // Zeroes every field first, because a struct constructor must assign all of them
            // before returning.
            this = new RetranslatorConfig();
            try
            {
                using (var r = new MemoryStream(buf))
                {
                    var reader = new BinaryReader(r);
                    Version = reader.ReadByte();
                    ServerCount = reader.ReadInt32();
                    // Each server needs at least five bytes: a four-byte address plus
                    // ServerConfig's one-byte Connected flag. Larger counts are rejected.
                    if (ServerCount < 0 || ServerCount > (r.Length - r.Position) / 5)
                        throw new InvalidDataException();
                    IPaddress = new int[ServerCount];
                    ServerConfig = new Structs.ServerConfig[ServerCount];
                    for (int i = 0; i < ServerCount; i++)
                    {
                        IPaddress[i] = reader.ReadInt32();
                        ServerConfig[i] = new Structs.ServerConfig(reader);
                    }
                }
            }
            catch
            {
                // On failure the result is a zeroed struct (Version 0, no servers, null arrays),
                // not DefaultRetranslatorConfig with Version 0xFF.
                this = new RetranslatorConfig();
            }
        }
        public byte[] ToByteArray()
        {
            byte[] buf;
            using (var s = new MemoryStream())
            {
                BinaryWriter writer = new BinaryWriter(s);
                writer.Write(Version);
                writer.Write(ServerCount);
                // Requires both arrays to hold at least ServerCount entries.
                for (int i = 0; i < ServerCount; i++)
                {
                    writer.Write(IPaddress[i]);
                    ServerConfig[i].ToByteArray(writer);
                }
                buf = s.ToArray();
            }
            return buf;
        }
    }
}

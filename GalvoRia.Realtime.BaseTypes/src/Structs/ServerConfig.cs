/*
 * Reads and writes the description of one server. An UNKNOWN input-format byte stands for the
 * whole record: the reader stops after that byte and substitutes DefaultServerConfig, and the
 * writer emits that byte alone. The byte-array constructor wraps the stream reader and turns null
 * input or any read failure into the default.
 */
using System;
using System.IO;
using GalvoRia.Realtime.BaseTypes.Enums;

namespace GalvoRia.Realtime.BaseTypes.Structs
{
    public struct ServerConfig
    {
        public InputFormat InputFormat;
        public byte Version;
        public string ServerName;
        public int ChannelCount;
        public byte[] RealTimeState;

        /// <summary>
        /// Десериализация.
        /// </summary>
        /// <param name="reader">Откуда читать.</param>
        public ServerConfig(BinaryReader reader)
            : this()
        {
            InputFormat = (InputFormat)reader.ReadByte();
            // An UNKNOWN entry is one byte long, matching what ToByteArray writes for it.
            if (InputFormat == InputFormat.UNKNOWN)
            {
                this = DefaultServerConfig;
                return;
            }
            Version = reader.ReadByte();
            ServerName = reader.ReadString();
            ChannelCount = reader.ReadInt32();
            // The length check only runs on seekable streams; on others a short read of the
            // state bytes throws below.
            if (ChannelCount < 0 ||
                (reader.BaseStream.CanSeek && ChannelCount > reader.BaseStream.Length - reader.BaseStream.Position))
                throw new InvalidDataException();
            // ReadBytes returns fewer bytes at the end of a stream instead of throwing. On a
            // non-seekable stream with fewer than ChannelCount bytes left, that short array is
            // caught by the length check below.
            RealTimeState = reader.ReadBytes(ChannelCount);
            if (RealTimeState.Length != ChannelCount)
                throw new EndOfStreamException();
        }

        /// <summary>
        /// Десериализатор из массива байт.
        /// </summary>
        /// <param name="buf">Массив байт с данными.</param>
        public ServerConfig(byte[] buf)
            : this()
        {
            // This constructor never throws: null or malformed input yields DefaultServerConfig,
            // so a caller cannot tell a bad buffer from an UNKNOWN record.
            if (buf == null)
            {
                this = DefaultServerConfig;
            }
            else
                using (MemoryStream MemoryStream = new MemoryStream(buf))
                {
                    BinaryReader reader = new BinaryReader(MemoryStream);
                    try
                    {
                        this = new ServerConfig(reader);
                    }
                    catch
                    {
                        this = DefaultServerConfig;
                    }
                }
        }

        /// <summary>
        /// Сериализация.
        /// </summary>
        /// <param name="writer">Куда писать.</param>
        public void ToByteArray(BinaryWriter writer)
        {
            // For a known format, ServerName and RealTimeState must be non-null, and the length of
            // RealTimeState must equal ChannelCount. The state bytes are written with no length
            // prefix, and the reader takes exactly ChannelCount bytes.
            writer.Write((byte)InputFormat);
            if (InputFormat != InputFormat.UNKNOWN)
            {
                writer.Write(Version);
                writer.Write(ServerName);
                writer.Write(ChannelCount);
                writer.Write(RealTimeState);
            }
        }

        /// <summary>
        /// Сериализация в массив байт.
        /// </summary>
        /// <returns>Сериализованный массив байт</returns>
        public byte[] ToByteArray()
        {
            byte[] buf;
            using (MemoryStream MemoryStream = new MemoryStream())
            {
                BinaryWriter writer = new BinaryWriter(MemoryStream);
                ToByteArray(writer);
                buf = MemoryStream.ToArray();
            }
            return buf;
        }

        /// <summary>
        /// This record serializes to the single byte 255, the UNKNOWN value; its Version of 255 and
        /// its null state are never written.
        /// </summary>
        public static ServerConfig DefaultServerConfig = new ServerConfig()
        {
            Version = 255,
            InputFormat = InputFormat.UNKNOWN,
            ServerName = string.Empty,
            ChannelCount = 0,
            RealTimeState = null
        };
    }
}

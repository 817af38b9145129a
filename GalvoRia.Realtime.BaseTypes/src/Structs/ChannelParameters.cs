/*
 * Holds encoding and display settings for a main, sub and emergency stream, and reads or writes
 * them as a versioned binary record. The vers argument chooses the picture-format encoding and
 * which trailing blocks are present. The Client field is never itself read or written, but it
 * decides whether the audio codec id takes part. FromByteArray assigns fields on the struct
 * itself, so it has to be called on a variable whose changes the caller keeps.
 */
using System;
using System.IO;
using GalvoRia.Realtime.BaseTypes.Enums;

namespace GalvoRia.Realtime.BaseTypes.Structs
{
    public struct ChannelParameters
    {
        public uint DeInterlacing;
        public ushort Brightness;
        public ushort Contrast;
        public ushort Hue;
        public ushort Saturation;
        public bool BitrateControlMode;
        public uint Bitrate;
        public ushort FrameRate;
        public ushort IQuant;
        public ushort KeyFrameInterval;
        public PictureFormat PictureFormat;
        public bool EmergencyBitrateControlMode;
        public uint EmergencyBitrate;
        public ushort EmergencyFrameRate;
        public ushort EmergencyKeyFrameInterval;
        public PictureFormat EmergencyPictureFormat;
        public bool EmergencyMode;
        public bool SubBitrateControlMode;
        public uint SubBitrate;
        public ushort SubFrameRate;
        public ushort SubIQuant;
        public ushort SubKeyFrameInterval;
        public PictureFormat SubPictureFormat;
        public bool OriginalOSD;
        public bool ViewName;
        public bool ViewTime;
        public string CameraName;
        public string PTZPortName;
        public string PTZProtocol;
        public int PTZAddress;
        public bool FreeLiveAccess;
        public bool FreeArchiveAccess;
        /// <summary>
        /// Not part of the stream: it must be set before FromByteArray or ToByteArray, because it
        /// switches whether AudioCodecID is read or written.
        /// </summary>
        public bool Client;

        /// <summary>
        /// Reads the fields in the order ToByteArray writes them. The fixed front part, up to
        /// PTZAddress, is outside any try, so a buffer cut short there throws EndOfStreamException
        /// to the caller. Later optional blocks are read only when vers is high enough.
        /// </summary>
        public void FromByteArray(byte[] buf, byte vers, ref Int32 AudioCodecID)
        {
            using (MemoryStream ms = new MemoryStream(buf))
            {
                BinaryReader reader = new BinaryReader(ms);
                DeInterlacing = reader.ReadUInt32();
                Brightness = reader.ReadUInt16();
                Contrast = reader.ReadUInt16();
                Hue = reader.ReadUInt16();
                Saturation = reader.ReadUInt16();
                BitrateControlMode = reader.ReadBoolean();
                Bitrate = reader.ReadUInt32();
                FrameRate = reader.ReadUInt16();
                IQuant = reader.ReadUInt16();
                KeyFrameInterval = reader.ReadUInt16();
                // From version 6 the picture format is read by PictureFormat itself; older records
                // hold a 16-bit legacy code that is converted.
                if (vers >= 6)
                {
                    PictureFormat = new PictureFormat(reader);
                }
                else
                {
                    PictureFormat = new PictureFormat((OldPictureFormat)reader.ReadUInt16());
                }
                SubBitrateControlMode = reader.ReadBoolean();
                SubBitrate = reader.ReadUInt32();
                SubFrameRate = reader.ReadUInt16();
                SubIQuant = reader.ReadUInt16();
                SubKeyFrameInterval = reader.ReadUInt16();
                if (vers >= 6)
                {
                    SubPictureFormat = new PictureFormat(reader);
                }
                else
                {
                    SubPictureFormat = new PictureFormat((OldPictureFormat)reader.ReadUInt16());
                }
                ViewName = reader.ReadBoolean();
                ViewTime = reader.ReadBoolean();
                // ReadString expects the length-prefixed form BinaryWriter.Write(string) produces.
                CameraName = reader.ReadString();
                PTZPortName = reader.ReadString();
                PTZProtocol = reader.ReadString();
                PTZAddress = reader.ReadInt32();
                // These are cleared before the optional tail so that old or short records leave
                // them false rather than keeping earlier values.
                OriginalOSD = false;
                FreeLiveAccess = false;
                FreeArchiveAccess = false;
                if (vers >= 4)
                {
                    // The nested try blocks make a truncated tail keep every field read before the
                    // cut; fields after it keep their reset or earlier values.
                    try
                    {
                        OriginalOSD = reader.ReadBoolean();
                        if (vers >= 7)
                        {
                            // When Client is false, or vers is below 7, AudioCodecID is left as
                            // the caller passed it.
                            if (Client) AudioCodecID = reader.ReadInt32();
                            if (vers >= 9)
                            {
                                try
                                {
                                    FreeLiveAccess = reader.ReadBoolean();
                                    FreeArchiveAccess = reader.ReadBoolean();
                                    if (vers >= 21)
                                    {
                                        try
                                        {
                                            // The emergency fields are not reset first, so when
                                            // vers is below 21 or the block is cut short they keep
                                            // whatever the struct already held.
                                            EmergencyBitrateControlMode = reader.ReadBoolean();
                                            EmergencyBitrate = reader.ReadUInt32();
                                            EmergencyFrameRate = reader.ReadUInt16();
                                            EmergencyKeyFrameInterval = reader.ReadUInt16();
                                            EmergencyPictureFormat = new PictureFormat(reader);
                                            EmergencyMode = reader.ReadBoolean();
                                        }
                                        catch
                                        {
                                        }
                                    }
                                }
                                catch
                                {
                                }
                            }
                        }
                    }
                    catch
                    {
                    }
                }
            }
        }

        /// <summary>
        /// Produces the record FromByteArray reads, with vers choosing the picture-format encoding
        /// and whether the emergency block is appended.
        /// </summary>
        public byte[] ToByteArray(byte vers, Int32 AudioCodecID)
        {
            byte[] retbuf;
            using (MemoryStream ms = new MemoryStream())
            {
                BinaryWriter writer = new BinaryWriter(ms);
                writer.Write(DeInterlacing);
                writer.Write(Brightness);
                writer.Write(Contrast);
                writer.Write(Hue);
                writer.Write(Saturation);
                writer.Write(BitrateControlMode);
                writer.Write(Bitrate);
                writer.Write(FrameRate);
                writer.Write(IQuant);
                writer.Write(KeyFrameInterval);
                if (vers >= 6)
                {
                    // From version 6 PictureFormat writes its own structured form; otherwise only
                    // its 16-bit legacy code is written, mirroring the reader.
                    PictureFormat.ToByteArray(writer);
                }
                else
                {
                    writer.Write((ushort)PictureFormat.OldPictureFormat);
                }
                writer.Write(SubBitrateControlMode);
                writer.Write(SubBitrate);
                writer.Write(SubFrameRate);
                writer.Write(SubIQuant);
                writer.Write(SubKeyFrameInterval);
                if (vers >= 6)
                {
                    SubPictureFormat.ToByteArray(writer);
                }
                else
                {
                    writer.Write((ushort)SubPictureFormat.OldPictureFormat);
                }
                writer.Write(ViewName);
                writer.Write(ViewTime);
                // BinaryWriter.Write(string) throws on null, so CameraName, PTZPortName and
                // PTZProtocol must be set before calling.
                writer.Write(CameraName);
                writer.Write(PTZPortName);
                writer.Write(PTZProtocol);
                writer.Write(PTZAddress);
                // Written for every vers value, unlike the reader, which looks for it only from
                // version 4.
                writer.Write(OriginalOSD);
                // Written only when Client is false, while FromByteArray reads it only when Client
                // is true, so a record written with Client false lines up with a reader that has
                // Client set.
                if(!Client) writer.Write(AudioCodecID);
                // The two access flags are written for every vers value.
                writer.Write(FreeLiveAccess);
                writer.Write(FreeArchiveAccess);
                // The emergency block is appended only from version 21, in the same order
                // FromByteArray reads it.
                if (vers >= 21)
                {
                    writer.Write(EmergencyBitrateControlMode);
                    writer.Write(EmergencyBitrate);
                    writer.Write(EmergencyFrameRate);
                    writer.Write(EmergencyKeyFrameInterval);
                    EmergencyPictureFormat.ToByteArray(writer);
                    writer.Write(EmergencyMode);
                }
                retbuf = ms.ToArray();
            }

            return retbuf;
        }
    }
}

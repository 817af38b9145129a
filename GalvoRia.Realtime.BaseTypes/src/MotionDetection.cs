/*
 * Converts motion zones between MotionZone objects and two byte forms. A single zone goes through
 * the marshalled native ExMotionZone layout, and a list of zones goes through a compact stream
 * that starts with a count. The single-zone pair copies fields into or out of ExMotionZone through
 * unmanaged memory sized by Marshal.SizeOf. The list pair uses BinaryReader and BinaryWriter with
 * a fixed 21-byte record per zone. Each reader is the inverse of the matching writer, so any
 * change to field order or width must be made in both together.
 */
using System.IO;
using System.Runtime.InteropServices;
using GalvoRia.Realtime.BaseTypes.Enums;
using GalvoRia.Realtime.BaseTypes.Structs;

namespace GalvoRia.Realtime.BaseTypes
{
    public class MotionDetection
    {
        /// <summary>
        /// The buffer must hold at least Marshal.SizeOf(ExMotionZone) bytes, or Marshal.Copy
        /// throws; any bytes beyond that size are ignored.
        /// </summary>
        public static MotionZone ByteArrayToMotionZone(byte[] bytearray)
        {
            ExMotionZone zone = new ExMotionZone();

            int size = Marshal.SizeOf(zone);
            var ptr = Marshal.AllocHGlobal(size);
            // Bytes are staged in unmanaged memory because PtrToStructure reads from a pointer,
            // not from a managed array.
            Marshal.Copy(bytearray, 0, ptr, size);
            zone = (ExMotionZone)Marshal.PtrToStructure(ptr, zone.GetType());
            Marshal.FreeHGlobal(ptr);

            RECT rect = new RECT();
            rect.bottom = zone.m_rect.bottom;
            rect.left = zone.m_rect.left;
            rect.right = zone.m_rect.right;
            rect.top = zone.m_rect.top;

            return new MotionZone(rect, zone.m_Sensivity, zone.m_SensivityAlarm, zone.m_zoneType);
         }
        
        /// <summary>
        /// Expects one count byte, then per zone four Int32 values (left, top, right, bottom), two
        /// UInt16 sensitivities and one zone-type byte, 21 bytes each; for example, two zones take
        /// 1 + 2 * 21 = 43 bytes.
        /// </summary>
        public static MotionZone[] ByteArrayToMotionZones(byte[] buf)
        {
            MotionZone[] resZones = new MotionZone[0];
            if (buf == null)
                return resZones;
            try
            {
                using (MemoryStream ms = new MemoryStream(buf))
                {
                    BinaryReader reader = new BinaryReader(ms);
                    // The count is a single byte (0 to 255), and anything above 20 is treated as
                    // invalid and yields an empty array.
                    int count = reader.ReadByte();
                    if (count > 20)
                        return resZones;
                    resZones = new MotionZone[count];
                    for (int i = 0; i < count; i++)
                    {
                        RECT zon = new RECT();
                        zon.left = reader.ReadInt32();
                        zon.top = reader.ReadInt32();
                        zon.right = reader.ReadInt32();
                        zon.bottom = reader.ReadInt32();
                        ushort sens = reader.ReadUInt16();
                        ushort sensa = reader.ReadUInt16();
                        // The byte is cast straight to ZoneType, so a value with no named member
                        // still passes through unchanged.
                        ZoneType zt = (ZoneType)reader.ReadByte();
                        resZones[i] = new MotionZone(zon, sens, sensa, zt);
                    }
                }
            }
            catch
            {
                // Any read failure, such as a buffer cut short mid-record, discards zones already
                // read and returns an empty array rather than a partial one.
                resZones = new MotionZone[0];
            }
            return resZones;
        }
        /// <summary>
        /// Inverse of ByteArrayToMotionZone: the result is exactly Marshal.SizeOf(ExMotionZone)
        /// bytes in the native layout.
        /// </summary>
        public static byte[] MotionZoneToByteArray(MotionZone zone)
        {
            ExMotionZone motionZone = new ExMotionZone();
            motionZone.m_rect.bottom = zone.m_rect.bottom;
            motionZone.m_rect.left = zone.m_rect.left;
            motionZone.m_rect.right = zone.m_rect.right;
            motionZone.m_rect.top = zone.m_rect.top;
            motionZone.m_Sensivity = zone.m_Sensivity;
            motionZone.m_SensivityAlarm = zone.m_SensivityAlarm;
            motionZone.m_zoneType = zone.m_zoneType;

            int size = Marshal.SizeOf(motionZone);
            byte[] strBuf =new byte[size];
            var ptr = Marshal.AllocHGlobal(size);
            Marshal.StructureToPtr(motionZone, ptr, true);
            Marshal.Copy(ptr, strBuf, 0, Marshal.SizeOf(motionZone));
            Marshal.FreeHGlobal(ptr);
            return strBuf;
        }
        /// <summary>
        /// Writes the count-prefixed layout that ByteArrayToMotionZones reads; a null or empty
        /// array produces the single byte 0.
        /// </summary>
        public static byte[] MotionZonesToByteArray(MotionZone[] zones)
        {
            byte[] retbuf = null;
            int count = zones == null ? 0 : zones.Length;
            using (MemoryStream ms = new MemoryStream())
            {
                BinaryWriter writer = new BinaryWriter(ms);
                // The count is narrowed to one byte, and the reader rejects counts above 20.
                writer.Write((byte)count);
                if (count > 0)
                {
                    for (int i = 0; i < count; i++)
                    {
                        MotionZone zo = zones[i];
                        writer.Write(zo.m_rect.left);
                        writer.Write(zo.m_rect.top);
                        writer.Write(zo.m_rect.right);
                        writer.Write(zo.m_rect.bottom);
                        writer.Write(zo.m_Sensivity);
                        writer.Write(zo.m_SensivityAlarm);
                        // Zone type is stored as one byte to match the reader's ReadByte.
                        writer.Write((byte)zo.m_zoneType);
                    }
                }
                retbuf = ms.ToArray();
            }
            return retbuf;
        }
    }
}

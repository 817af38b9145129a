/*
 * Holds one motion-detection zone (rectangle, two sensitivities, zone type) and offers helpers for
 * lists of zones. Lists round-trip through BinaryFormatter, and a nested binder limits which types
 * deserialization may resolve. Text rendering takes two steps: ToFormat builds a string holding
 * {0} to {3} placeholders, and TextByFormat fills them with four fixed Russian labels.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using GalvoRia.Realtime.BaseTypes.Enums;        
using GalvoRia.Realtime.BaseTypes.Structs;    


namespace GalvoRia.Realtime.BaseTypes
{
    /// <summary>
    /// Required because SerializeZones passes MotionZone instances to BinaryFormatter, which
    /// rejects types lacking this attribute.
    /// </summary>
    [Serializable]
    public class MotionZone
    {
        public RECT m_rect;
        public ushort m_Sensivity;
        public ushort m_SensivityAlarm;
        public ZoneType m_zoneType;
       
        public MotionZone(RECT zoneRect, ushort Sensivity, ushort SensivityAlarm, ZoneType zoneType)
        {
            m_rect = zoneRect;
            m_Sensivity = Sensivity;
            m_SensivityAlarm = SensivityAlarm;
            m_zoneType = zoneType;
        }
        public static byte[] SerializeZones(List<MotionZone> retList)
        {
            using (MemoryStream ms = new MemoryStream())
            {
                BinaryFormatter formatter = new BinaryFormatter();
                formatter.Serialize(ms, retList);
                return ms.ToArray();
            }
        }
        /// <summary>
        /// A null FData makes the MemoryStream constructor throw. The binder must be set before
        /// Deserialize so that every type name in the payload is checked, and the cast throws if
        /// the root object is not a List&lt;MotionZone&gt;.
        /// </summary>
        public static List<MotionZone> DeserializeZones(byte[] FData)
        {
            List<MotionZone> zones = null;
            using (MemoryStream ms = new MemoryStream(FData))
            {
                BinaryFormatter formatter = new BinaryFormatter();
                formatter.Binder = new ZonesBinder();
                zones = (List<MotionZone>)formatter.Deserialize(ms);
            }
            return zones;
        }
        /// <summary>
        /// Example: a Detect zone (10,20)-(30,40) with sensitivities 5 and 7, not an IP camera,
        /// yields "&lt;{0} ((10,20), (30,40)) {2}: 5 {3}: 7&gt;". Any other zone type uses {1}, and
        /// IP cameras omit both sensitivities. The result is meant to be passed to TextByFormat.
        /// </summary>
        public static string ToFormat(bool isIPcamera, List<MotionZone> zones)
        {
            string strExMotion = string.Empty;
            foreach (MotionZone Item in zones)
            {
                strExMotion += Item.m_zoneType == ZoneType.Detect ? "<{0} " : "<{1} ";
                strExMotion += string.Format("(({0},{1}), ({2},{3}))", Item.m_rect.left, Item.m_rect.top,
                    Item.m_rect.right, Item.m_rect.bottom);

                if (!isIPcamera)
                    strExMotion +=
                        " {2}: " + Item.m_Sensivity.ToString() + " {3}: " + Item.m_SensivityAlarm.ToString();
                strExMotion += ">";
            }
            return strExMotion;
        }
        public static string TextByFormat(string Format)
        {
            try
            {
                // Fills {0} to {3} with the two zone-type labels and the two sensitivity labels;
                // text with a placeholder above {3} or an unmatched brace makes string.Format
                // throw.
                return string.Format(Format, "Зона детекции движения", "Тревожная зона", "Чувствительность зоны движения", "Чувствительность зоны тревоги");
            }
            catch
            {
                // On a formatting failure the input is returned unchanged, placeholders included.
                return Format;
            }
        }

        private sealed class ZonesBinder : SerializationBinder
        {
            private static readonly Type[] AllowedTypes =
            {
                typeof(List<MotionZone>),
                typeof(MotionZone),
                typeof(RECT),
                typeof(ZoneType)
            };

            public override Type BindToType(string assemblyName, string typeName)
            {
                // With throwOnError false, an unresolvable name gives null, which the check below
                // rejects.
                Type type = Type.GetType(typeName + ", " + assemblyName, false);
                Type check = type;
                // Array types are unwrapped to their element type, so MotionZone[] passes because
                // MotionZone is listed.
                while (check != null && check.IsArray)
                    check = check.GetElementType();
                // Matching is by exact Type, so derived classes and other generic list types are
                // rejected with a SerializationException.
                if (check == null || Array.IndexOf(AllowedTypes, check) < 0)
                    throw new SerializationException("Type is not allowed: " + typeName);
                return type;
            }
        }
    }
}

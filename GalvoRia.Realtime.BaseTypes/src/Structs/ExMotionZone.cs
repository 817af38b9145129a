using System;

namespace GalvoRia.Realtime.BaseTypes.Structs
{
    /// <summary>
    /// Carries no serialization attribute, unlike RECT.
    /// </summary>
    public struct ExMotionZone
    {
        // Зона задетектирования.
        public ExRECT m_rect;
        // Чувствительность детектирования.
        public UInt16 m_Sensivity;
        // Чувствительность распознавания тревоги.
        public UInt16 m_SensivityAlarm;
        // Тип зоны детекторения.
        public Enums.ZoneType m_zoneType;
    }
}

/*
 * Pairs a rectangle with its zone type; OnMotionDetect receives an array of these.
 */
namespace GalvoRia.Realtime.RealtimeClient.Structs
{
    using GalvoRia.Realtime.BaseTypes.Enums;
    using GalvoRia.Realtime.BaseTypes.Structs;

    public struct ColorRECT
    {
        public RECT rect;
        public ZoneType zoneType;
    }
}

/*
 * Declares the callbacks a realtime control target implements: lifecycle notices (start, restart,
 * periodic call, exit, connection state and time), per-camera events that carry the camera index
 * and server time, and raw server replies split into header, tag and bytes.
 */
namespace GalvoRia.Realtime.RealtimeClient.Interfaces
{
    using System;
    using GalvoRia.Realtime.BaseTypes.Enums;
    using GalvoRia.Realtime.BaseTypes.Structs;
    using GalvoRia.Realtime.RealtimeClient.Structs;

    public interface IRealTimeControl
    {
        void OnStartVideo();
        void OnRestartVideo();
        void OnPeriodicalCall();
        void OnExit();
        void OnChangeState(Boolean Connected);
        void OnChangeTime(DateTime ServerTime);
        void OnBeep(Int32 cameraInx, DateTime ServerTime);
        void OnNewCameraName(Int32 cameraInx, DateTime ServerTime);
        void OnNewState(Int32 cameraInx, Byte state, DateTime ServerTime);
        /// <summary>
        /// The state here is a Byte, so an implementer must match that type; a bool overload does
        /// not satisfy this member.
        /// </summary>
        void OnSetRecordState(Int32 cameraInx, Byte state, DateTime ServerTime);
        void OnCheckRecordState(DateTime ServerTime);
        void OnChangeVideoSignal(Int32 cameraInx, String CameraName, EventTag tag, Byte stream_num, DateTime ServerTime);
        void OnMotionDetect(Int32 cameraInx, String CameraName, EventTag tag, ColorRECT[] rectList, DateTime ServerTime);
        void OnServerMessage(ControlHeader header, Tag tag, Byte[] answer);
    }
}

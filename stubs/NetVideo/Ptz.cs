// Stand-in for the NetVideo SDK's PTZ control: a session that holds a channel's camera, moves it
// at the speeds last applied, sends it to a preset and lets it go on Dispose.
using System;
using System.Linq;

namespace NetVideo.ptz
{
    public interface IPTZSession : IDisposable
    {
        void Apply(PTZUserPreferences preferences);
        void Up();
        void Down();
        void Left();
        void Right();
        void UpLeft();
        void UpRight();
        void DownLeft();
        void DownRight();
        void ZoomIn();
        void ZoomOut();
        void Stop();
        void GoToPosition(int position);
    }

    /// <summary>Pan and tilt speeds, 1 to 100.</summary>
    public class PTZUserPreferences
    {
        public PTZUserPreferences(int panSpeed, int tiltSpeed)
        {
            PanSpeed = panSpeed;
            TiltSpeed = tiltSpeed;
        }

        internal int PanSpeed { get; }

        internal int TiltSpeed { get; }
    }

    internal class PTZSession : IPTZSession
    {
        private readonly NetVideoServer _server;
        private readonly int _id;

        public PTZSession(NetVideoServer server, int id)
        {
            _server = server;
            _id = id;
        }

        private void Move(string move, params int[] values) => _server.Call("ptz", new object[] { _id, move }.Concat(values.Cast<object>()).ToArray());

        public void Apply(PTZUserPreferences preferences) => Move("speed", preferences.PanSpeed, preferences.TiltSpeed);
        public void Up() => Move("up");
        public void Down() => Move("down");
        public void Left() => Move("left");
        public void Right() => Move("right");
        public void UpLeft() => Move("up-left");
        public void UpRight() => Move("up-right");
        public void DownLeft() => Move("down-left");
        public void DownRight() => Move("down-right");
        public void ZoomIn() => Move("zoom-in");
        public void ZoomOut() => Move("zoom-out");
        public void Stop() => Move("stop");
        public void GoToPosition(int position) => Move("preset", position);

        public void Dispose()
        {
            if (_server.IsConnected)
                _server.Call("ptz-close", _id);
        }
    }
}

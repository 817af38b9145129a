/*
 * Holds the size, position, time limit, screen and camera options for a video window. The
 * constructor sets every property except IsArhive and IsBeginTimeLimitByEvent, which stay false
 * until they are assigned.
 */
using System;
using System.ComponentModel;

namespace Universal.Common
{
    public class VideoWindowParams
    {
        public VideoWindowParams(double? height, double? width, double? top, double? left, int? timeLimit, int? screenIndex,
            bool ontop, bool aspectratio, int screennumbermaximized, string cameraname, DateTime? dateTime, BaseTypes.Enums.DriverType driverType)
        {
            Height = height;
            Width = width;
            Top = top;
            Left = left;
            ScreenIndex = screenIndex;
            // Zero, negative or missing limits leave TimeLimit null; for example, 30 becomes a
            // 30-second TimeSpan.
            if (timeLimit.HasValue && timeLimit.Value > 0)
            {
                TimeLimit = TimeSpan.FromSeconds(timeLimit.Value);
            }
            OnTop = ontop;
            AspectRatio = aspectratio;
            ScreenNumberMaximized = screennumbermaximized;
            CameraName = cameraname;
            Time = dateTime;
            DriverType = driverType;
        }

        /// <summary>
        /// The constructor copies the nullable size and position values as given, so a null
        /// argument stays null here.
        /// </summary>
        public double? Height { get; set; }
        public double? Width { get; set; }
        public double? Top { get; set; }
        public double? Left { get; set; }
        public TimeSpan? TimeLimit { get; set; }
        /// <summary>
        /// The attribute only informs designers and serializers; the value starts false because
        /// bool defaults to false.
        /// </summary>
        [DefaultValue(false)]
        public bool IsArhive { get; set; }

        public int? ScreenIndex { get; set; }
        public bool IsBeginTimeLimitByEvent { get; set; }

        public bool OnTop { get; set; }
        public bool AspectRatio { get; set; }
        public int ScreenNumberMaximized { get; set; }
        public string CameraName { get; set; }
        public DateTime? Time { get; set; }
        public BaseTypes.Enums.DriverType DriverType { get; set; }
    }
}

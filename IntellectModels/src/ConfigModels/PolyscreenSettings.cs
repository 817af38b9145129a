/*
 * Holds window display and auto-arrange options, with defaults set in the constructor and a
 * property-by-property copy in Init. Marked Serializable so the runtime serializer can persist it;
 * every property is a plain bool or int.
 */
using System;

namespace IntellectModels.ConfigModels
{
    [Serializable]
    public class PolyscreenSettings
    {
        public bool StayOnTop { get; set; }
        public bool SaveAspectRatio { get; set; }
        public int FullScreenMonitor { get; set; }

        public bool AutoArrangeEnabled { get; set; }
        public int AutoArrangeMonitor { get; set; }
        public int AutoArrangeMaxNumX { get; set; }
        public int AutoArrangeMaxNumY { get; set; }
        
        public int AutoArrangeTop { get; set; }
        public int AutoArrangeLeft { get; set; }
        public int AutoArrangeWidth { get; set; }

        public int AutoCloseTime { get; set; }

        /// <summary>
        /// Defaults: stay on top and keep aspect ratio on monitor 0, auto-arrange enabled on
        /// monitor 0 with at most 4 by 4 windows, top and left 10, width 50, close time 3.
        /// </summary>
        public PolyscreenSettings()
        {
            StayOnTop = true;
            SaveAspectRatio = true;
            FullScreenMonitor = 0;
            AutoArrangeEnabled = true;
            AutoArrangeMonitor = 0;
            AutoArrangeMaxNumX = 4;
            AutoArrangeMaxNumY = 4;
            AutoArrangeTop = 10;
            AutoArrangeLeft = 10;
            AutoArrangeWidth = 50;
            AutoCloseTime = 3;
        }

        /// <summary>
        /// Overwrites all eleven properties from polyscreen while keeping this object itself; a new
        /// property must be added here and in the constructor, and a null argument throws
        /// NullReferenceException.
        /// </summary>
        public void Init(PolyscreenSettings polyscreen)
        {
            StayOnTop = polyscreen.StayOnTop;
            SaveAspectRatio = polyscreen.SaveAspectRatio;
            FullScreenMonitor = polyscreen.FullScreenMonitor;
            AutoArrangeEnabled = polyscreen.AutoArrangeEnabled;
            AutoArrangeMonitor = polyscreen.AutoArrangeMonitor;
            AutoArrangeMaxNumX = polyscreen.AutoArrangeMaxNumX;
            AutoArrangeMaxNumY = polyscreen.AutoArrangeMaxNumY;
            AutoArrangeTop = polyscreen.AutoArrangeTop;
            AutoArrangeLeft = polyscreen.AutoArrangeLeft;
            AutoArrangeWidth = polyscreen.AutoArrangeWidth;
            AutoCloseTime = polyscreen.AutoCloseTime;
        }
    }
}

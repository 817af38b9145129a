/*
 * Two small carriers, each pairing a window Handle with either an edit-mode flag or a GuiCamInfo
 * camera.
 */
using System;

namespace IntellectModels
{
    public class WindowInfo
    {
        public IntPtr Handle { get; set; }
        public bool EditedMode { get; set; }
    }

    public class PtzViewInfo
    {
        public IntPtr Handle { get; set; }
        public ConfigModels.GuiCamInfo Camera { get; set; }
    }
}

using System.Configuration;
using System.Drawing;

namespace IntellectGuiHost.Properties
{
    /// <summary>
    /// Window places and PTZ speed kept per user between runs; defaults as in App.config. The
    /// default places lie off every screen, so the windows open where they start by themselves.
    /// </summary>
    internal sealed class Settings : ApplicationSettingsBase
    {
        public static Settings Default { get; } = (Settings)Synchronized(new Settings());

        [UserScopedSetting]
        [DefaultSettingValue("-32000, -32000")]
        public Point ConfigViewLocation
        {
            get => (Point)this[nameof(ConfigViewLocation)];
            set => this[nameof(ConfigViewLocation)] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("900, 600")]
        public Size ConfigViewSize
        {
            get => (Size)this[nameof(ConfigViewSize)];
            set => this[nameof(ConfigViewSize)] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("-32000, -32000")]
        public Point PtzViewLocation
        {
            get => (Point)this[nameof(PtzViewLocation)];
            set => this[nameof(PtzViewLocation)] = value;
        }

        [UserScopedSetting]
        [DefaultSettingValue("20")]
        public int PtzViewSpeed
        {
            get => (int)this[nameof(PtzViewSpeed)];
            set => this[nameof(PtzViewSpeed)] = value;
        }
    }
}

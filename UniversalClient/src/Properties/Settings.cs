using System.Configuration;

namespace UniversalClient.Properties
{
    /// <summary>
    /// The folder the archive and frame saving forms offer, kept per user between runs.
    /// </summary>
    internal sealed class Settings : ApplicationSettingsBase
    {
        public static Settings Default { get; } = (Settings)Synchronized(new Settings());

        [UserScopedSetting]
        [DefaultSettingValue(@"D:\ARCHIVE_DOWNLOAD")]
        public string SaveArchivePath
        {
            get => (string)this[nameof(SaveArchivePath)];
            set => this[nameof(SaveArchivePath)] = value;
        }
    }
}

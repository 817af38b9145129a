/*
 * Loads and saves the driver's local settings as a pair: DriverSettings as JSON in a file beside
 * the executing assembly, and PolyscreenSettings through PolyscreenSettingsFactory. On load, a
 * legacy file under a relative Drivers path takes precedence. Its two known values are scraped out
 * by text search and the legacy file is deleted. A static flag then makes LoadSettings copy the
 * timeout into the screen settings and write both stores in the new format. The alert timeout is
 * kept in both objects, and SaveSettings copies the screen value over the driver value before
 * writing.
 */
using Intellect.Common;
using IntellectModels.ConfigModels;
using Newtonsoft.Json;
using System;
using System.IO;
using System.Reflection;

namespace Intellect.LocalSettings
{
    /// <summary>
    /// Container returned by LoadSettings; the constructor fills both parts with defaults, so
    /// neither is null after plain construction.
    /// </summary>
    public class IntellectSettings
    {
        public IntellectSettings()
        {
            DriverSettings = new DriverSettings();
            ScreenSettings = new PolyscreenSettings();
        }
        public DriverSettings DriverSettings { get; set; }
        public PolyscreenSettings ScreenSettings { get; set; }
    }
    public static class LocalSettingsFactory
    {
        private static readonly object SettingsLockObj = new object();
        private static readonly string FileSettingsPath = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "IntellectSettings.json");
        /// <summary>
        /// Relative path that resolves against the process's current directory, unlike
        /// FileSettingsPath.
        /// </summary>
        private static readonly string OldFileSettingsPath = ".\\Drivers\\Intellect\\IntellectSettings.json";
        /// <summary>
        /// Set when the legacy file has been migrated; LoadSettings reads it and clears it.
        /// </summary>
        private static bool _oldSettingsFlag = false;

        private static DriverSettings LoadDriverSettings()
        {
            var driverSettings = new DriverSettings();
            if (File.Exists(OldFileSettingsPath))
            {
                var val = 0;
                var passed = false;
                // Legacy content is split on commas and each piece is searched for a key instead
                // of being parsed as JSON.
                var fileParts = File.ReadAllText(OldFileSettingsPath).Split(',');
                foreach (var filePart in fileParts)
                {
                    if (filePart.Contains("AlertMonitorCloseTimeout"))
                    {
                        // Skips the key plus two characters, the closing quote and the colon. In
                        // the piece "AlertMonitorCloseTimeout": 30 the key starts at 1, so pos is
                        // 27 and Trim leaves 30. An unparsable value keeps the default.
                        var pos = filePart.IndexOf("AlertMonitorCloseTimeout") + 26;
                        if (Int32.TryParse(filePart.Substring(pos).Trim(), out val))
                        {
                            driverSettings.AlertMonitorCloseTimeout = val;
                        }
                    }
                    else if (filePart.Contains("EnabledDebugMsg"))
                    {
                        var pos = filePart.IndexOf("EnabledDebugMsg") + 17;
                        if(Boolean.TryParse(filePart.Substring(pos).Trim(), out passed))
                        {
                            driverSettings.EnabledDebugMsg = passed;
                        }
                    }
                }
                // The legacy file is removed before anything is written to the new location, so
                // the migrated values exist only in memory until LoadSettings saves them.
                File.Delete(OldFileSettingsPath);
                _oldSettingsFlag = true;
                return driverSettings;
            }
            else if (!File.Exists(FileSettingsPath))
            {
                // First run: defaults are written so that the file exists on the next load.
                SaveDriverSettings(driverSettings);
                return driverSettings;
            }
            lock (SettingsLockObj)
            {
                var settings = File.ReadAllText(FileSettingsPath);
                try
                {
                    // Unknown JSON members throw under MissingMemberHandling.Error. Any failure,
                    // like a null result, falls back to defaults without rewriting the file.
                    driverSettings = JsonConvert.DeserializeObject<DriverSettings>(settings, new JsonSerializerSettings { MissingMemberHandling = MissingMemberHandling.Error }) ?? driverSettings;
                }
                catch (Exception)
                {
                    return driverSettings;
                }
                return driverSettings;
            }
        }
        public static IntellectSettings LoadSettings()
        {
            var driverSettings = LoadDriverSettings();
            var screenSettings = PolyscreenSettingsFactory.Load();
            var intellectSettings = new IntellectSettings() { DriverSettings = driverSettings, ScreenSettings = screenSettings };
            if (_oldSettingsFlag)
            {
                intellectSettings.ScreenSettings.AutoCloseTime = intellectSettings.DriverSettings.AlertMonitorCloseTimeout;
                SaveSettings(intellectSettings);
                _oldSettingsFlag = false;
            }
            return intellectSettings;
            
        }
        public static void SaveSettings(IntellectSettings settings)
        {
            // The screen auto-close time overwrites the driver timeout, so a change made only to
            // the driver copy is lost.
            settings.DriverSettings.AlertMonitorCloseTimeout = settings.ScreenSettings.AutoCloseTime;
            SaveDriverSettings(settings.DriverSettings);
            PolyscreenSettingsFactory.Save(settings.ScreenSettings);
        }

        private static void SaveDriverSettings(DriverSettings settings)
        {
            try
            {
                lock (SettingsLockObj)
                {
                    using (var sw = new StreamWriter(FileSettingsPath))
                    {
                        var serializer = JsonSerializer.Create();
                        serializer.Serialize(sw, settings);
                    }
                }
            }
            catch (Exception ex)
            {
                Common.Utils.SendDebugMessage(ex.Message + ex.StackTrace + ex.InnerException);
                // Logged and rethrown, so a caller such as LoadDriverSettings on first run sees
                // the exception.
                throw;
            }
        }
    }
}

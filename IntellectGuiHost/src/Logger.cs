using System;
using System.IO;
using System.Reflection;

namespace IntellectGuiHost
{
    internal enum LoggerMsgLevel
    {
        Release = 1,
        Debug = 2,
    }

    /// <summary>
    /// Appends messages to one file a day in IntellectGuiHostLog beside the program; Debug
    /// messages are left out.
    /// </summary>
    internal static class Logger
    {
        private static readonly string DirPath =
            Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "IntellectGuiHostLog");

        private static readonly object SyncObj = new object();

        public static void WriteEntry(string message, LoggerMsgLevel messageLevel = LoggerMsgLevel.Release)
        {
            if (messageLevel > LoggerMsgLevel.Release)
                return;
            try
            {
                lock (SyncObj)
                {
                    Directory.CreateDirectory(DirPath);
                    File.AppendAllText(Path.Combine(DirPath, "IntellectGuiHost_" + DateTime.Now.ToString("yyyy.MM.dd") + ".log"),
                        DateTime.Now.ToString("dd.MM.yyyy H:mm:ss:fff") + " " + messageLevel + "\r\n" + message + "\r\n\r\n");
                }
            }
            catch (Exception)
            {
            }
        }
    }
}

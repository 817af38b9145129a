using System;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using Universal.Common;
using Universal.BaseTypes.Enums;

namespace UniversalClient.Implements
{
    public class Logger : ILogger
    {
        private static string FilePath
        {
            // Year, month and day are not zero-padded, so month 3, day 5 gives a name ending
            // ".3.5.UniversalClient.log".
            get => Path.Combine(exePath, "UniversalClientLogs", DateTime.Now.Year + "." + DateTime.Now.Month + "." + DateTime.Now.Day + ".UniversalClient.log");
        }

        private static readonly string exePath = AppDomain.CurrentDomain.BaseDirectory;        
        private static int _minMemoryValue = 10;
        private static int _logLevel = 0;
        private static bool _isInit = false;

        /// <summary>
        /// Settings are read on the first call only, with no lock. A missing key makes ToString
        /// throw, which is caught and falls back to LogLevel 1 and MinLogMemory 10 MB.
        /// </summary>
        public static void WriteEntry(string message, int messageLevel = 1)
        {
            if (!_isInit)
            {
                try
                {
                    if (ConfigurationManager.AppSettings["LogLevel"].ToString() == string.Empty ||
                        !Int32.TryParse(ConfigurationManager.AppSettings["LogLevel"].ToString(), out _logLevel))
                    {
                        _logLevel = 1;
                    }
                    else if (_logLevel < 1)
                    {
                        _logLevel = 1;
                    }

                    if (ConfigurationManager.AppSettings["MinLogMemory"].ToString() == string.Empty ||
                        !Int32.TryParse(ConfigurationManager.AppSettings["MinLogMemory"].ToString(), out _minMemoryValue)) {
                        _minMemoryValue = 10;
                    }
                    else if (_minMemoryValue < 1)
                    {
                        _minMemoryValue = 10;
                    }
                    _isInit = true;
                }
                catch (Exception)
                {
                    _logLevel = 1;
                    _minMemoryValue = 10;
                    _isInit = true;
                }
            }

            // Проверка уровня логирования
            if (messageLevel > _logLevel)
            {
                return;
            }

            // When free space is below the minimum, this message is not written. One old log is
            // deleted instead.
            try {
                // Проверка доступного объема памяти
                if (isMemoryEnough(_minMemoryValue))
                {
                    // проверяем папку, нет создаем, если не получается выходим
                    if (!Directory.Exists(Path.GetDirectoryName(FilePath)))
                    {
                        Directory.CreateDirectory(Path.GetDirectoryName(FilePath));
                    }
                    //открываем файл, нет создаем, если не получается выходим
                    using (var stream = new StreamWriter(FilePath, true))
                    {
                        stream.WriteLine(DateTime.Now.ToString("dd.MM.yyyy H:mm:ss:fff") + " Уровень сообщения: " + messageLevel.ToString() + " Пользователь: " + System.Environment.UserName);
                        stream.WriteLine(message + "\r\n");
                        stream.WriteLine("\r\n");
                    }
                }
                else
                {
                    // Чистим диск от старых логов, что б освободить место
                    ReleaseDiskSpace();
                }
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Errors are written at level 1, warnings at 2, the rest at 3.
        /// </summary>
        public static void WriteEntry(string message, EventLogEntryType type)
        {
            WriteEntry(message, type == EventLogEntryType.Error ? 1 : type == EventLogEntryType.Warning ? 2 : 3);
        }

        public static void WriteEntry(string message, TraceEventType type)
        {
            WriteEntry(message, type <= TraceEventType.Error ? 1 : type == TraceEventType.Warning ? 2 : 3);
        }

        public static void WriteEntry(string message, Level level)
        {
            WriteEntry(message, (int)level);
        }

        public static void WriteEntry(string message, LogEntryType type)
        {
            WriteEntry(message, (int)type);
        }

        /// <summary>
        /// Parses names of the form year.month.day to find the oldest log. A name with fewer than
        /// three dot parts throws, and that error ends up in WriteEntry's empty catch.
        /// </summary>
        public static void ReleaseDiskSpace()
        {
            // смотрим какой файл самый старый по имени, кроме текущего
            bool isFirst = true;
            int oldestYear = 0;
            int oldestMonth = 0;
            int oldestDay = 0;
            // Перебираем файлы в папке с именами

            string[] Files = Directory.GetFiles(exePath + "\\UniversalClientLogs\\");

            foreach (string currentFile in Files)
            {
                //Находим позицию последнего обратного слэш
                int i = currentFile.LastIndexOf("\\");
                int z = currentFile.LastIndexOf(".log");

                //Если указанные символы найдены, то извлекаем имя файла без расширения
                if (i != -1 && z != -1)
                {
                    string[] FileName = currentFile.Substring(i + 1, z - i - 1).Split('.');

                    {
                        int YearCurr = -1;
                        int MonthCurr = -1;
                        int DayCurr = -1;

                        // Очередная проверка, имя файла должно содержать три блока разделенные точкой пример: год.месяц.число
                        if (Int32.TryParse(FileName[0], out YearCurr) &&
                            Int32.TryParse(FileName[1], out MonthCurr) &&
                            Int32.TryParse(FileName[2], out DayCurr))
                        {
                            // определяем самый старый файл на текущий момент по имени один раз, остальные проверяем и обновляем в переменных самый старый файл
                            if (isFirst)
                            {
                                isFirst = false;
                                oldestYear = YearCurr;
                                oldestMonth = MonthCurr;
                                oldestDay = DayCurr;
                            }
                            else
                            {
                                if (YearCurr < oldestYear)
                                {
                                    oldestYear = YearCurr;
                                    oldestMonth = MonthCurr;
                                    oldestDay = DayCurr;
                                }

                                if (YearCurr == oldestYear)
                                {
                                    if (MonthCurr < oldestMonth)
                                    {
                                        oldestMonth = MonthCurr;
                                        oldestDay = DayCurr;
                                    }
                                    if (MonthCurr == oldestMonth)
                                    {
                                        if (DayCurr < oldestDay)
                                        {
                                            oldestDay = DayCurr;
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }

            // Deletes when the folder holds more than one file, or when no name was parsed. In the
            // second case the built name is 0.0.0, which is then checked for existence.
            if (isFirst || Files.Length > 1)
            {
                string NameFileDel = oldestYear.ToString() + "." + oldestMonth.ToString() + "." + oldestDay.ToString() + ".UniversalClient.log";

                if (File.Exists(exePath + "\\UniversalClientLogs\\" + NameFileDel))
                {
                    try
                    {
                        File.Delete(exePath + "\\UniversalClientLogs\\" + NameFileDel);
                    }
                    catch (Exception)
                    {                        
                    }
                }
            }
        }


        /// <summary>
        /// Когда свободного места на диске меньше минимума, отдаем false что б очистить диск от старых логов
        /// в противном случае отдаем true
        /// </summary>
        /// <returns>если отдает false - надо очистить диск</returns>
        private static bool isMemoryEnough(int minMemoryValue)
        {
            // превращаем мегабайты в байты второе умножение для перевода в мегабайты
            long minMemoryValueByte = minMemoryValue * 1024L * 1024L;

            // The drive root is the first three characters of the base path, for example "C:\". If
            // no drive matches, the method returns false, which triggers cleanup.
            string drLetter = exePath.Substring(0, 3);
            foreach (var drive in DriveInfo.GetDrives())
            {
                if (drive.Name == drLetter)
                {
                    if (drive.AvailableFreeSpace < minMemoryValueByte)
                    {
                        return false;
                    }
                    else
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Always writes at level 1.
        /// </summary>
        public void WriteEntry(string msg)
        {
            WriteEntry(msg, 1);
        }

        private readonly LoggerLevel _loggerLevel = GetCurrentLevel();
        public void WriteEntry(string msg, LoggerLevel level)
        {
            // _loggerLevel is always None, so Info messages are dropped. All other messages are
            // written at level 1.
            if (_loggerLevel == LoggerLevel.None && level == LoggerLevel.Info)
            {
                return;
            }
            WriteEntry(msg, 1);
        }

        private static LoggerLevel GetCurrentLevel()
        {
            return LoggerLevel.None;
        }
    }

    /// <summary>
    /// Log levels named by the queue transport and the archive panel: the numbers WriteEntry
    /// compares with LogLevel.
    /// </summary>
    public enum Level
    {
        Critical = 1
    }

    public enum LogEntryType
    {
        ErrorWriteApplicationInformationToLog = 1
    }
}

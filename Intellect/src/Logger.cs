/*
 * Static file logger that appends entries to a daily file in a folder next to the executing
 * assembly. Each write first checks that the assembly's drive has at least minMemoryValue
 * megabytes free. When it does not, the entry is dropped and the oldest dated log file is deleted
 * instead. Messages above the configured level are ignored, and file errors during a write are
 * swallowed.
 */
using System;
using System.IO;
using System.Reflection;

namespace Intellect
{
  internal static class Logger
  {
    /// <summary>
    /// Directory of the loaded assembly. Its first three characters serve as the drive root in
    /// isMemoryEnough.
    /// </summary>
    static string exePath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);

    private static LoggerMsgLevel logLevel;
    private static int minMemoryValue = 10;
    private static Boolean isInit = false;

    private static readonly string Dvr = "Intellect";
    private static readonly String FolderName = Dvr + "Log";
    private static string FileName
    {
      get
      {
        // The name is Intellect_ followed by the date as yyyy.MM.dd and .log, so a new file starts
        // whenever the date changes.
        return Dvr + "_" + DateTime.Now.ToString("yyyy.MM.dd") + ".log";
      }
    }
    private static string DirPath
    {
      get
      {
        return Path.Combine(exePath, FolderName);
      }
    }
    private static string FullPath
    {
      get
      {
        return Path.Combine(DirPath, FileName);
      }
    }

    public static void WriteEntry(string Message, LoggerMsgLevel messageLevel = LoggerMsgLevel.Release)
    {
      // Setup on first use fixes the level at Release and the free-space threshold at 10 MB.
      if (!isInit)
      {
        logLevel = LoggerMsgLevel.Release;
        minMemoryValue = 10;
        isInit = true;
      }
      // Levels are compared by numeric value, and any level greater than logLevel is dropped.
      if ((int)messageLevel > (int)logLevel)
      {
        return;
      }
      try
      {
        Boolean memoryEnough = isMemoryEnough(minMemoryValue);
        if (memoryEnough)
        {
          // Both branches write the same three lines: a header with timestamp, level and user
          // name, then the message with a line break, then a blank separator.
          if (Directory.Exists(DirPath))
          {
            using (StreamWriter sw = new StreamWriter(FullPath, true))
            {
              sw.WriteLine(DateTime.Now.ToString("dd.MM.yyyy H:mm:ss:fff") +
                  " Уровень сообщения: " + messageLevel.ToString() +
                  " Пользователь: " + Environment.UserName);
              sw.WriteLine(Message + "\r\n");
              sw.WriteLine("\r\n");
            }
          }
          else
          {
            Directory.CreateDirectory(DirPath);
            using (StreamWriter sw = new StreamWriter(FullPath, true))
            {
              sw.WriteLine(DateTime.Now.ToString("dd.MM.yyyy H:mm:ss:fff") +
                  " Уровень сообщения: " + messageLevel.ToString() +
                  " Пользователь: " + Environment.UserName);
              sw.WriteLine(Message + "\r\n");
              sw.WriteLine("\r\n");
            }
          }
        }
        else
        {
          // With too little space the current message is lost, and only one old file is removed
          // per call.
          ReleaseDiskSpace();
        }
      }
      catch (Exception) { }
    }

    public static void ReleaseDiskSpace()
    {
      Boolean isFirst = true;
      
        Int32 oldestDay = 0;
        Int32 oldestMonth = 0;
        Int32 oldestYear = 0;
      
      String[] files = Directory.GetFiles(DirPath);
      
      foreach (String file in files)
      {
        // The date is read between the last underscore and the last ".log", then split on dots
        // into year, month and day. Files whose parts do not parse are ignored.
        Int32 dayIndex = file.LastIndexOf("_");
        Int32 logIndex = file.LastIndexOf(".log");
        if (dayIndex != -1 && logIndex != -1)
        {
          // A name with fewer than three dot-separated parts throws here. WriteEntry's catch
          // absorbs it, so no file is deleted on that call.
          String[] dateParts = file.Substring(dayIndex + 1, logIndex - dayIndex - 1).Split('.');
          Int32 year = -1;
          Int32 month = -1;
          Int32 day = -1;
          if (Int32.TryParse(dateParts[0], out year) &&
              Int32.TryParse(dateParts[1], out month) &&
              Int32.TryParse(dateParts[2], out day))
          {
            if (isFirst)
            {
              isFirst = false;
              oldestYear = year;
              oldestMonth = month;
              oldestDay = day;
            }
            else
            {
              if (year < oldestYear)
              {
                oldestYear = year;
                oldestMonth = month;
                oldestDay = day;
              }
              if (year == oldestYear)
              {
                if (month < oldestMonth)
                {
                  oldestMonth = month;
                  oldestDay = day;
                }
                if (month == oldestMonth)
                {
                  if (day < oldestDay)
                  {
                    oldestDay = day;
                  }
                }
              }
            }
          }
        }
      }
      // Deletion needs at least one parsed date and at least two files in the folder. The name is
      // rebuilt with zero-padded parts, so only a file named in that exact form is removed.
      if (!isFirst && files.Length > 1)
      {
        String fileName = Dvr + "_" + oldestYear.ToString("0000") + "." + oldestMonth.ToString("00") + "." + oldestDay.ToString("00") + ".log";
        if (File.Exists(Path.Combine(DirPath, fileName)))
        {
          try
          {
            File.Delete(Path.Combine(DirPath, fileName));
          }
          catch (Exception) { }
        }
      }
    }

    private static Boolean isMemoryEnough(Int32 minMemoryValue)
    {
      // minMemoryValue is in megabytes, so 10 becomes 10 * 1024 * 1024 = 10485760 bytes.
      Int64 bytesMinMemory = minMemoryValue * (long)1024 * (long)1024;
      // A path starting with C:\ gives "C:\", which is matched against DriveInfo.Name without
      // regard to case.
      String disk = exePath.Substring(0, 3);
      foreach (DriveInfo driveInfo in DriveInfo.GetDrives())
      {
        if (driveInfo.Name.ToLower().Equals(disk.ToLower()))
        {
          if (driveInfo.AvailableFreeSpace < bytesMinMemory)
          {
            return false;
          }
          else
          {
            return true;
          }
        }
      }
      // When no drive matches, there is counted as not enough space, which makes WriteEntry delete
      // an old file.
      return false;
    }
  }
}

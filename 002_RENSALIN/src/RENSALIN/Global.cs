using System;
using System.IO;
using System.Windows.Forms;
using System.Reflection;
using System.Resources;

namespace RENSALIN
{
    class Global
    {
        public static Language lng = new Language();

        public static string ConfigDirectory;

        public static string ExeName;
        public static Version PrgVersion;

        public static string ProgramVersion
        {
            get
            {
                string Version = PrgVersion.ToString();
                if (Version.EndsWith(".0"))
                {
                    return Version.Substring(0, Version.Length - 2);
                }
                else
                {
                    return Version;
                }
            }
        }


        public static Copiers CopData;


        private static string LogFile;
        /// <summary>
        /// A message is written only when its level is at most LogLevel. With the default of 0,
        /// only level 0 messages are written.
        /// </summary>
        public static byte LogLevel = 0;
        private static object lockLog = new object();

        public static DateTime StampStart = DateTime.Now;

        static Global()
        {
            ExeName = System.Reflection.Assembly.GetExecutingAssembly().GetName().Name;
            PrgVersion = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version;

            ConfigDirectory = System.Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
            ConfigDirectory = System.IO.Path.Combine(ConfigDirectory, "RENSALIN");
            ConfigDirectory = Path.GetDirectoryName(RENSALIN.ConfigDir.GetPath(null, Global.ExeName, Application.ExecutablePath));
        }
        /// <summary>
        /// Logging is turned on by creating the log file and turned off by deleting it. Nothing
        /// here creates the file.
        /// </summary>
        public static bool DoLog
        {
            get
            {
                return File.Exists(LogFile);
            }
        }


        /// <summary>
        /// Runs only when the log file already exists, so it never turns logging on.
        /// </summary>
        public static void LogNew(string message)
        {
            if (File.Exists(LogFile))
            {
                if (File.Exists(LogFile))
                {
                    try
                    {
                        File.Delete(LogFile);
                    }
                    catch
                    {

                    }
                }
                Log(0, message);
            }
        }
        public static void Log(byte loglevel, string message)
        {
            if (File.Exists(LogFile))
            {
                if (loglevel <= LogLevel)
                {
                    // The timestamp is evaluated inside the lock. This keeps concurrent writers
                    // from interleaving lines or racing on StampStart.
                    lock (lockLog)
                    {
                        File.AppendAllText(LogFile, LogTimeStamp + " " + ExeName + " " + message + "\r\n");
                    }
                }
            }
        }

        /// <summary>
        /// Every read resets StampStart. The second field is the number of milliseconds since the
        /// previous read, padded to 5 characters. Use it only to write a log line.
        /// </summary>
        public static string LogTimeStamp
        {
            get
            {
                DateTime lststamp = new DateTime(StampStart.Ticks);
                StampStart = DateTime.Now;
                return DateTime.Now.ToString("yyyy-MM-dd HH:mm.ss.fff") + " " + (StampStart - lststamp).TotalMilliseconds.ToString("0.0").PadLeft(5, ' ') + " ";
            }
        }
    }
}

/*
 * Holds program-wide static state: the language object, the configuration directory and ini files,
 * the program name and version, the shared copier list, and a file log. The static constructor
 * works out the name, version, ini path and log path before any member is used. The log's presence
 * switches logging on: Log writes only when that file exists and the level passes MaxLogLevel, and
 * each line's timestamp also reports the milliseconds since the previous one.
 */
using System;
using System.IO;
using System.Windows.Forms;
using System.Reflection;
using System.Resources;

namespace RENSALIN
{
    public partial class Global
    {
        public static Language lng = new Language();

        public static string ConfigDirectory;
        /// <summary>
        /// Table and column names: tables.ini in ConfigDirectory, loaded by DataBase on first use;
        /// then the program's own ini file (ExeName.ini), loaded here when it can be read.
        /// </summary>
        public static IniClass_Encoded iniDB_Tables, iniContent;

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
        public enum LogLevel : byte { Error, Warning, Info, Debug, Trace }
        /// <summary>
        /// A message is written only when its level is at most MaxLogLevel. With the default of 0,
        /// only level 0 messages are written.
        /// </summary>
        public static byte MaxLogLevel = 0;
        private static object lockLog = new object();

        public static DateTime StampStart = DateTime.Now;

        static Global()
        {
            // The running program; a host without an entry assembly (a test runner) gets the library.
            AssemblyName prg = (Assembly.GetEntryAssembly() ?? Assembly.GetExecutingAssembly()).GetName();
            ExeName = prg.Name;
            PrgVersion = prg.Version;

            ConfigDirectory = System.Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
            ConfigDirectory = System.IO.Path.Combine(ConfigDirectory, "RENSALIN");
            // The ini path comes from ConfigDir.GetPath; its folder replaces the ConfigDirectory
            // set just above and also holds the log file.
            string ini = RENSALIN.ConfigDir.GetPath(null, Global.ExeName, Application.ExecutablePath);
            ConfigDirectory = Path.GetDirectoryName(ini);
            LogFile = Path.Combine(ConfigDirectory, ExeName + ".log");
            // An ini file that cannot be read leaves iniContent null.
            try { iniContent = new IniClass_Encoded(ini); } catch { }
        }
        public static bool DoLog
        {
            get
            {
                return File.Exists(LogFile);
            }
        }


        /// <summary>
        /// Empties an existing log and writes message as its first line; level 0 always passes
        /// MaxLogLevel. Nothing happens when no log file exists.
        /// </summary>
        public static void LogNew(string message)
        {
            if (File.Exists(LogFile))
            {
                if (File.Exists(LogFile))
                {
                    try
                    {
                        File.WriteAllText(LogFile, "");
                    }
                    catch
                    {

                    }
                }
                Log((byte)0, message);
            }
        }
        public static void Log(LogLevel loglevel, string message)
        {
            Log((byte)loglevel, message);
        }
        public static void Log(byte loglevel, string message)
        {
            if (File.Exists(LogFile))
            {
                if (loglevel <= MaxLogLevel)
                {
                    // The lock keeps appends from threads in this process apart, and it also
                    // serialises the StampStart update done by LogTimeStamp.
                    lock (lockLog)
                    {
                        File.AppendAllText(LogFile, LogTimeStamp + " " + ExeName + " " + message + "\r\n");
                    }
                }
            }
        }

        /// <summary>
        /// Reading this resets StampStart, so the second value is the milliseconds since the
        /// previous read (the first read measures from class start-up), padded to five characters,
        /// as in " 12.3".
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

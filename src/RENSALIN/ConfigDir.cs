/*
 * Finds a settings file by checking, in order, the executable's folder, a RENSALIN\AppName folder
 * under the machine-wide application data folder, and an AppName folder directly under that data
 * folder. The first file that exists is returned; if none exists, the RENSALIN\AppName path is
 * returned so the file can be created there.
 */
using System;
using System.IO;

namespace RENSALIN
{
    public static class ConfigDir
    {
        public static string GetPath(string ConfigFileName, string AppName, string ExePath)
        {
            if (String.IsNullOrEmpty(ConfigFileName))
            {
                // An empty name defaults to the application name plus .ini, so an AppName of Scan
                // probes for Scan.ini.
                ConfigFileName = AppName + ".ini";
            }

            string apppath = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);

            if ((ConfigFileName != null) && (ConfigFileName.Length > 0))
            {
                // Only the bare file name is kept, with a leading backslash, so a passed
                // C:\x\app.ini is probed as \app.ini in each folder.
                ConfigFileName = "\\" + Path.GetFileName(ConfigFileName);

                string ConfigFilePath = Path.GetDirectoryName(ExePath) + ConfigFileName;
                if (File.Exists(ConfigFilePath))
                {
                    return ConfigFilePath;
                }

                ConfigFilePath = apppath + "\\" + "RENSALIN" + "\\" + AppName + ConfigFileName;
                if (File.Exists(ConfigFilePath))
                {
                    return ConfigFilePath;
                }


                ConfigFilePath = apppath + "\\" + AppName + ConfigFileName;
                if (File.Exists(ConfigFilePath))
                {
                    return ConfigFilePath;
                }

            }


            return apppath + "\\" + "RENSALIN" + "\\" + AppName + ConfigFileName;
        }

        public static string CommonConfigPath
        {
            get
            {
                return System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "RENSALIN");
            }
        }
    }
}

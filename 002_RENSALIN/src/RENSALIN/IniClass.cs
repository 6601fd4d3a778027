/*
 * Reads and writes values in a Windows INI file through the kernel32 private-profile functions.
 * The constructor fixes the file path once, and every later read and write passes that same path
 * to the API. GetIniBool builds on GetIniValue by turning the text it returns into a boolean.
 */
using System;
using System.Text;
using System.Runtime.InteropServices;
using System.IO;

namespace RENSALIN
{
    public class IniClass
    {

        //------------------------------------------------
        // Globalement-Variablen 
        //------------------------------------------------
        string filename;			// Dateiname
        public string Filename { get { return filename; } }

        //Imports
        [DllImport("kernel32.dll")]
        private static extern int GetPrivateProfileString(string lpAppName, string lpKeyName, string lpDefault, System.Text.StringBuilder lpReturnedString, int nSize, string lpFileName);

        [DllImport("kernel32.dll")]
        private static extern bool WritePrivateProfileString(string lpAppName, string lpKeyName, string lpString, string lpFileName);

        [DllImport("kernel32.dll")]
        private static extern int GetPrivateProfileSectionNames(IntPtr lpszReturnBuffer, uint nSize, string lpFileName);


        /// <summary>
        /// Keeps the path only if the file exists when the object is built. Otherwise filename is
        /// the empty string, and every later call passes that on to the API.
        /// </summary>
        public IniClass(string iniFile)
        {
            //nur wenn die Datei existiert
            if (File.Exists(iniFile))
            {
                filename = iniFile;
            }
            else
            {
                filename = "";
            }

        }

        /// <summary>
        /// The API fills the buffer with section names separated by '\0' and ends it with one extra
        /// '\0', and its return count leaves out that last one. Cutting the final separator and
        /// splitting the rest on '\0' turns "A\0B\0" (count 4) into {"A","B"}, and 2 is returned.
        /// When nothing is read, SectionNames keeps its old value and 0 is returned.
        /// </summary>
        public Int32 GetSections(ref string[] SectionNames)
        {
            uint MAX_BUFFER = 32767;    // Max. Puffergröße

            IntPtr pReturnedString = Marshal.AllocCoTaskMem((int)MAX_BUFFER);

            int bytesReturned = GetPrivateProfileSectionNames(pReturnedString, MAX_BUFFER, filename);


            if (bytesReturned == 0)
            {
                Marshal.FreeCoTaskMem(pReturnedString);
                return 0;
            }

            string sections = Marshal.PtrToStringAnsi(pReturnedString, bytesReturned);

            Marshal.FreeCoTaskMem(pReturnedString);

            SectionNames = sections.Substring(0, sections.Length - 1).Split(new char[1]);

            return SectionNames.Length;
        }

        /// <summary>
        /// A missing key comes back as the empty default. The 256-character buffer limits how much
        /// of a value is read.
        /// </summary>
        public string GetIniValue(string section, string key)
        {
            System.Text.StringBuilder temp = new System.Text.StringBuilder(256);
            string StdValue = "";
            GetPrivateProfileString(section, key, StdValue, temp, temp.Capacity, this.filename);
            return temp.ToString();
        }

        public bool GetIniBool(string section, string key, bool bDefault)
        {
            try
            {
                // Case and surrounding spaces are ignored, so " True " reads as true. Any other
                // text falls back to bDefault, including the empty result for a missing key.
                switch (GetIniValue(section, key).Trim().ToLower())
                {
                    case "0":
                    case "false":
                        return false;
                    case "1":
                    case "true":
                        return true;
                }
                return bDefault;
            }
            catch
            {
                return bDefault;
            }
        }

        public bool WriteIniValue(string section, string key, string value)
        {
            // A null value is sent as an empty string, so the key is written with an empty value.
            if (value == null) return WritePrivateProfileString(section, key, "", this.filename);
            return WritePrivateProfileString(section, key, value, this.filename);
        }

    }//class
}//namespace 

/*
 * Reads and writes an INI file through the Win32 private profile functions in kernel32. The file
 * path is fixed when the object is built and passed to every call. GetSections lists the section
 * names, GetIniValue reads a key as text, GetIniBool turns that text into a flag, and
 * WriteIniValue stores a key.
 */
using System;
using System.Data.SQLite;
using System.IO;
using System.Text;
using System.Windows.Forms;
using System.Runtime.InteropServices;

namespace RENSALIN
{
    public class IniClass
    {
        private string filename;
        [DllImport("kernel32.dll")]
        private static extern int GetPrivateProfileString(  string lpAppName,
                                                            string lpKeyName,
                                                            string lpDefault,
                                                            StringBuilder lpReturnedString,
                                                            int nSize,
                                                            string lpFileName);

        [DllImport("kernel32.dll")]
        private static extern bool WritePrivateProfileString(   string lpAppName,
                                                                string lpKeyName,
                                                                string lpString,
                                                                string lpFileName);

        [System.Runtime.InteropServices.DllImport("kernel32.dll")]
        private static extern int GetPrivateProfileSectionNames(IntPtr lpszReturnBuffer,
                                                                uint nSize,
                                                                string lpFileName);

        public string Filename
        {
            get
            {
                return filename;
            }
        }

        /// <summary>
        /// Keeps the path only if the file exists at construction time; otherwise filename is "",
        /// and every later call passes that empty name to the API.
        /// </summary>
        public IniClass (string iniFile)
	    {
            if (File.Exists(iniFile))
            {
                filename = iniFile;
            }
            else
            {
                filename = "";
            }
	    }

        public int GetSections(ref string[] SectionNames)
        {
            // 32767 bytes is the buffer handed to the API; section name lists longer than this
            // come back cut short.
            uint MAX_BUFFER = 32767;

            IntPtr pReturnedString = System.Runtime.InteropServices.Marshal.AllocCoTaskMem((int)MAX_BUFFER);

            int bytesReturned = GetPrivateProfileSectionNames(  pReturnedString,
                                                                MAX_BUFFER, filename);

            // A zero count means no sections, or no readable file. The buffer is freed,
            // SectionNames is left as the caller passed it, and 0 is returned.
            if (bytesReturned == 0)
            {
                System.Runtime.InteropServices.Marshal.FreeCoTaskMem(pReturnedString);
                return 0;
            }

            string sections = System.Runtime.InteropServices.Marshal.PtrToStringAnsi(  pReturnedString,
                                                                                    bytesReturned);

            System.Runtime.InteropServices.Marshal.FreeCoTaskMem(pReturnedString);
            //use of Substring below removes terminating null for split
            SectionNames = sections.Substring(0, sections.Length - 1).Split('\0');
            return SectionNames.Length;
        }

        public string GetIniValue(string section, string key)
        {
            // Values longer than the 256-character buffer come back truncated.
            StringBuilder temp = new StringBuilder(256);
            // A missing key or section returns this empty default, so callers cannot tell it apart
            // from a key set to "".
            string Default = "";
            int i = GetPrivateProfileString(section, key, Default, temp, temp.Capacity, filename);
            return temp.ToString();
        }

        public Boolean GetIniBool(string section, string key, Boolean bDefault)
        {
            try
            {
                // The text is trimmed and lower-cased, so " TRUE " counts as true. Only 0/false
                // and 1/true are recognised; any other text, including a missing key, yields
                // bDefault.
                string input = GetIniValue(section, key).Trim().ToLower();
                switch (input)
                {
                    case "0":
                    case "false":
                        return false;
                    case "1":
                    case "true":
                        return true;
                    default:
                        return bDefault;
                }
            }
            catch
            {
                return bDefault;
            }
        }

        public Boolean WriteIniValue(string section, string key, string value)
        {
            bool bResult;
            
            // Null is written as "" so the key is kept with an empty value. Passing null to
            // WritePrivateProfileString would delete the key instead.
            if (value == null)
            {
                bResult = WritePrivateProfileString(section, key, "", filename);
            }
            else
            {
                bResult = WritePrivateProfileString(section, key, value, filename);
            }

            return bResult;
        }
    }
}

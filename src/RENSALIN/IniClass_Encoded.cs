/*
 * Keeps INI-style settings in memory as a dictionary of sections, each a dictionary of key/value
 * strings, and stores them as plain text or as one Rijndael-encrypted hex line. ReadFile fills
 * Items from an embedded resource or a file, after decrypting content in the two-line encrypted
 * form, and follows $INCLUDE lines into the same dictionaries. Indexers, AddArea and AddKeyValue
 * read and change Items, and Write serializes every section, encrypting when Encoded is set. The
 * first name read or written becomes the target of the parameterless Write.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.IO;
using System.Security.Cryptography;

namespace RENSALIN
{
    public class IniClass_Encoded
    {
        /// <summary>
        /// Access entire group dictionary of strings/strings
        /// </summary>
        /// <param name="areaname">Group name</param>
        /// <returns>accessed dictionary</returns>
        public Dictionary<string, string> this[string areaname]
        {
            get
            {
                // A missing section returns null instead of an exception.
                try
                {
                    return Items[areaname];
                }
                catch
                {
                    return null;
                }
            }
        }

        /// <summary>
        /// Return or set value of areaname group with key = keyname
        /// </summary>
        /// <param name="areaname">Group name</param>
        /// <param name="keyname">Key name</param>
        /// <returns>Value</returns>
        public string this[string areaname,string keyname]
        {
            get
            {
                try
                {
                    // Returns null for a missing section or key, and also when either name is
                    // null, since the lookup throws and the catch turns that into null.
                    return Items[areaname][keyname];
                }
                catch
                {
                    return null;
                }
            }
            set
            {
                // Only an existing section can be written: for a missing section the value is
                // dropped silently, while a new key in an existing section is added.
                try
                {
                    Items[areaname][keyname] = value;
                }
                catch
                {

                }
            }
        }

        /// <summary>
        /// Access keep values of Items
        /// </summary>
        public string[] Areas
        {
            get
            {
                // Section names in the dictionary's enumeration order, copied into a new array.
                string[] result = new string[Items.Keys.Count];
                int I = 0;
                foreach (KeyValuePair<string, Dictionary<string, string>> key in Items)
                {
                    result[I++] = key.Key;
                }
                return result;
            }
        }

        /// <summary>
        /// Collection of groups
        /// </summary>
        public Dictionary<string, Dictionary<string, string>> Items = new Dictionary<string, Dictionary<string, string>>();

        /// <summary>
        /// Target of the parameterless Write; the first ReadFile or Write(filename) call sets it,
        /// and once it holds a non-blank name neither call changes it.
        /// </summary>
        private string _filename;

        /// <summary>
        /// Default constructor
        /// </summary>
        public IniClass_Encoded()
        {

        }

        /// <summary>
        /// Constructor that sets whether the file is written encrypted
        /// </summary>
        public IniClass_Encoded(bool encoded)
        {
            this.Encoded = encoded;
        }

        /// <summary>
        /// Returns the first resource of the entry assembly whose name ends with the given name,
        /// ignoring case, or null; settings.ini matches a resource named App.Config.settings.ini.
        /// </summary>
        private static Stream GetEmbeddedStream(string resourcename)
        {
            foreach (string name in System.Reflection.Assembly.GetEntryAssembly().GetManifestResourceNames())
            {
                if (name.EndsWith(resourcename, StringComparison.InvariantCultureIgnoreCase))
                {
                    return System.Reflection.Assembly.GetEntryAssembly().GetManifestResourceStream(name);
                }
            }
            return null;
        }

        /// <summary>
        /// Constructor that uses filename and reads it
        /// </summary>
        /// <param name="filename">filename to read</param>
        public IniClass_Encoded(string filename)
        {
            ReadFile(filename);
        }

        /// <summary>
        /// When true, Write saves the two-line encrypted form; reading never sets it, even for an
        /// encrypted file.
        /// </summary>
        public bool Encoded;

        private void ReadFile(string filename)
        {
            // Keys before any section header go to Global; each call, including each included
            // file, starts again in Global.
            string area = "Global";
            string[] lines;
            try
            {
                // Only the first, top-level call records the name, so included files do not
                // replace the target of Write.
                if (this._filename == null) this._filename = filename;

                // An embedded resource whose name ends with filename takes precedence over a file
                // on disk.
                Stream stream = GetEmbeddedStream(filename);

                if (stream == null)
                {
                    lines = File.ReadAllLines(filename);
                }
                else
                {
                    using (StreamReader s = new StreamReader(stream))
                    {
                        List<string> l = new List<string>();
                        string ln;
                        while ((ln = s.ReadLine()) != null)
                        {
                            l.Add(ln);
                        }
                        lines = l.ToArray();
                    }
                }

                
            }
            catch
            {
                throw new Exception("Ini file '" + filename + "' not found!");
            }

            // The encrypted form is exactly two lines, the marker and one hex string; the
            // decrypted text is split on CR and LF with empty lines dropped.
            if ((lines.Length == 2) && (lines[0].Equals("IniTypeAES1")))
            {
                lines = DecryptString(lines[1], "IniTypeAES-Key").Split(new char[]{'\r', '\n'}, StringSplitOptions.RemoveEmptyEntries);
            }

            try
            {
                foreach (string line in lines)
                {
                    // Escapes become control characters before Trim, so an escaped \r, \n or \t at
                    // either end of a line is trimmed away with the spaces.
                    string work_line = line.Replace("\\r", "\r").Replace("\\n", "\n").Replace("\\t", "\t").Trim();

                    if (work_line.Length == 0) continue;

                    // Test for directive
                    if (work_line[0] == '$')
                    {
                        if (work_line.StartsWith("$INCLUDE ", StringComparison.InvariantCultureIgnoreCase))
                        {
                            // For $INCLUDE common.ini # shared, Substring(8) keeps the text after
                            // the directive word, the empty TrimStart array trims whitespace, and
                            // the split on # or space leaves common.ini.
                            work_line = work_line.Substring(8).TrimStart(new char[] { }).Split(new char[] { '#', ' ' })[0];
                            ReadFile(work_line);
                        }

                    }
                    else if (work_line[0] == '[')
                    {
                        // Maybe we have a section
                        int endpos = work_line.IndexOf(']');
                        if (endpos >= 0)
                        {
                            // Text after the closing bracket is dropped, so [ Printers ] ; note
                            // names the section Printers. An empty name leaves the current section
                            // in place, and a repeated name, even across includes, makes Add
                            // throw.
                            work_line = work_line.Substring(0, endpos + 1).Trim(new char[] { '[', ']', ' ' });

                            // check if something left
                            if (work_line.Length != 0)
                            {
                                // ok, we have a section
                                Items.Add(work_line, new Dictionary<string, string>());
                                area = work_line.Clone() as string;

                            }

                        }

                    }
                        // are at beginning of line a letter or digit?
                    else if (char.IsLetterOrDigit(work_line[0]))
                    {
                        // Global exists?
                        if (!Items.ContainsKey(area))
                        {
                            // Only Global can be missing here, since every named section is added
                            // when its header is read; lines starting with other characters, such
                            // as ; or #, are skipped.
                            Items.Add("Global", new Dictionary<string, string>());
                        }

                        // get key and value
                        string[] pair = work_line.Split(new char[] { '=' }, 2);
                        // Splits at the first equals sign, so a=b=c gives key a and value b=c, and
                        // a line without one gives an empty value; a key repeated in a section
                        // throws.
                        Items[area].Add(pair[0], pair.Length > 1 ? pair[1] : "");
                    }
                }
            }
            catch (Exception exception)
            {
                // Callers get a plain Exception carrying the original message, whatever failed.
                throw new Exception(exception.Message);
            }

        }

        /// <summary>
        /// Return areas containing string info
        /// </summary>
        /// <param name="keyname">Key name</param>
        /// <param name="value">Value</param>
        /// <returns>Array of areas matching that string</returns>
        public string[] FindAreas(string keyname, string value)
        {
            var ret = new List<string>();

            foreach (string Area in Items.Keys)
            {
                // The indexer yields null for a missing key, so a null value matches every section
                // without that key; the comparison is ordinal and case-sensitive.
                if (string.Equals(this[Area, keyname], value))
                {
                    ret.Add(Area);
                }

            }

            return ret.ToArray();

        }

        /// <summary>
        /// Write stored information to filename
        /// </summary>
        /// <returns>success</returns>
        public bool Write()
        {
            if ((this._filename == null) || (this._filename.Trim().Length == 0))
            {
                throw new Exception("No filename");
            }

            return Write(this._filename);
        }

        /// <summary>
        /// Write to a different filename than one that was read
        /// </summary>
        /// <param name="filename">file to write</param>
        /// <returns>success</returns>
        public bool Write(string filename)
        {
            // A different name here is written to but does not become the default target when one
            // is already set.
            if ((this._filename == null) || (this._filename.Trim().Length == 0))
            {
                this._filename = filename;
            }

            List<string> strings = new List<string>();
            foreach (KeyValuePair<string, Dictionary<string, string>> area in Items)
            {
                if (strings.Count > 0)
                {
                    strings.Add("");
                }

                strings.Add("[" + area.Key + "]");

                foreach (KeyValuePair<string, string> key in area.Value)
                {
                    // Only CR and LF in values are escaped; tabs and keys are written unchanged.
                    strings.Add(key.Key + "=" + key.Value.Replace("\r", "\\r").Replace("\n", "\\n"));
                }

            }

            // The whole text, joined with CRLF, is encrypted into one hex line after the marker
            // line that ReadFile checks for.
            if (Encoded)
            {
                string[] array = new string[2] { "IniTypeAES1", "" };
                array[1] = EncryptString(string.Join("\r\n", strings.ToArray()), "IniTypeAES-Key");
                strings.Clear();

                foreach (string t in array)
                    strings.Add(t);
            }

            File.WriteAllLines(filename, strings.ToArray());

            return true;
        }

        /// <summary>
        /// Checks to see if areaname exists
        /// </summary>
        /// <param name="areaname">group name to check</param>
        /// <returns>true:Group exists</returns>
        public bool Exists(string areaname)
        {
            return Items.ContainsKey(areaname);
        }

        /// <summary>
        /// Adds a group if it does not exist
        /// </summary>
        /// <param name="areaname">Group name</param>
        public void AddArea(string areaname)
        {
            if (!Exists(areaname))
            {
                Items.Add(areaname, new Dictionary<string, string>());
            }
        }

        /// <summary>
        /// Adds a Key and Value or change Value if exists
        /// </summary>
        /// <param name="areaname">Group name to add</param>
        /// <param name="keyname">Key name</param>
        /// <param name="value">Value string</param>
        public void AddKeyValue(string areaname, string keyname, string value)
        {
            AddArea(areaname);
            if (Items[areaname].ContainsKey(keyname))
            {
                Items[areaname][keyname] = value;
            }
            else
            {
                Items[areaname].Add(keyname, value);
            }
        }

        /// <summary>
        /// The key string is padded with # to 32 characters and cut at 32, then turned into bytes
        /// with the system default encoding; the IV comes from a fixed 16-character string. Each
        /// ciphertext byte becomes two uppercase hex digits, so 0x0A gives 0A.
        /// </summary>
        public static string EncryptString(string Data, string sKey)
        {
            try
            {
                MemoryStream msIn = new MemoryStream(1024);
                Rijndael rj = Rijndael.Create();
                rj.Key = System.Text.Encoding.Default.GetBytes(sKey.PadRight(32, '#').Substring(0, 32));
                rj.IV = System.Text.Encoding.Default.GetBytes("Sample Vendor IV");

                CryptoStream csw = new CryptoStream(msIn, rj.CreateEncryptor(rj.Key, rj.IV), CryptoStreamMode.Write);
                StreamWriter sw = new StreamWriter(csw);

                string _ret = null;

                try
                {
                    sw.Write(Data);
                    sw.Flush();
                    // FlushFinalBlock writes the padded last block into msIn; reading before it
                    // would miss the tail of the ciphertext.
                    csw.FlushFinalBlock();

                    msIn.Position = 0;

                    while (msIn.Position < msIn.Length)
                    {
                        _ret += ((int)msIn.ReadByte()).ToString("X2");
                    }
                }
                catch (Exception ex)
                {
                    // Errors here are only printed; the hex gathered so far, or null, is returned.
                    Console.WriteLine("An error occurred: {0}", ex.Message);
                }
                finally
                {
                    sw.Close();
                    csw.Close();
                    msIn.Close();
                }

                return _ret;
            }
            catch (CryptographicException e)
            {
                Console.WriteLine("A Cryptographic error occurred: {0}", e.Message);
                return null;
            }
            catch (UnauthorizedAccessException e)
            {
                Console.WriteLine("A file error occurred: {0}", e.Message);
                return null;
            }
        }

        /// <summary>
        /// Reverses EncryptString with the same key and IV derivation: each hex pair becomes one
        /// byte written into the decrypting stream, and the plaintext gathered in msIn is read back
        /// as text.
        /// </summary>
        public static string DecryptString(string sData, string sKey)
        {
            try
            {
                Rijndael rj = Rijndael.Create();

                rj.Key = System.Text.Encoding.Default.GetBytes(sKey.PadRight(32, '#').Substring(0, 32));
                rj.IV = System.Text.Encoding.Default.GetBytes("Sample Vendor IV");

                MemoryStream msIn = new MemoryStream(1024);
                CryptoStream csw = new CryptoStream(msIn, rj.CreateDecryptor(rj.Key, rj.IV), CryptoStreamMode.Write);
                StreamReader sw = new StreamReader(msIn);

                string _ret = null;

                try
                {
                    // Two characters are consumed per byte; a single trailing character is
                    // ignored.
                    while (sData.Length > 1)
                    {
                        csw.WriteByte(Convert.ToByte(sData.Substring(0, 2), 16));
                        sData = sData.Substring(2);
                    }

                    // Completes decryption and strips padding; bad hex digits or a padding
                    // mismatch end in the catch below, which prints the error and leaves the
                    // result null.
                    csw.FlushFinalBlock();

                    msIn.Position = 0;

                    _ret = sw.ReadToEnd();

                }
                catch (Exception ex)
                {
                    Console.WriteLine("An error occurred: {0}", ex.Message);
                }
                finally
                {
                    sw.Close();
                    csw.Close();
                    msIn.Close();
                }

                return _ret;
            }
            catch (CryptographicException e)
            {
                Console.WriteLine("A Cryptographic error occurred: {0}", e.Message);
                return null;
            }
            catch (UnauthorizedAccessException e)
            {
                Console.WriteLine("A file error occurred: {0}", e.Message);
                return null;
            }
        }
        

    }


}

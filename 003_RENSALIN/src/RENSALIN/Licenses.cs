/*
 * Builds license request lines from the copiers and devices found on the network, and checks a
 * license file against the same hardware. GetLicenseRequest encrypts one identity line per copier
 * and per device from the same parts that CheckLicense later joins into decryption keys.
 * CheckLicense reads the file's serial line and picks a path by line count and second line: a
 * two-line dongle file, a demo file decrypted with a fixed key and bounded by a date window, or a
 * Type2 file whose lines only decrypt with keys built from attached hardware. Both file paths hand
 * the decrypted semicolon record to ValidateLicenseString, and the instance Language, when given,
 * supplies the messages. Licence queries a dongle over UDP and holds two symmetric-cipher helpers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;
using System.Net;
using System.Net.NetworkInformation;
using System.Reflection;
using System.Security.Cryptography;

namespace RENSALIN
{
    public class Licenses
    {
        /// <summary>
        /// Result of a check. A new instance is invalid, with empty names, zero counts and
        /// ExpireDate at tick 0; ExpireDate keeps that value for click-limited and full licenses.
        /// </summary>
        public class LicenseData
        {
            public string ProgramName = "";
            public string VersionName = "";
            public UInt16 Licenses;
            public string InfoMessage = "";
            public DateTime ExpireDate = new DateTime(0);
            public uint ExpireClicks;
            public bool IsValid;
            public string SerialNo = "";
        }

        /// <summary>
        /// Looked up by message key for InfoMessage. When null, as after the parameterless
        /// constructor, fixed English texts are used instead.
        /// </summary>
        Language lng;

        public const string pNameClicks = "Clicks";
        public const string pNameHEDAS = "HEDAS";
        public const string pNameSnmpReport = "SNMP-Report";
        public const string pNameCopReport = "RENSALIN-Report";
        public const string pNameCopManager = "RENSALIN-Manager";
        public const string pNameCardReload = "PC-CardReload";

        /// <summary>
        /// Collects the value of every public string field whose name starts with "pName", so
        /// adding such a constant adds a recognised program without touching the checks. GetFields
        /// promises no order and the checks take the first prefix match, so no name may be a prefix
        /// of another.
        /// </summary>
        public static string[] ProgramNames
        {
            get
            {
                List<string> list =  new List<string>();
                foreach (FieldInfo p in typeof(Licenses).GetFields())
                {
                    if (p.Name.StartsWith("pName") && p.FieldType == typeof(String))
                    {
                        object o = p.GetValue(null);
                        if (o != null)
                        {
                            list.Add(o.ToString());
                        }
                    }
                }
                return list.ToArray();
            }
        }

        public Licenses()
        {
        }

        public Licenses(Language language)
        {
            lng = language;
        }

        public static string[] GetLicenseRequest(LicenseData lData, snmpCopierCollection copiers, DeviceCollection devices, string RequestPassword)
        {
            // The caller's password is replaced by a fixed key here, so every request is encrypted
            // the same way whatever is passed in.
            RequestPassword = "REQUEST_PASSWORD_PLACEHOLDER"; // immer feste version für kompatibilitet
            List<string> request = new List<string>();

            if (copiers != null)
            {
                foreach (KeyValuePair<IPAddress, snmpCopier> kvp in copiers)
                {
                    snmpCopier actC = kvp.Value;

                    // A copier line is "Name;MAC;Serial;Counter". It is encrypted with
                    // Tools.StringEncrypt and converted from hex to Base64, giving one printable
                    // request line.
                    string str = String.Join(";",
                        new string[] {
                            actC.Name,
                            actC.MAC_Address,
                            actC.Serial_No,
                            actC.TotalCounter.ToString()
                        }
                        );
                    request.Add(Tools.HexString_to_Base64(Tools.StringEncrypt(str, RequestPassword, true)));
                }
            }

            if (devices != null)
            {
                foreach (Device d in devices)
                {
                    // An exception while reading a device, such as a null name, skips that device
                    // without aborting the request.
                    try
                    {
                        if (d.DeviceName.Equals("ClicksBox"))
                        {
                            // A ClicksBox yields five lines numbered 1 to 5 in place of a device
                            // number. These match the five numbers CheckLicense tries when it
                            // builds a ClicksBox key.
                            for (int i = 1; i <= 5; i++)
                            {
                                string s = String.Join(";", new string[]{
                            d.DeviceName,
                            d.MAC,
                            i.ToString()});
                                request.Add(Tools.HexString_to_Base64(Tools.StringEncrypt(s, RequestPassword, true)));
                            }
                        }
                        else
                        {
                            string s = String.Join(";", new string[]{
                            d.DeviceName,
                            d.MAC,
                            d.DeviceNo.ToString()});
                            request.Add(Tools.HexString_to_Base64(Tools.StringEncrypt(s, RequestPassword, true)));
                        }
                    }
                    catch { }
                }
            }

            // The blank line separates the encrypted hardware lines from the plain summary that
            // follows.
            request.Add("");
            request.Add("Program: " + lData.ProgramName);
            request.Add("Version: " + lData.VersionName);
            request.Add("Licenses: " + lData.Licenses);

            return request.ToArray();
        }

        /// <summary>
        /// Errors inside the demo and Type2 paths are swallowed and the data built so far is
        /// returned, but a missing or unreadable file throws from File.ReadAllLines.
        /// </summary>
        public LicenseData CheckLicense(string filename, snmpCopierCollection copiers, DeviceCollection devices)
        {
            LicenseData retData = new LicenseData();
            retData.InfoMessage = lng != null ? lng["InvalidLicense"] : "Invalid license";
            string[] licenseLines = File.ReadAllLines(filename);
            // The serial is the text after the first '=', trimmed, so "Serial= AB12 " gives
            // "AB12". Without such a line SerialNo stays empty and Type2 keys end in "-".
            if (licenseLines.Length >= 2 && licenseLines[0].StartsWith("Serial="))
            {
                retData.SerialNo = licenseLines[0].Split(new char[] { '=' })[1].Trim();
            }
            // Exactly two lines mean a dongle license, accepted as the Clicks program without
            // further checks. Fewer than two lines fall through to the invalid result.
            if (licenseLines.Length == 2)
            {
                retData.InfoMessage = lng != null ? lng["DongleLicense"] : "Dongle license";
                retData.IsValid = true;
                retData.ProgramName = Licenses.pNameClicks;
                return retData;
            }
            else if (licenseLines.Length > 2)
            {
                #region Demo-Version
                if (licenseLines[1].Equals("Licence=Demo"))
                {
                    try
                    {
                        FileInfo fi = new FileInfo(filename);
                        LicenseData ldTest = ValidateLicenseString(Tools.StringDecrypt(licenseLines[2], "DEMO_LICENSE_KEY_PLACEHOLDER"));
                        String decryptText = Tools.StringDecrypt(licenseLines[2], "DEMO_LICENSE_KEY_PLACEHOLDER");
                        licenseLines = decryptText.Split(new char[] { ';' });
                        if (ldTest.IsValid)
                        {
                            retData.ProgramName = ldTest.ProgramName;
                            retData.VersionName = ldTest.VersionName;
                            retData.Licenses = ldTest.Licenses;
                            retData.IsValid = ldTest.IsValid;
                            retData.InfoMessage = ldTest.InfoMessage;
                        }

                        // From here on the message reads demo-expired, and it only becomes "OK"
                        // when both the date window and the record checks below succeed.
                        retData.InfoMessage = (lng != null ? lng["DemoExpired"] : "Demo expired");
                        // The third record field is read as day.month.year. One day is added so
                        // the license runs to the end of its last day.
                        string[] dateString = licenseLines[2].Split(new char[] { '.' });
                        retData.ExpireDate = new DateTime(Convert.ToInt16(dateString[2]), Convert.ToInt16(dateString[1]), Convert.ToInt16(dateString[0])).AddDays(1);
                        // The current time must lie between the file's last write time and the
                        // expiry, and the write time is then moved to now. A clock set back before
                        // the previous check therefore fails the window.
                        if (DateTime.Now.Ticks <= retData.ExpireDate.Ticks && DateTime.Now.Ticks >= fi.LastWriteTime.Ticks)
                        {
                            fi.LastWriteTime = DateTime.Now;
                            // This repeats ValidateLicenseString's parsing on the split record.
                            // Only the date form of the third field gets here, because it was
                            // already parsed as a date above.
                            if (licenseLines.Length == 4)
                            {
                                #region old
                                if (licenseLines[0].Equals("Hör electronic")
                                    && licenseLines[3].StartsWith("Anzahl "))
                                {
                                    foreach (string pName in ProgramNames)
                                    {
                                        if (licenseLines[1].ToLower().StartsWith(pName.ToLower()))
                                        {
                                            retData.ProgramName = pName;
                                            break;
                                        }
                                    }
                                    if (retData.ProgramName.Length > 0)
                                    {
                                        try
                                        {
                                            // The count is the text after '=' up to the next space
                                            // in the fourth field, so "Anzahl =12 Std" gives 12.
                                            // The version is the last space-separated word, "Std"
                                            // here.
                                            retData.Licenses = Convert.ToUInt16(licenseLines[3].Split(new char[] { '=' })[1].Split(new char[] { ' ' })[0]);
                                        }
                                        catch
                                        {
                                            // A count that is not a 16-bit number ends the check
                                            // with the data as set so far.
                                            return retData;
                                        }
                                        int count = licenseLines[3].Trim().Split(new char[] { ' ' }).Length;
                                        retData.VersionName = licenseLines[3].Trim().Split(new char[] { ' ' })[count - 1].Trim();
                                        retData.InfoMessage = "OK";
                                        retData.IsValid = true;
                                    }
                                }
                                #endregion
                            }
                        }
                    }
                    catch { }
                    // A demo file never reaches the Type2 branch. Decryption or parsing errors end
                    // here with the data as built.
                    return retData;
                }
                #endregion
                #region Type2
                else if (licenseLines[1].Equals("Licence=Type2"))
                {
                    // verificated counts the license lines decrypted by attached hardware.
                    // decryptText holds the first decrypted record, and every later match must
                    // equal it.
                    int verificated = 0;
                    string decryptText = "";
                    if (copiers != null)
                    {
                        foreach (KeyValuePair<IPAddress, snmpCopier> kvp in copiers)
                        {
                            snmpCopier actC = kvp.Value;
                            try
                            {
                                // Lines from index 2 on are tried. Blank lines are ones already
                                // used up by earlier hardware.
                                for (int n = 2; n < licenseLines.Length; n++)
                                {
                                    if (licenseLines[n].Length > 0)
                                    {
                                        // The key is "MAC-Serial-FileSerial" of the copier. A
                                        // non-empty result counts as a successful decryption.
                                        string tmpDec = Tools.StringDecrypt(
                                        licenseLines[n],
                                        String.Join("-", new string[]{actC.MAC_Address,
                                                                      actC.Serial_No,
                                                                      retData.SerialNo}));
                                        if (tmpDec != null && tmpDec.Length > 0)
                                        {
                                            if (decryptText.Length == 0)
                                            {
                                                decryptText = tmpDec;
                                            }
                                            else if (!decryptText.Equals(tmpDec))
                                            {
                                                // A line that decrypts to a different record is
                                                // skipped, and the search moves to the next line.
                                                continue;
                                            }
                                            // Blanking the matched line stops another copier or
                                            // device from counting it again. The break limits each
                                            // copier to one line.
                                            licenseLines[n] = "";
                                            verificated++;
                                            break;
                                        }
                                    }
                                }
                            }
                            catch { }
                        }
                    }

                    if (devices != null)
                    {
                        foreach (Device d in devices)
                        {
                            try
                            {
                                for (int n = 2; n < licenseLines.Length; n++)
                                {
                                    if (licenseLines[n].Length > 0)
                                    {
                                        string tmpDec = "";
                                        if (d.DeviceName.Equals("ClicksBox"))
                                        {
                                            // i is incremented inside the key expression, so the
                                            // keys use 1 to 5 in order. The first non-empty result
                                            // stops the loop; if none decrypts, tmpDec keeps the
                                            // last attempt's result.
                                            for (int i = 1; i <= 5; )
                                            {
                                                tmpDec = Tools.StringDecrypt(
                                                licenseLines[n],
                                                String.Join("-", new string[]{d.MAC,
                                                                         (i++).ToString(),
                                                                         retData.SerialNo}));
                                                if (tmpDec != null && tmpDec.Length > 0)
                                                {
                                                    break;
                                                }
                                            }
                                        }
                                        else
                                        {
                                            // Other devices use "MAC-DeviceNo-FileSerial", built
                                            // from the same parts their request line carried.
                                            tmpDec = Tools.StringDecrypt(
                                            licenseLines[n],
                                            String.Join("-", new string[]{d.MAC,
                                                                      d.DeviceNo.ToString(),
                                                                      retData.SerialNo}));
                                        }
                                        if (tmpDec != null && tmpDec.Length > 0)
                                        {
                                            if (decryptText.Length == 0)
                                            {
                                                decryptText = tmpDec;
                                            }
                                            else if (!decryptText.Equals(tmpDec))
                                            {
                                                continue;
                                            }
                                            licenseLines[n] = "";
                                            verificated++;
                                            // A ClicksBox keeps scanning after a match, so one box
                                            // can use up several lines, one per number it was
                                            // issued. Other devices stop at their first match.
                                            if (!d.DeviceName.Equals("ClicksBox"))
                                            {
                                                break;
                                            }
                                        }
                                    }
                                }
                            }
                            catch { }
                        }
                    }
                    // Any number of matches above zero leads to validation of the one shared
                    // record, and that record's own count becomes Licenses.
                    retData.Licenses = 0;
                    if (verificated > 0)
                    {
                        LicenseData ldTest = Licenses.ValidateLicenseString(decryptText);
                        if (ldTest.IsValid)
                        {
                            retData.ProgramName = ldTest.ProgramName;
                            retData.VersionName = ldTest.VersionName;
                            retData.Licenses = ldTest.Licenses;
                            retData.IsValid = ldTest.IsValid;
                            retData.InfoMessage = ldTest.InfoMessage;
                        }
                    }
                }
                #endregion
            }

            return retData;
        }

        /// <summary>
        /// Expects exactly four semicolon fields: a fixed first text, the program, the expiry and
        /// "Anzahl ..." with the count and version. The program field is matched against
        /// ProgramNames by case-insensitive prefix.
        /// </summary>
        public static LicenseData ValidateLicenseString(string license)
        {
            LicenseData licenseData = new LicenseData();
            // A null license throws here, before the try.
            string[] licenseLines = license.Split(new char[] { ';' });
            try
            {
                if (licenseLines.Length == 4 &&
                    licenseLines[0].Equals("Hör electronic")
                        && licenseLines[3].StartsWith("Anzahl "))
                {
                    foreach (string pName in ProgramNames)
                    {
                        if (licenseLines[1].ToLower().StartsWith(pName.ToLower()))
                        {
                            licenseData.ProgramName = pName;
                            break;
                        }
                    }
                    if (licenseData.ProgramName.Length > 0)
                    {
                        // A malformed count throws and is caught, which returns the data invalid
                        // but with ProgramName already set.
                        licenseData.Licenses = Convert.ToUInt16(licenseLines[3].Split(new char[] { '=' })[1].Split(new char[] { ' ' })[0]);
                        int count = licenseLines[3].Trim().Split(new char[] { ' ' }).Length;
                        licenseData.VersionName = licenseLines[3].Trim().Split(new char[] { ' ' })[count - 1].Trim();
                        // The third field is tried first as a date in the current culture (plus
                        // one day, to cover the whole last day), then as a click count, then as
                        // the literal "Vollversion". Anything else returns the data invalid. A
                        // failed uint parse leaves ExpireClicks at 0.
                        if (DateTime.TryParse(licenseLines[2], out licenseData.ExpireDate))
                        {
                            licenseData.ExpireDate = licenseData.ExpireDate.AddDays(1);
                        }
                        else if (!uint.TryParse(licenseLines[2], out licenseData.ExpireClicks)
                            && !licenseLines[2].Equals("Vollversion"))
                        {
                            return licenseData;
                        }
                        licenseData.InfoMessage = "OK";
                        licenseData.IsValid = true;
                    }
                }
            }
            catch { }
            return licenseData;
        }
    }

    /// <summary>
    /// Holds the dongle address and license number for CheckDongle, plus two cipher helpers that
    /// share one key rule: the key string is padded with '#' to 32 characters and cut to 32.
    /// </summary>
    public class Licence
    {
        public IPAddress IPofDongle;
        public UInt16 licence;
        public bool Plus;
        public bool One;

        /// <summary>
        /// Returns a 12-digit hex string from the dongle reply. It returns null when no address is
        /// set, the exchange fails, the status byte is not 1 or the echo check fails.
        /// </summary>
        public string CheckDongle()
        {
            if (IPofDongle == null)
            {
                return null;
            }
            UDP _udpSend = new UDP();
            _udpSend.SiteCode = 999;
            RNGCryptoServiceProvider rng = new RNGCryptoServiceProvider();
            // The buffer is filled with random bytes before the command and data are written, so
            // the untouched bytes act as a fresh challenge on each call.
            rng.GetBytes(_udpSend.Buffer);
            _udpSend.SetCommand("READ", true, (byte)0x00, (byte)0x05);
            _udpSend.DataLength = 24;
            _udpSend.SetData(0, (byte)1);
            _udpSend.IP_Address = IPofDongle;
            // The license number is written most significant byte first at data offset 24. Because
            // the field is 16-bit, the first two bytes are zero.
            _udpSend.SetData(24, new byte[] { Convert.ToByte(licence >> 24), Convert.ToByte(licence >> 16), Convert.ToByte(licence >> 8), Convert.ToByte(licence) });
            // A plain copy is kept before encoding and sending, because DoPacket replaces the
            // buffer with the reply and the checks below compare against what was sent.
            byte[] buffer = (byte[])_udpSend.Buffer.Clone();
            _udpSend.Encode = true;
            if (!_udpSend.DoPacket(ref _udpSend.Buffer))
            {
                return null;
            }

            if (_udpSend.Buffer[11] != 1)
            {
                return null;
            }

            // Reply bytes 12 to 24 must equal the sent byte XOR 0x5A with its nibbles swapped. A
            // sent 0x12 gives 0x48, so 0x84 is expected.
            for (byte i = 1; i <= 13; i++)
            {
                buffer[11 + i] = (byte)((buffer[11 + i]) ^ 0x5A);
                if (_udpSend.Buffer[11 + i] != (byte)(((buffer[11 + i]) >> 4 & 0x0F) | (((buffer[11 + i]) << 4 & 0xF0))))
                {
                    return null;
                }
            }
            // Bytes 25 to 34 are unmasked by subtracting the sent random byte, wrapping modulo
            // 256.
            for (byte i = 14; i <= 23; i++)
            {
                _udpSend.Buffer[11 + i] -= buffer[11 + i];
            }

            // Bytes 27 to 32 are printed as two hex digits each. The width pads with a space,
            // which is then replaced by 0, so 0x0A gives "0A".
            return String.Format("{0,2:X}{1,2:X}{2,2:X}{3,2:X}{4,2:X}{5,2:X}", _udpSend.Buffer[27], _udpSend.Buffer[28], _udpSend.Buffer[29], _udpSend.Buffer[30], _udpSend.Buffer[31], _udpSend.Buffer[32]).Replace(" ", "0");
        }

        /// <summary>
        /// Despite its name, this runs a DES encryptor over the UTF-8 bytes of sData and returns
        /// the output as Base64.
        /// </summary>
        public string DecryptString2(string sData, string sKey)
        {
            SymmetricAlgorithm des = new System.Security.Cryptography.DESCryptoServiceProvider();
            ICryptoTransform desdecrypt = des.CreateEncryptor(Encoding.Default.GetBytes(sKey.PadRight(32, '#').Substring(0, 32)), Encoding.Default.GetBytes(" Hör electronic "));
            byte[] cipher = null;

            cipher = Encoding.UTF8.GetBytes(sData);
            MemoryStream ms = new MemoryStream();
            CryptoStream cs = new CryptoStream(ms, desdecrypt, CryptoStreamMode.Write);
            cs.Write(cipher, 0, cipher.Length);
            cs.FlushFinalBlock();
            cs.Close();
            return Convert.ToBase64String(ms.ToArray());
        }

        /// <summary>
        /// Reads sData as hex pairs and decrypts it with Rijndael, using this class's key rule and
        /// a fixed IV string. Returns the plain text, or null on any error.
        /// </summary>
        public string DecryptString(string sData, string sKey)
        {
            string Value = null;
            try
            {
                Rijndael algRijndael = Rijndael.Create();
                algRijndael.Key = Encoding.Default.GetBytes(sKey.PadRight(32, '#').Substring(0, 32));
                algRijndael.IV = Encoding.Default.GetBytes(" Hör electronic ");
                MemoryStream mstrmCiphertext = new MemoryStream(1024);
                CryptoStream csrmDecryptStream = new CryptoStream(mstrmCiphertext, algRijndael.CreateDecryptor(algRijndael.Key, algRijndael.IV), CryptoStreamMode.Write);
                StreamReader encrStream = new StreamReader(mstrmCiphertext);
                try
                {
                    // Each two hex digits become one byte, so "0A1F" writes 0x0A and then 0x1F. A
                    // trailing odd digit is dropped.
                    while (sData.Length > 1)
                    {
                        csrmDecryptStream.WriteByte(Convert.ToByte(sData.Substring(0, 2), 16));
                        sData = sData.Substring(2);
                    }
                    // FlushFinalBlock processes the last block and strips the padding. A wrong key
                    // or corrupt data typically throws here, leaving Value null.
                    csrmDecryptStream.FlushFinalBlock();
                    mstrmCiphertext.Position = 0;
                    Value = encrStream.ReadToEnd();
                }
                catch (Exception ex)
                {
                    // Inner errors are only written to the console. The method still returns
                    // normally, with Value null.
                    Console.WriteLine("An error occurred: {0}", ex.Message);
                }
                finally
                {
                    encrStream.Close();
                    csrmDecryptStream.Close();
                    mstrmCiphertext.Close();
                }
            }
            catch (CryptographicException ex)
            {
                Console.WriteLine("A Cryptographic error occurred: {0}", ex.Message);
                Value = null;
            }
            catch (UnauthorizedAccessException ex)
            {
                Console.WriteLine("A file error occurred: {0}", ex.Message);
                Value = null;
            }
            return Value;
        }
    }
}

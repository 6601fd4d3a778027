/*
 * Validates a program licence tied to a hardware dongle reached over UDP. CheckDongle sends a READ
 * request encoded with site code 999, verifies that the reply echoes a transformed copy of the
 * request, and extracts a 6-byte hardware address as 12 hex chars. CheckLicense combines that
 * address with a serial number from Licence.Key to form a key, decrypts the licence text in the
 * same file with DecryptString, and accepts it only if the leading words match a fixed header
 * naming the program. SendRequest and CheckDongle(udpBuffer, byte[]) split the same exchange into
 * send and later check, linked by the saved request copy. EncryptString and DecryptString form a
 * hex/Rijndael pair sharing the same key derivation.
 */
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Security.Cryptography;
using System.Windows.Forms;

namespace RENSALIN
{
    public static class DongleLicense
    {
        private const ushort SiteCode = 999;

        public static bool CheckLicense(ref string result, string ProgrammName, string MacAddress)
        {
            // Licence.Key is looked up in the directory of the path that ConfigDir returns for
            // Clicks.ini.
            string path1 = ConfigDir.GetPath("Clicks.ini", "Clicks", Application.ExecutablePath);
            string path2 = Path.GetDirectoryName(path1) + "\\" + "Licence.Key";
            if (!File.Exists(path2))
            {
                result = "Lizenz-Datei nicht gefunden (" + Path.GetFileName(path2) + ")";
                return false;
            }
            try
            {
                string[] strArray = File.ReadAllLines(path2);
                // Line one of the key file supplies the serial after its first '=' and line two
                // the hex ciphertext; a missing line or '=' throws and ends in the generic failure
                // message below.
                string keyString = "MAC:" + MacAddress + "/SerNo:" + strArray[0].Split('=')[1].Trim();
                string encryptString = strArray[1].Split('=')[1].Trim();

                string licanceString = DongleLicense.DecryptString(encryptString, keyString);
                if (licanceString != null)
                {
                    // The decrypted text must be space-separated, with tokens 0 to 6 fixed and
                    // token 5 equal to ProgrammName; tokens from 7 on become the returned result
                    // text.
                    string[] strArray2 = licanceString.Split(' ');
                    if (strArray2[0] == "Brimevia" && strArray2[1] == "electronic" && (strArray2[2] == "-" && strArray2[3] == "Lizenz") && (strArray2[4] == "für" && strArray2[5] == ProgrammName && strArray2[6] == "-"))
                    {
                        result = string.Join(" ", strArray2, 7, strArray2.Length - 7);
                        return true;
                    }
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
            }
            // Reached on any decrypt or format failure. Assumes MacAddress has at least 12 chars
            // and inserts dashes from the right so earlier indexes stay valid: "001122334455"
            // becomes "00-11-22-33-44-55".
            result = "Der Dongle ist erreichbar" + "\n\n" + "MAC-Adresse: " + MacAddress.Substring(0, 12).Insert(10, "-").Insert(8, "-").Insert(6, "-").Insert(4, "-").Insert(2, "-") + "\n\n" + "Lizenz-Datei fehlerhaft" + "\n";

            return false;
        }

        /// <summary>
        /// Returns false with a message when the dongle does not answer; otherwise the outcome and
        /// result text come from CheckLicense.
        /// </summary>
        public static bool GetString(ref string result, udpSocket udpS, IPAddress ip, string ProgrammName)
        {
            string MacAddress = DongleLicense.CheckDongle(udpS, ip);
            if (MacAddress == null)
            {
                result = "Dongle antwortet nicht";
                return false;
            }
            return DongleLicense.CheckLicense(ref result, ProgrammName, MacAddress);
        }

        /// <summary>
        /// Builds the same request as CheckDongle(udpSocket, IPAddress) but only sends it;
        /// udpB_Copy must be kept and passed with the reply to CheckDongle(udpBuffer, byte[]).
        /// </summary>
        public static void SendRequest(udpSocket udpS, IPAddress ip, ref byte[] udpB_Copy)
        {
            udpBuffer buff = new udpBuffer((ushort)999);
            buff.ip = ip;
            buff.SetCommand(udpCommand.READ, true, (byte)0, (byte)5);
            buff.DataLength = 24U;
            buff.SetData(0U, (byte)1);
            buff.Encode = true;
            // The copy is taken before sending so the reply can be checked against exactly what
            // was sent.
            udpB_Copy = buff.buffer.Clone() as byte[];
            udpS.SendPacket(buff);
        }

        /// <summary>
        /// Modifies both arguments: it decodes udpB in place and XORs copy bytes 8 to 20, so one
        /// saved copy can check only one reply. Returns null on a mismatch after logging both
        /// buffers to Debug.log.
        /// </summary>
        public static string CheckDongle(udpBuffer udpB, byte[] udpB_Copy)
        {
            string path1 = ConfigDir.GetPath("Clicks.ini", "Clicks", Application.ExecutablePath);
            string path = Path.GetDirectoryName(path1) + "\\" + "Debug.log";
            // Call for the Decryption of the answer
            udpB.DecodePacket((ushort)999);

            // Compare the echoed bytes with the nibble-swapped request
            for (byte b = 1; b <= 13; b++)
            {
                // Example: copy byte 0x12 XOR 90 (0x5A) is 0x48, and the reply must then hold its
                // nibble swap, 0x84.
                udpB_Copy[7 + b] ^= 90;
                if (udpB.buffer[7 + b] != ((udpB_Copy[7 + b] >> 4 & 0xf) | (udpB_Copy[7 + b] << 4 & 0xf0)))
                {
                    string stringCode = "";
                    foreach (byte x in udpB.buffer) stringCode += " " + x.ToString("X2");
                    File.AppendAllText(path, DateTime.Now.ToShortTimeString() + " Vergleichs-Fehler" + stringCode + "\r\n", Encoding.ASCII);

                    stringCode = "";
                    foreach (byte x in udpB_Copy) stringCode += " " + x.ToString("X2");
                    File.AppendAllText(path, DateTime.Now.ToShortTimeString() + " Vergleichs-Fehler" + stringCode + "\r\n", Encoding.ASCII);
                    return null;
                }
            }

            // Decode the key bytes by subtracting the request bytes
            for (byte i = 21; i <= 30; i++)
                udpB.buffer[i] -= udpB_Copy[i];

            // Return the key as hex string
            return string.Format("{0,02:X}{1,02:X}{2,02:X}{3,02:X}{4,02:X}{5,02:X}",
                udpB.buffer[23], udpB.buffer[24],
                udpB.buffer[25], udpB.buffer[26],
                udpB.buffer[27], udpB.buffer[28]).Replace(" ", "0");
        }

        /// <summary>
        /// Does the full exchange in one call: build, send and wait through DoPacket, then verify.
        /// A failed DoPacket is logged to Debug.log as a time-out and returns null.
        /// </summary>
        public static string CheckDongle(udpSocket udpS, IPAddress ip)
        {
            string path1 = ConfigDir.GetPath("Clicks.ini", "Clicks", Application.ExecutablePath);
            string path = Path.GetDirectoryName(path1) + "\\" + "Debug.log";
            udpBuffer buff = new udpBuffer((ushort)999);
            buff.ip = ip;
            buff.SetCommand(udpCommand.READ, true, (byte)0, (byte)5);
            buff.DataLength = 24U;
            buff.SetData(0U, (byte)1);
            buff.Encode = true;
            // Cloned before DoPacket because buff is passed by ref and may come back holding the
            // reply.
            byte[] udpB_Copy = buff.buffer.Clone() as byte[];
            if (!udpS.DoPacket(ref buff))
            {
                File.AppendAllText(path, DateTime.Now.ToShortTimeString() + " Dongle-Time-Out\r\n", Encoding.ASCII);
                return null;
            }
            return CheckDongle(buff, udpB_Copy);
        }

        /// <summary>
        /// Returns the ciphertext as uppercase hex pairs, or null when an exception is caught. The
        /// key is sKey padded with '#' or cut to exactly 32 chars, converted with Encoding.Default,
        /// the same derivation DecryptString needs to reverse it.
        /// </summary>
        public static string EncryptString(string Data, string sKey)
        {
            MemoryStream ObjMemoryStream;
            Rijndael ObjSymmetric;
            CryptoStream ObjCryptoStream;
            StreamWriter ObjStreamWriter;
            string result;

            try
            {
                // Preset write-only Buffer-Stream
                ObjMemoryStream = new MemoryStream(1024);
                // Get Rjindael algorithm
                ObjSymmetric = Rijndael.Create();
                // preset key. Use the substring after horizontal padding (#) yourself
                ObjSymmetric.Key = Encoding.Default.GetBytes(sKey.PadRight(32, '#').Substring(0, 32));
                // The IV is a fixed string in Encoding.Default, so the same plaintext and key
                // always give the same ciphertext.
                ObjSymmetric.IV = Encoding.Default.GetBytes(" Brimevia electronic ");
                // CryptoStream: Transposition Stream
                ObjCryptoStream = new CryptoStream(ObjMemoryStream, ObjSymmetric.CreateEncryptor(ObjSymmetric.Key, ObjSymmetric.IV), CryptoStreamMode.Write);
                // StreamWriter: Text-Filter StreamWriter (to Crypto-Stream)
                ObjStreamWriter = new StreamWriter(ObjCryptoStream);
                // Stays null if writing fails; otherwise each ciphertext byte is appended as two
                // hex digits.
                result = null;
                try
                {
                    // Write text in the input buffer
                    ObjStreamWriter.Write(Data);
                    ObjStreamWriter.Flush();
                    // Make to do the inputs to the end
                    ObjCryptoStream.FlushFinalBlock();
                    // Set the position to the beginning to read to the end to a string
                    ObjMemoryStream.Position = 0;

                    // ReadByte returns values 0 to 255 here because the loop stops at Length, so
                    // "X2" always yields two chars.
                    while (ObjMemoryStream.Position < ObjMemoryStream.Length)
                    {

                        result = result + ObjMemoryStream.ReadByte().ToString("X2");
                    }
                }
                catch (Exception ex)
                {
                    Console.WriteLine("An error occurred: {0}", ex.Message);
                }
                finally
                {
                    // Streams thoroughly under repeal (IDisposable)
                    ObjStreamWriter.Close();
                    ObjCryptoStream.Close();
                    ObjMemoryStream.Close();
                }
            }
            catch (CryptographicException ex)
            {
                Console.WriteLine("A Cryptographic error occurred: {0}", ex.Message);
                result = null;
            }
            catch (UnauthorizedAccessException ex)
            {
                Console.WriteLine("A file error occurred: {0}", ex.Message);
                result = null;
            }
            return result;
        }

        /// <summary>
        /// Reverses EncryptString: hex pairs are turned into bytes, decrypted into a memory stream,
        /// and read back as text. Returns null when a non-hex pair, a wrong key or bad padding
        /// throws.
        /// </summary>
        public static string DecryptString(string sData, string sKey)
        {
            Rijndael ObjSymmetric;
            MemoryStream ObjMemoryStream;
            CryptoStream ObjCryptoStream;
            StreamReader ObjStreamReader;

            string Result;

            try
            {
                // Get Rjindael algorithm
                ObjSymmetric = Rijndael.Create();
                // preset key. Use the substring after horizontal padding (#) yourself
                ObjSymmetric.Key = Encoding.Default.GetBytes(sKey.PadRight(32, '#').Substring(0, 32));
                // Must match EncryptString's IV exactly, or the first decrypted block comes out
                // wrong.
                ObjSymmetric.IV = Encoding.Default.GetBytes(" Brimevia electronic ");
                // Preset write-buffer stream
                ObjMemoryStream = new MemoryStream(1024);
                // CryptoStream: Transposition Stream
                ObjCryptoStream = new CryptoStream(ObjMemoryStream, ObjSymmetric.CreateDecryptor(ObjSymmetric.Key, ObjSymmetric.IV), CryptoStreamMode.Write);
                // StreamReader: Text-Filter Lesestream (from Crypto-Stream)
                ObjStreamReader = new StreamReader(ObjMemoryStream);

                // An odd trailing hex char is dropped because the loop needs two chars left.
                Result = null;
                try
                {
                    // Write the hex string pair by pair
                    while (sData.Length > 1)
                    {
                        // hex pair to byte
                        ObjCryptoStream.WriteByte(Convert.ToByte(sData.Substring(0, 2), 16));
                        // next pair without 0x...
                        sData = sData.Substring(2);
                    }
                    // final block
                    ObjCryptoStream.FlushFinalBlock();
                    // Set read-buffer stream starting position at current position
                    ObjMemoryStream.Position = 0;
                    // now read the text
                    Result = ObjStreamReader.ReadToEnd();
                }
                catch (Exception ex)
                {
                    Console.WriteLine("An error occurred: {0}", ex.Message);
                }
                finally
                {
                    // Streams thoroughly under repeal (IDisposable)
                    ObjStreamReader.Close();
                    ObjCryptoStream.Close();
                    ObjMemoryStream.Close();
                }
                // The inner catch swallows every failure after setup, so Result is null in that
                // case; the outer catches only cover errors while creating the algorithm and
                // streams.
                return Result;
            }
            catch (CryptographicException ex)
            {
                Console.WriteLine("A Cryptographic error occurred: {0}", ex.Message);
                return null;
            }
            catch (UnauthorizedAccessException ex)
            {
                Console.WriteLine("A file error occurred: {0}", ex.Message);
                return null;
            }
        }
        /// <summary>
        /// Turns sData's UTF-8 bytes into Base64 through a DES transform made by CreateEncryptor,
        /// with the key and IV built the same way as above.
        /// </summary>
        public static string DecryptString2(string sData, string sKey)
        {
            SymmetricAlgorithm mCSP = new DESCryptoServiceProvider();
            ICryptoTransform ct = mCSP.CreateEncryptor(Encoding.Default.GetBytes(sKey.PadRight(32, '#').Substring(0, 32)), Encoding.Default.GetBytes(" Brimevia electronic "));

            MemoryStream ms;
            CryptoStream cs;
            byte[] byt = Encoding.UTF8.GetBytes(sData);

            ms = new MemoryStream();
            cs = new CryptoStream(ms, ct, CryptoStreamMode.Write);
            cs.Write(byt, 0, byt.Length);
            cs.FlushFinalBlock();
            cs.Close();

            return Convert.ToBase64String(ms.ToArray());
        }
    }
}

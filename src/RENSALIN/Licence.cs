namespace RENSALIN
{
    using System;
    using System.IO;
    using System.Net;
    using System.Security.Cryptography;
    using System.Text;

    /// <summary>
    /// Class for check of the dongle license
    /// </summary>
    public class Licence
    {
        /// <summary>The IP-address of the dongle</summary>
        public IPAddress IPofDongle;
        /// <summary>
        /// Gets or sets the licence keys of the dongle.
        /// </summary>
        public UInt16 licence;
        /// <summary>
        /// Gets or sets a logical value. If it is true, the licence is valid for the program version "plus".
        /// </summary>
        public bool Plus = false;
        /// <summary>
        /// Gets or sets a logical value. If it is true, the licence is valid for the program version "One".
        /// </summary>
        public bool One = false;



        /// <summary>
        /// check the dongle licence an returned a valid string, otherwise null.<para />
        /// This string include the licence type, the licence length and the licence data.
        /// </summary>
        /// <returns>a string with licence data</returns>
        public string CheckDongle()
        {
            byte i;

            // Without a dongle address no packet is sent.
            if (IPofDongle == null) return null;

            UDP m_UDP = new UDP();
            m_UDP.SiteCode = 999;
            RNGCryptoServiceProvider rng = new RNGCryptoServiceProvider();
            // Random fill makes every request different, so a reply only passes the check above
            // for this exact request.
            rng.GetBytes(m_UDP.Buffer);
            m_UDP.SetCommand("READ", true, 0, 5);
            m_UDP.DataLength = 24;
            m_UDP.SetData(0, 1);
            m_UDP.IP_Address = this.IPofDongle;
            m_UDP.SetData(24, new byte[]{Convert.ToByte(this.licence >> 24),
					Convert.ToByte(this.licence >> 16),
					(byte)(this.licence >> 8),
					(byte)this.licence});

            // Keep a copy of the request before DoPacket overwrites Buffer by ref, because the
            // reply is checked against these original bytes.
            byte[] mBuffer = (byte[])m_UDP.Buffer.Clone();

            // Get License Data!
            m_UDP.Encode = true;
            if (!m_UDP.DoPacket(ref m_UDP.Buffer)) return null;
            // Reply byte 11 must be 1, otherwise no licence data is returned.
            if ((m_UDP.Buffer[11]) != 1) return null;

            // buffer[0..13] => check
            for (i = 1; i <= 13; i++)
            {
                mBuffer[11 + i] ^= 0x5A;
                // Each reply byte 12..24 must equal the request byte XORed with 0x5A and then
                // nibble-swapped, or the reply is rejected. For example, request 0x12 ^ 0x5A =
                // 0x48, so the reply must hold 0x84.
                if (m_UDP.Buffer[11 + i] != ((byte)((mBuffer[11 + i] >> 4 & 0xf) | ((mBuffer[11 + i] << 4 & 0xf0)))))
                    return null;
            }

            // buffer[14..23] => data, decode license: 24..27 serienumber, 28..29 license, 30..32 date (unlimited date = 0xFFF)
            for (i = 14; i <= 23; i++) m_UDP.Buffer[11 + i] -= mBuffer[11 + i];

            // Bytes 27..32 of the decoded reply become a 12-character uppercase hex string.
            // {0,2:X} pads a single digit with a space, which Replace turns into '0', so 0x0A
            // gives "0A".
            return String.Format("{0,2:X}{1,2:X}{2,2:X}{3,2:X}{4,2:X}{5,2:X}",
                m_UDP.Buffer[27], m_UDP.Buffer[28], m_UDP.Buffer[29], m_UDP.Buffer[30], m_UDP.Buffer[31], m_UDP.Buffer[32])
                .Replace(" ", "0");

        }
        /// <summary>
        /// encrypt data with DES.
        /// </summary>
        public string DecryptString2(string sData, string sKey)
        {

            SymmetricAlgorithm mCSP_des = (SymmetricAlgorithm)new DESCryptoServiceProvider();
            // The key text is padded with '#' or cut to exactly 32 characters.
            ICryptoTransform ct = mCSP_des.CreateEncryptor(Encoding.Default.GetBytes(sKey.PadRight(32, '#').Substring(0, 32)), Encoding.Default.GetBytes(" Brimevia electronic "));

            byte[] byt = Encoding.UTF8.GetBytes(sData);
            MemoryStream ms = new MemoryStream();
            CryptoStream cs = new CryptoStream(ms, ct, CryptoStreamMode.Write);
            cs.Write(byt, 0, byt.Length);
            cs.FlushFinalBlock();
            cs.Close();
            string retval = Convert.ToBase64String(ms.ToArray());

            return retval;
        }
        /// <summary>
        /// decrypt data with AES Rijndael.
        /// </summary>
        public string DecryptString(string sData, string sKey)
        {
            try
            {
                Rijndael Crypto = (Rijndael)Rijndael.Create();
                Crypto.Key = Encoding.Default.GetBytes(sKey.PadRight(32, '#').Substring(0, 32));
                Crypto.IV = Encoding.Default.GetBytes(" Brimevia electronic ");

                MemoryStream msOut = new MemoryStream(1024);
                CryptoStream cs = new CryptoStream(msOut, Crypto.CreateDecryptor(Crypto.Key, Crypto.IV), CryptoStreamMode.Write);
                StreamReader sr = new StreamReader(msOut);

                string retText = null;

                try
                {
                    // Input is hex text with two characters per byte, and an odd trailing
                    // character is dropped. For example, "4A3" writes only 0x4A.
                    while (sData.Length > 1)
                    {
                        cs.WriteByte(Convert.ToByte(sData.Substring(0, 2), 16));
                        sData = sData.Substring(2);
                    }
                    cs.FlushFinalBlock();
                    // Rewind so the reader starts at the first decrypted byte.
                    msOut.Position = 0;
                    retText = sr.ReadToEnd();
                }
                catch (Exception ex)
                {
                    // Errors here are only logged, and retText stays null.
                    Console.WriteLine("An error occurred: {0}", ex.Message);
                }
                finally
                {
                    sr.Close();
                    cs.Close();
                    msOut.Close();
                }
                return retText;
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
    }
}

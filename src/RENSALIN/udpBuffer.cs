/*
 * Builds, scrambles, unscrambles and reads UDP command packets held in one byte array, with two
 * header layouts chosen by whether the first two bytes are upper-case ASCII letters. A caller
 * constructs a packet, which sizes the array and writes the four-letter tag, group and command
 * bytes, then fills the payload with the SetData overloads and calls EncodePacket. EncodePacket
 * adds a 16-bit checksum, optionally scrambles the payload with a random key mixed with the site
 * code and the ip field's last octet, and writes a trailing XOR check byte. DecodePacket reverses
 * this with the same site code and ip, verifies the checksum and restores the buffer if it fails.
 * The GetData, GetValue, GetDataString and GetDateTime helpers then read little-endian integers,
 * text and packed dates from the payload.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Windows.Forms;
using System.Net;
using System.Security.Cryptography;

namespace RENSALIN
{
    public class udpBuffer
    {
        /// <summary>
        /// Each value packs a group byte (high) and a command byte (low), in the way GetCommand and
        /// SetCommand(..., ushort) split them; for example 4097 = 0x1001 is group 0x10, command
        /// 0x01.
        /// </summary>
        public const ushort mtChanCol1on2_o = 4097, mtLockSCardsToClient = 4161, mtExplicitStatusReq = 4353, mtPaperCounter = 4416,
            mtGetSecurityLine = 4801, mtClrSecurityLine = 4802, mtQtySCard = 4850, mtCountCache = 4865, mtQttCcd_r = 4866,
            mtCntQttOfPaper = 4896, mtGetToPreace = 4929, mtModuleStatus = 4993, mtLogOffSmartCards = 5057,
            mtLogOffSmartCards_r = 5058, mtInitReq_r = 16384, mtDeviceStatus = 16400, mtRem3 = 53297, mtFwUpdate = 57345,
            mtRem1 = 57360, mtCheckScreen = 57377, mtReqSc = 57379, mtRem2 = 57473, mtExit = 65535;
        public byte[] buffer;
        public DateTime SendTime = DateTime.Now;
        public IPAddress ip;
        public bool Encode;
        public ushort SiteCode;
        /// <summary>
        /// Set only by DecodePacket, to the key it recovers from a scrambled packet; it stays 0 for
        /// packets read on the plain path.
        /// </summary>
        private byte _randomno;
        public byte RandomNo { get { return _randomno; } }
        public bool GotAnswer;
        public uint CustomerCode;

        /// <summary>
        /// Upper-case layout: bytes 0-3 tag, 4 group, 5 command, 6 length, payload from 7, check
        /// byte last. Lower-case layout: 0-3 tag, 4 group, 5 command, 6-7 checksum, 8-9 length, 10
        /// check byte, payload from 11 to the end.
        /// </summary>
        public byte Group { get { return buffer[4]; } set { buffer[4] = value; } }
        public byte Command { get { return buffer[5]; } set { buffer[5] = value; } }
        public uint DataLength
        {
            get
            {
                // The lower-case length is little-endian, so bytes 8-9 = 0x2C,0x01 give 300; the
                // upper-case length is the single byte 6.
                if (!UpperCommand) return (UInt32)(buffer[9] << 8) + buffer[8]; return (UInt32)buffer[6];
            }
            set
            {
                // An upper-case length above 255 keeps only its low 8 bits.
                if (UpperCommand)
                    buffer[6] = (byte)value;
                else
                {
                    buffer[8] = (byte)(value & 0xff);
                    buffer[9] = (byte)((value >> 8) & 0xff);
                }
            }
        }
        /// <summary>
        /// A 32-byte buffer offers 24 payload bytes with an upper-case tag but 21 with a lower-case
        /// one, because of the 11-byte header.
        /// </summary>
        public uint MaxDataLength { get { if (buffer.Length == 32 && UpperCommand) return 24; if (!UpperCommand) return (uint)(buffer.Length - 11); return (uint)(buffer.Length - 8); } }
        public uint DataStart { get { if (!UpperCommand) return 11; return 7; } }
        /// <summary>
        /// In the upper-case layout the check byte follows the payload; in the lower-case layout it
        /// sits in the header, and the payload runs to the array's end.
        /// </summary>
        public uint BccIndex { get { if (!UpperCommand) return 10; return (uint)(buffer.Length - 1); } }
        /// <summary>
        /// Only bytes 0 and 1 are tested, so the layout is still detected after EncodePacket
        /// overwrites bytes 2-3 with the checksum.
        /// </summary>
        bool UpperCommand { get { return (buffer[0]>=65&&buffer[0]<=90)&&(buffer[1]>=65&&buffer[1]<=90); } }


        /// <summary>
        /// These defaults leave ip null with Encode true, so ip must be assigned before
        /// EncodePacket or DecodePacket reaches a scrambling step that reads its last octet.
        /// </summary>
        public udpBuffer()
        {
            Initialise(null, 0, udpCommand.READ, 0x00, 0x00, 24, true);
        }
        public udpBuffer(ushort SiteCode)
        {
            Initialise(null, SiteCode, udpCommand.READ, 0x00, 0x00, 24, true);
        }
        public udpBuffer(IPAddress ip, udpCommand commandtype, byte grp, byte com)
        {
            Initialise(ip, 0, commandtype, grp, com, 24, false);
        }
        public udpBuffer(IPAddress ip, udpCommand commandtype, byte grp, byte com, uint maxdatalength)
        {
            Initialise(ip, 0, commandtype, grp, com, maxdatalength, false);
        }
        public udpBuffer(IPAddress ip, ushort sitecode, udpCommand commandtype, byte grp, byte com)
        {
            Initialise(ip, sitecode, commandtype, grp, com, 24, true);
        }
        public udpBuffer(IPAddress ip, ushort sitecode, udpCommand commandtype, byte grp, byte com, uint maxdatalength)
        {
            Initialise(ip, sitecode, commandtype, grp, com, maxdatalength, true);
        }
        public udpBuffer(IPAddress ip, udpCommand commandtype, byte grp, byte com, uint maxdatalength, bool encode)
        {
            Initialise(ip, 0, commandtype, grp, com, maxdatalength, encode);
        }
        public udpBuffer(IPAddress ip, ushort sitecode, udpCommand commandtype, byte grp, byte com, uint maxdatalength, bool encode)
        {
            Initialise(ip, sitecode, commandtype, grp, com, maxdatalength, encode);
        }
        void Initialise(IPAddress ip, ushort sitecode, udpCommand commandtype, byte grp, byte com, uint maxdatalength, bool encode)
        {
            Encode = encode;
            // Up to 24 payload bytes always get a 32-byte array. Otherwise WRIT with 100 gets 108
            // bytes, writ with 100 gets 111, and any request above 255 gets 11 plus the size.
            if (maxdatalength <= 24)
                buffer = new byte[32];
            else if (maxdatalength <= 255 && commandtype != udpCommand.read && commandtype != udpCommand.writ && commandtype != udpCommand.data)
                buffer = new byte[8 + maxdatalength];
            else
                buffer = new byte[11 + maxdatalength];
            this.ip = ip;

            buffer.Initialize();
            SiteCode = sitecode;
            Group = grp;
            Command = com;

            // The tag is written last. Group and Command use fixed indices, but until the tag
            // exists the layout properties see zeros and give the lower-case layout.
            SetCommandString(commandtype);
        }
        public ushort GetCommand()
        {
            // Group is the high byte and command the low byte, so group 0x10 with command 0x01
            // gives 0x1001.
            return (ushort)((buffer[4] << 8) + buffer[5]);
        }
        public void SetCommand(udpCommand command, bool encode, ushort com)
        {
            SetCommand(command, encode, (byte)(com >> 8), (byte)com);
        }
        public void SetCommand(udpCommand command, ushort com)
        {
            SetCommand(command, false, (byte)(com >> 8), (byte)com);
        }
        public void SetCommand(udpCommand command, byte grp, byte com)
        {
            SetCommand(command, false, grp, com);
        }
        public void SetCommand(udpCommand command, bool encode, byte grp, byte com)
        {
            // The buffer is reset first, so group and command must be written after it.
            SetCommand(command, encode);
            buffer[4] = grp;
            buffer[5] = com;
        }
        public void SetCommand(udpCommand command)
        {
            SetCommand(command, false);
        }
        public void SetCommand(udpCommand command, bool encode)
        {
            // Scrambling fills every byte, including payload and check byte, with random non-zero
            // values; payload must therefore be set after this call.
            if (encode)
            {
                RNGCryptoServiceProvider RndProvider = new RNGCryptoServiceProvider();
                RndProvider.GetNonZeroBytes(buffer);
            }
            else
                buffer.Initialize();
            SetCommandString(command);
            Encode = encode;
        }
        void CopyString(int start, string str)
        {
            CopyString(start, str.Length, str);
        }
        void CopyString(int start, int length, string str)
        {
            int strindex = 0;
            // Writing stops at index 31; str must hold at least length characters.
            for (int a = start; a < Math.Min(start + length, 32); a++)
                buffer[a] = (byte)str[strindex++];
        }
        public void SetCommandString(udpCommand command)
        {
            // An unlisted tag leaves bytes 0-3 as they are.
            switch (command)
            {
                case udpCommand.READ: CopyString(0, "READ"); break;
                case udpCommand.WRIT: CopyString(0, "WRIT"); break;
                case udpCommand.DATA: CopyString(0, "DATA"); break;
                case udpCommand.read: CopyString(0, "read"); break;
                case udpCommand.writ: CopyString(0, "writ"); break;
                case udpCommand.data: CopyString(0, "data"); break;
            }
        }
        public void SetData(string data)
        {
            // For "AB" in a 32-byte upper-case packet, bytes 7-8 get 'A','B' and DataLength
            // becomes 3, counting the zero terminator, and bytes 9-30 are cleared.
            if (data.Length > buffer.Length - 1)
                data = data.Substring(0, 23);
            DataLength = Convert.ToByte(data.Length + 1);
            int strindex;
            // The limit of 23, and MaxDataLength minus one, leaves room for the terminator counted
            // in DataLength.
            for (strindex = 0; strindex < Math.Min(data.Length, Math.Min(23, (int)MaxDataLength - 1)); strindex++)
                buffer[DataStart + strindex] = (byte)data[strindex];
            DataLength = Convert.ToByte(strindex + 1);
            // Clears every byte after the text except the array's last one, so the text ends in
            // the zero that GetDataString stops at.
            while (DataStart + strindex < buffer.Length - 1)
                buffer[DataStart + strindex++] = 0;
        }
        public void SetData(uint startbyte, byte[] data)
        {
            int strindex = 0;
            // Bytes that would pass the end of the payload area are dropped without error.
            for (uint a = startbyte + DataStart; a < Math.Min(startbyte + DataStart + data.Length,DataStart + MaxDataLength); a++)
                buffer[a] = data[strindex++];
        }
        public void SetData(uint startbyte, string data)
        {
            // Writes at most 24 characters at the offset with no terminator, and leaves DataLength
            // unchanged.
            for (int strindex = 0; strindex < Math.Min(data.Length, Math.Min(24, (int)(MaxDataLength - startbyte))); strindex++)
                buffer[DataStart + startbyte + strindex] = (byte)data[strindex];
        }
        public void SetData(uint startbyte, byte data)
        {
            SetData(startbyte, data, 1);
        }
        public void SetData(uint startbyte, ushort data)
        {
            SetData(startbyte, data, 2);
        }
        public void SetData(uint startbyte, uint data)
        {
            SetData(startbyte, data, 4);
        }
        public void SetData(uint startbyte, int data)
        {
            // Negative values are stored as two's complement, so -2 becomes FE FF FF FF.
            SetData(startbyte, (uint)data, 4);
        }
        public void SetData(uint startbyte, int data, byte bytes_no)
        {
            SetData(startbyte, (uint)data, bytes_no);
        }
        public void SetData(uint startbyte, uint data, byte bytes_no)
        {
            // Little-endian: 0x1234 with two bytes writes 0x34 then 0x12. Zero bytes writes
            // nothing, and more than four writes only four.
            if (bytes_no < 1)
                return;
            buffer[DataStart + startbyte] = Convert.ToByte(data & 0xff);
            if (bytes_no < 2)
                return;
            buffer[DataStart + startbyte + 1] = Convert.ToByte((data >> 8) & 0xff);
            if (bytes_no < 3)
                return;
            buffer[DataStart + startbyte + 2] = Convert.ToByte((data >> 16) & 0xff);
            if (bytes_no < 4)
                return;
            buffer[DataStart + startbyte + 3] = Convert.ToByte((data >> 24) & 0xff);

        }
        public int GetData(uint startbyte, uint bytes)
        {
            return GetData(buffer, DataStart + startbyte, bytes);
        }
        public static int GetData(byte[] bytearray, uint startbyte, uint bytes)
        {
            int res = 0;
            // Reads from the highest byte down, shifting left each step, so {0x34,0x12} gives
            // 0x1234.
            for (uint a = bytes; a > 0; a--)
                res = (res << 8) + bytearray[startbyte + a - 1];
            return res;
        }
        public static DateTime GetDateTime(byte[] data, uint startbyte,uint bytecount)
        {
            if (bytecount == 4)
            {
                // The month count is (year-2000)*12+month, with its low 8 bits in byte 1 and bits
                // 8-9 in bits 5-6 of byte 0. For byte 0 = 0xAF and byte 1 = 0x23, count = 35+256-1
                // = 290, so the year is 2024 and the month is 3, and the day is 0xAF & 0x1F = 15.
                int month = data[startbyte + 1] + ((data[startbyte + 0] << 3) & (3 << 8)) - 1;
                int year = month / 12 + 2000;
                month = month % 12 + 1;
                int day = data[startbyte + 0] & 0x1F;

                // Bit 7 of byte 0 marks the afternoon and adds 12 hours to the 16-bit seconds
                // count in bytes 2-3.
                int secondsoftheday = data[startbyte + 2] + (data[startbyte + 3] << 8) + (((data[startbyte + 0] & 128) == 128) ? 43200 : 0);
                // Year is at least 2000 and month at least 1, so only a zero day gives the minimum
                // DateTime.
                if (year == 0 || month == 0 || day == 0)
                    return new DateTime(0);
                return new DateTime(year, month, day).AddSeconds(secondsoftheday);
            }
            else if (bytecount == 6)
            {
                // Six BCD bytes hold day, month, two-digit year, hour, minute and second.
                return new DateTime(BCD_to_Int(data[startbyte + 2]) + 2000, BCD_to_Int(data[startbyte + 1]), BCD_to_Int(data[startbyte + 0]), BCD_to_Int(data[startbyte + 3]), BCD_to_Int(data[startbyte + 4]), BCD_to_Int(data[startbyte + 5]));
            }
            else
                throw new Exception("Invalid length for date");
        }
        public static byte[] GetPacketDateTime(DateTime datetime, uint bytecount)
        {
            if (bytecount == 4)
            {
                byte[] res = new byte[4];
                // For 2024-03-15 14:30:00, m = 291 = 0x123, so byte 0 = 15+0x20+128 = 0xAF and
                // byte 1 = 0x23. Seconds are 52200 % 43200 = 9000 = 0x2328, stored as 0x28, 0x23.
                int m = datetime.Year % 100 * 12 + datetime.Month;
                res[0] = (byte)((datetime.Day & 0x1f) + ((m & (3 << 8)) >> 3) + ((datetime.Hour >= 12) ? 128 : 0));
                res[1] = (byte)(m & 255);
                m = ((datetime.Hour * 60 + datetime.Minute) * 60 + datetime.Second) % 43200;
                res[2] = (byte)(m & 255);
                res[3] = (byte)(m >> 8);
                return res;
            }
            else if (bytecount == 6) 
            {
                return new byte[]{
                    Int_to_BCD(datetime.Day),
                    Int_to_BCD(datetime.Month),
                    Int_to_BCD(datetime.Year%100),
                    Int_to_BCD(datetime.Hour),
                    Int_to_BCD(datetime.Minute),
                    Int_to_BCD(datetime.Second)
                };
            }
            else
                throw new Exception("Invalid length for date");
        }
        public static int BCD_to_Int(byte b)
        {
            // 0x59 gives 9 + 5*10 = 59.
            return (b & 15) + ((b >> 4) & 15) * 10;
        }
        public static byte Int_to_BCD(int i)
        {
            // 47 gives 7 + 4*16 = 0x47; this only holds for 0-99.
            return (byte)((i % 10) + (i / 10) * 16);
        }

        public int GetValue(uint startbyte, uint bytes, bool AllowNegative)
        {
            return GetValue(buffer, DataStart + startbyte, bytes, AllowNegative);
        }
        public static int GetValue(byte[] bytearray, uint startbyte, uint bytes, bool AllowNegative)
        {
            int res = 0;
            uint a;
            // The highest index is read first, so a range past the array end throws at once and
            // the result stays 0.
            try
            {
                for (a = bytes; a > 0; a--)
                    res = (res << 8) + bytearray[startbyte + a - 1];
            }
            catch { }
            // c is the sign bit. For 2 bytes c = 0x8000, so 0xFFFE with AllowNegative gets its
            // upper bits set and becomes -2.
            int c = (int)((long)Math.Pow(2.0, bytes * 8) / 2);
            if (AllowNegative && (res & c) != 0)
                res |= ~(c - 1);
            return res;
        }
        public byte[] GetDataBytes(uint startbyte, uint bytes)
        {
            List<byte> byteslist = new List<byte>();
            for (uint a = startbyte + DataStart; a < startbyte + DataStart + bytes; a++)
                byteslist.Add(buffer[a]);

            return byteslist.ToArray();
        }
        public string GetDataString()
        {
            return GetDataString(0);
        }
        public string GetDataString(uint startbyte)
        {
            string str = "";
            // Stops at a zero byte, at the array end or before absolute index 35. That caps text
            // at 24 characters in the lower-case layout and 28 in the upper-case one.
            for (uint a = startbyte + DataStart; a < 35 && a < buffer.Length && buffer[a] != 0; a++)
                switch (buffer[a])
                {
                    // Byte codes 8-15 map to fixed characters; other bytes become the character
                    // with the same code.
                    case 8: str +=  ("€"); break;
                    case 9: str +=  ("£"); break;
                    case 10: str +=  ("ł"); break;
                    case 11: str +=  ("č"); break;
                    case 12: str +=  ("å"); break;
                    case 13: str +=  ("ø"); break;
                    case 14: str +=  ("æ"); break;
                    case 15: str +=  ("_"); break;
                    default: str +=  (Convert.ToChar(buffer[a])); break;
                }
            return str;
        }
        public void FillCardData(byte CardType, uint CardNo, ushort CardSC)
        {
            // Writes five bytes: type, card number bits 0-15, site code low byte, then site code
            // bits 8-13 plus card number bits 16-17 in the top two bits. CardNo 0x2ABCD with
            // CardSC 0x0105 gives type, CD, AB, 05, 81.
            uint b = DataStart;
            buffer[b++] = CardType;
            buffer[b++] = (byte)((CardNo >> 00) & 0xFF);
            buffer[b++] = (byte)((CardNo >> 08) & 0xFF);
            buffer[b++] = (byte)((CardSC >> 00) & 0xFF);
            buffer[b++] = (byte)((((CardSC >> 8) & 0x3F) | (((CardNo >> 16) & 3) << 6)) & 0xFF);
        }
        public void EncodePacket(bool Encode, ushort SiteCode, uint customercode)
        {
            this.SiteCode = SiteCode;
            CustomerCode = customercode;
            EncodePacket(Encode);
        }
        public void EncodePacket(bool Encode, ushort SiteCode)
        {
            this.SiteCode = SiteCode;
            EncodePacket(Encode);
        }
        public void EncodePacket(bool Encode)
        {
            this.Encode = Encode;
            EncodePacket();
        }
        public void EncodePacket()
        {
            // The 16-bit payload sum is always written in the lower-case layout, but in the
            // upper-case layout only when scrambling.
            if (!UpperCommand || Encode)
            {
                ushort sum = 0;
                for (uint a = DataStart; a < (UpperCommand?BccIndex:(uint)buffer.Length); a++)
                    sum += buffer[a];
                // Upper-case packets store the checksum over tag bytes 2-3 and keep only the first
                // two letters; READ becomes R, D plus checksum.
                if (UpperCommand)
                {
                    //FORCE Reads
                    if (buffer[0] == (byte)'R' && buffer[1] == (byte)'E' && buffer[2] == (byte)'A' && buffer[3] == (byte)'D')
                        buffer[1] = (byte)'D';

                    buffer[2] = (byte)sum;
                    buffer[3] = (byte)(sum >> 8);
                }
                else
                {
                    buffer[6] = (byte)sum;
                    buffer[7] = (byte)(sum >> 8);
                }
            }
            // set BCC byte 0
            buffer[BccIndex] = 0;

            if (Encode)
            {
                byte[] rndbyte = new byte[1];
                new RNGCryptoServiceProvider().GetBytes(rndbyte);
                // The key is (r % 254) + 0xA6, wrapping, so it never equals 0xA4 or 0xA5. Its
                // stored form key^0xA5 is never zero, which lets DecodePacket tell scrambled from
                // plain by comparing the check byte with the plain XOR.
                buffer[BccIndex] = (byte)(rndbyte[0] % 254);
                buffer[BccIndex] += 0xa6;
                byte lastEncByte, add1, add2;

                // The chain starts from the ip field's last octet plus the key; each scrambled
                // byte then feeds the next one.
                lastEncByte = (byte)(ip.GetAddressBytes()[3] + buffer[BccIndex]);
                add1 = (byte)(0x3C + (SiteCode & 255));
                add2 = (byte)(0x63 + (SiteCode >> 8));

                for (uint b = DataStart; b < (UpperCommand ? BccIndex : (uint)buffer.Length); b++)
                {

                    // Odd indices use 0xAA and the low site code byte, even indices use 0x55 and
                    // the high byte.
                    if ((byte)(b & 1) == 1)
                    {
                        buffer[b] = (byte)((((buffer[b] ^ (0xAA)) + add1) + lastEncByte) ^ buffer[BccIndex]);
                    }
                    else
                    {
                        buffer[b] = (byte)((((buffer[b] ^ (0x55)) + add2) + lastEncByte) ^ buffer[BccIndex]);
                    }

                    lastEncByte = buffer[b];
                }
                // The check byte now holds key^0xA5, and the XOR of all header and payload bytes
                // before it is added next.
                buffer[BccIndex] ^= 0xa5;
            }

            //calculate final BCC value
            byte sum2 = 0;
            for (uint a = 0; a < BccIndex; a++)
                sum2 ^= buffer[a];
            buffer[BccIndex] += sum2;

        }
        public bool DecodePacket(ushort SiteCode)
        {
            this.SiteCode = SiteCode;
            return DecodePacket();
        }
        public bool DecodePacket()
        {
            // Kept so a failed checksum can restore the received bytes.
            byte[] lastbuffer =buffer.Clone()as byte[];
            byte originalbcc = 0;
            uint b;
            for (b = 0; b < BccIndex; b++)
                originalbcc ^= buffer[b];
            // A check byte equal to the plain XOR means an unscrambled packet. The upper-case
            // layout then returns true without any checksum test, while the lower-case layout
            // still checks its sum.
            if (buffer[BccIndex] == originalbcc)
            {
                if (UpperCommand)
                    return true;
            }
            else
            {
                //reverse encrypting
                byte readadd1 = (byte)((SiteCode + 60) & 255);
                byte readadd2 = (byte)((((SiteCode >> 8) & 255) + 99) & 255);
                // Subtracting the XOR undoes the addition in EncodePacket, and the 0xA5 mask
                // restores the key.
                byte decybcc = (byte)((buffer[BccIndex] - originalbcc) ^ 0xa5);
                _randomno = decybcc;
                // Runs downward because each byte needs its predecessor's still-scrambled value,
                // which an upward pass would already have overwritten.
                for (uint a = (UpperCommand ? BccIndex-1 : (uint)(buffer.Length-1)); a > DataStart; a--)
                    if ((byte)(a & 1) == 1)
                    {
                         buffer[a] = (byte)(((buffer[a] ^ decybcc) - buffer[a - 1] - readadd1) ^ 0xAA);
                    }
                    else
                    {
                        buffer[a] = (byte)(((buffer[a] ^ decybcc) - buffer[a - 1] - readadd2) ^ 0x55);
                    }
                // The first payload byte was chained from the ip octet plus the key. DataStart is
                // odd (7 or 11), so it uses the odd-index constants.
                buffer[DataStart] = (byte)(((buffer[DataStart] ^ decybcc) - ip.GetAddressBytes()[3] - decybcc - readadd1) ^ 0xAA);

            }
            ushort sum = 0;

            // check BCC
            for (uint a = DataStart; a < (UpperCommand?BccIndex:(uint)buffer.Length); a++)
                sum += buffer[a];
            //calculate final BCC value
            originalbcc = 0;
            for (b = 0; b < BccIndex; b++)
                originalbcc ^= buffer[b];
            // Storing the plain XOR makes the buffer read as unscrambled, so a second DecodePacket
            // takes the plain path.
            buffer[BccIndex] = originalbcc;

            // Compares the recomputed sum with the stored checksum, in tag bytes 2-3 or header
            // bytes 6-7.
            if (sum == (UpperCommand? ( (buffer[2]&0xFF)+((buffer[3]&0xFF)<<8) ): ((buffer[6] & 0xFF) + ((buffer[7]&0xFF) << 8))   ))
                return true;

            // Restores the received bytes so a failed decode leaves the buffer unchanged.
            for(int i=0;i<buffer.Length;i++)
                buffer[i]=lastbuffer[i];

            return false;
        }
        public string ToString()
        {
            string DataStr = "";
            try
            {
                DataStr = GetDataString(0);
            }
            catch { }
            // Gives text such as "Command: 1001 AB", with group and command as four hex digits; an
            // unreadable payload gives an empty data part.
            return "Command: " + GetCommand().ToString("X04") + " " + DataStr;
        }
    }
}

/*
 * Represents one SNMP-style ASN.1 tag-length-value item as a one-byte type tag plus raw content
 * bytes. Its constructors encode integers, strings and dotted object identifiers into those bytes.
 * Binary rebuilds tag, definite length and content on every read. The static GetLength, GetValue
 * and OID2String helpers work the other way: they read from a byte array at a ref index and
 * advance it past what they consume. Text renders the content by type for display. Type and Value
 * are public fields that are never checked against each other.
 */
namespace RENSALIN
{
    using System;
    using System.Collections.Generic;
    using System.Net;

    public class ASN1Value
    {
        public ASN_PDU Type = ASN_PDU.NULL;
        /// <summary>
        /// Holds only the content bytes; the tag and length bytes are not stored and are
        /// regenerated by Binary.
        /// </summary>
        public byte[] Value = new byte[0];

        public ASN1Value()
        {
        }

        public ASN1Value(ASN_PDU type, params byte[] data)
        {
            this.Type = type;
            // Clone copies the params array, so later changes to the caller's array do not reach
            // this value; a null array throws here.
            this.Value = data.Clone() as byte[];
        }

        /// <summary>
        /// Stores integer types as minimal big-endian two's complement bytes: 1 gives {0x01}, 300
        /// gives {0x01,0x2C}, 255 gives {0x00,0xFF} and 0 gives {0x00}. Other types keep the empty
        /// Value.
        /// </summary>
        public ASN1Value(ASN_PDU type, int data)
        {
            this.Type = type;
            switch (this.Type)
            {
                case ASN_PDU.INTEGER:
                case ASN_PDU.Counter:
                case ASN_PDU.Gauge:
                case ASN_PDU.Counter64:
                    {
                        List<byte> list = new List<byte>();
                        do
                        {
                            // Two's complement: bytes are added until the rest is only sign bits
                            // and the top bit of the last byte matches the sign, so 128 gives
                            // {0x00,0x80} and -129 gives {0xFF,0x7F}.
                            list.Add((byte)(data & 0xff));
                            // The shift is arithmetic, so a negative value converges on -1 rather
                            // than 0, which the loop condition relies on.
                            data = data >> 8;
                        }
                        while ((data != 0 || list[list.Count - 1] > 0x7f) && (data != -1 || list[list.Count - 1] <= 0x7f));
                        // Bytes were collected least significant first, so reversing gives
                        // big-endian order.
                        list.Reverse();
                        this.Value = list.ToArray();
                        return;
                    }
            }
        }

        /// <summary>
        /// Decodes Value as signed big-endian. Empty, null or over-four-byte content all give 0,
        /// which cannot be told apart from a stored zero.
        /// </summary>
        public int ToInteger()
        {
            if ((this.Value == null) || ((this.Value.Length == 0) || (this.Value.Length > 4)))
            {
                return 0;
            }
            int num = 0;
            // Seeding with -1 sign-extends short negatives: {0xFF,0x7F} goes -1 → -256 → -1 → -256
            // → -129. With four bytes the seed is shifted out entirely.
            if (this.Value[0] > 0x7f)
            {
                num = -1;
            }
            foreach (byte num2 in this.Value)
            {
                num = num << 8;
                num = num | num2;
            }
            return num;
        }

        /// <summary>
        /// Null or empty text stores a single zero byte, so the content length is 1, not 0. Types
        /// other than OCTET_STRING and OBJECT_IDENTIFIER keep the empty default Value.
        /// </summary>
        public ASN1Value(ASN_PDU type, string data)
        {
            this.Type = type;
            if ((data == null) || (data.Length == 0))
            {
                this.Value = new byte[1];
            }
            else
            {
                int num;
                if ((this.Type == ASN_PDU.OCTET_STRING) || (this.Type == ASN_PDU.OBJECT_IDENTIFIER))
                {
                    this.Value = new byte[data.Length];
                    for (num = 0; num < this.Value.Length; num++)
                    {
                        // Each character is truncated to its low byte, so characters above U+00FF
                        // lose their high bits.
                        this.Value[num] = (byte)data[num];
                    }
                }
                if (this.Type == ASN_PDU.OBJECT_IDENTIFIER)
                {
                    // For identifiers, the character copy above is replaced by the dotted string
                    // parsed into its encoded form.
                    this.Value = String2OID(data);
                }
            }
        }

        /// <summary>
        /// Counts the whole encoding, including tag and length bytes, by building Binary on every
        /// call.
        /// </summary>
        public int Length
        {
            get
            {
                return this.Binary.Length;
            }
        }

        /// <summary>
        /// For example, an INTEGER holding {0x01,0x2C} encodes as {tag, 0x02, 0x01, 0x2C}, and
        /// content of 300 bytes gets the length prefix {0x82,0x01,0x2C}.
        /// </summary>
        public byte[] Binary
        {
            get
            {
                List<byte> list = new List<byte>();
                list.Add((byte)this.Type);
                // A null Value encodes as zero length with no content.
                if (this.Value == null)
                {
                    list.Add(0);
                    return list.ToArray();
                }
                list.AddRange(GetLengthBytes(this.Value.Length));
                list.AddRange(this.Value);
                return list.ToArray();
            }
        }

        /// <summary>
        /// Drops the "OID: " prefix that Text adds, so identifiers come out as a bare dotted
        /// string.
        /// </summary>
        public string ToString()
        {
            string text = this.Text;
            if (!text.StartsWith("OID: "))
            {
                return text;
            }
            return text.Substring(5);
        }

        public string Text
        {
            get
            {
                string str = "";
                switch (this.Type)
                {
                    case ASN_PDU.INTEGER:
                    case ASN_PDU.Counter:
                    case ASN_PDU.Gauge:
                    case ASN_PDU.Counter64:
                        {
                            // The bytes are read as unsigned hex, unlike ToInteger: {0xFF,0x7F}
                            // becomes "FF7F" and prints 65407, not -129.
                            foreach (byte num in this.Value)
                            {
                                str = str + num.ToString("X02");
                            }
                            return Convert.ToInt64(str, 0x10).ToString();
                        }
                    case ASN_PDU.OCTET_STRING:
                        {
                            byte[] octets = this.Value;
                            for (int i = 0; i < octets.Length; i++)
                            {
                                byte octet = octets[i];
                                str = str + ((char)octet);
                                // Printable ASCII, CR and LF are kept as text. Any other byte
                                // makes the whole value fall back to uppercase hex without
                                // separators, e.g. {0x41,0x00} gives "4100".
                                if ((octet < 0x20) || (octet > 0x7e))
                                {
                                    switch (octet)
                                    {
                                        case 10:
                                            {
                                                continue;
                                            }
                                        case 13:
                                            {
                                                continue;
                                            }
                                    }
                                    return BitConverter.ToString(this.Value).Replace("-", "");
                                }
                            }
                            return str;
                        }
                    case ASN_PDU.OBJECT_IDENTIFIER:
                        {
                            int index = 0;
                            try
                            {
                                // Malformed identifier bytes yield an empty string rather than an
                                // exception.
                                return "OID: " + OID2String(this.Value, ref index, this.Value.Length);
                            }
                            catch
                            {
                                return "";
                            }
                        }
                    case ASN_PDU.SEQUENCE:
                        return "Sequence";

                    case ASN_PDU.IpAddress:
                        // Fewer than four bytes gives an empty string; bytes after the fourth are
                        // ignored.
                        if ((this.Value == null) || (this.Value.Length < 4))
                        {
                            return "";
                        }
                        return new IPAddress(new byte[] { this.Value[0], this.Value[1], this.Value[2], this.Value[3] }).ToString();

                    case ASN_PDU.TimeTicks:
                        return "TimeTicks";

                    case ASN_PDU.Opaque:
                        return "Opaque";

                    case ASN_PDU.NsapAddress:
                        return "NsapAddress";

                    case ASN_PDU.SNMP_GetRequest:
                        return "GetRequest";

                    case ASN_PDU.SNMP_GetNextRequest:
                        return "GetNextRequest";

                    case ASN_PDU.SNMP_GetResponse:
                        return "GetResponse (in SNMPv 2)";

                    case ASN_PDU.SNMP_SetRequest:
                        return "SetRequest";

                    case ASN_PDU.SNMP_Trap:
                        return "Trap (obsolete in SNMPv 2)";

                    case ASN_PDU.SNMP_GetBulkRequest:
                        return "GetBulkRequest (added in SNMPv 2)";

                    case ASN_PDU.SNMP_InformRequest:
                        return "InformRequest (added in SNMPv 2)";

                    case ASN_PDU.SNMP_SNMPv2_Trap:
                        return "SNMPv2-Trap (added in SNMPv 2)";
                }
                // Types not listed, including NULL, give null.
                return null;
            }
        }

        /// <summary>
        /// Values up to 127 use the one-byte short form. Larger values use 0x80 ORed with the byte
        /// count, followed by big-endian bytes. For 300, "12C" is padded to "012C", which gives
        /// {0x82,0x01,0x2C}.
        /// </summary>
        public static byte[] GetLengthBytes(int value)
        {
            if (value <= 0x7f)
            {
                return new byte[] { (byte)value };
            }
            string s = value.ToString("X");
            int num = s.Length;
            if ((num % 2) != 0)
            {
                s = "0" + s;
                num++;
            }
            byte[] buffer = new byte[1 + (num / 2)];
            buffer[0] = (byte)(0x80 | (num / 2));
            for (int i = 1; i < buffer.Length; i++)
            {
                buffer[i] = Convert.ToByte(s.Substring((i - 1) * 2, 2), 0x10);
            }
            return buffer;
        }

        /// <summary>
        /// Same result as the ref overload, but the caller's index is left unchanged.
        /// </summary>
        public static byte[] GetLengthBytes(byte[] data, int index)
        {
            return GetLengthBytes(data, ref index);
        }

        /// <summary>
        /// Returns the raw length field, including its leading 0x8n byte, and advances index past
        /// it: {0x82,0x01,0x2C} is returned whole and index moves by 3.
        /// </summary>
        public static byte[] GetLengthBytes(byte[] data, ref int index)
        {
            if (data[index] <= 0x7f)
            {
                return new byte[] { data[index++] };
            }
            int num = data[index] & 0x7f;
            byte[] sourceArray = new byte[num + 1];
            for (int i = 0; i <= num; i++)
            {
                sourceArray[i] = data[index++];
            }
            return sourceArray;
        }

        public static int GetLength(byte[] data, int index)
        {
            return GetLength(data, ref index);
        }

        /// <summary>
        /// Decodes the length field and advances index past it: {0x82,0x01,0x2C} gives 300. A bare
        /// 0x80 has no following bytes and gives 0.
        /// </summary>
        public static int GetLength(byte[] data, ref int index)
        {
            if (data[index] <= 0x7f)
            {
                return data[index++];
            }
            int num = data[index++] & 0x7f;
            int num2 = 0;
            for (int i = 0; i < num; i++)
            {
                num2 = num2 << 8;
                num2 = num2 | data[index++];
            }
            return num2;
        }

        public static int GetValue(byte[] data, int index)
        {
            return GetValue(data, ref index);
        }

        /// <summary>
        /// Reads one base-128 sub-identifier, continuing while the high bit is set: {0x82,0x2C}
        /// gives (2 &lt;&lt; 7) | 0x2C = 300, and index ends after the 0x2C.
        /// </summary>
        public static int GetValue(byte[] data, ref int index)
        {
            int num = 0;
            do
            {
                num = num << 7;
                num = num | (data[index] & 0x7f);
            }
            while (data[index++] > 0x7f);
            return num;
        }

        /// <summary>
        /// Inverse of GetValue. 300 gives 0x2C first, then 0x02 inserted in front with the high bit
        /// set, producing {0x82,0x2C}. Zero gives {0x00}, and the loop stops as soon as the shifted
        /// value is not positive.
        /// </summary>
        public static byte[] EncodeValue(int value)
        {
            List<byte> list = new List<byte>();
            do
            {
                byte item = (byte)(value & 0x7f);
                value = value >> 7;
                list.Insert(0, (list.Count > 0) ? ((byte)(item | 0x80)) : item);
            }
            while (value > 0);
            return list.ToArray();
        }

        public static string OID2String(byte[] data)
        {
            int index = 0;
            return OID2String(data, ref index, data.Length);
        }

        public static string OID2String(byte[] data, ref int index, int bytes)
        {
            int num = index + bytes;
            string str = "";
            if (data[index] == 0x2b)
            {
                str = str + "1.3";
                index++;
            }
            while (index < num)
            {
                str = str + "." + GetValue(data, ref index);
            }
            return str;
        }

        public static byte[] String2OID(string oid)
        {
            List<byte> list = new List<byte>();
            oid = oid.Trim().TrimStart(new char[] { '.' });
            if (oid.StartsWith("1.3"))
            {
                oid = oid.Substring(3).TrimStart(new char[] { '.' });
                list.Add(0x2b);
            }
            foreach (string str in oid.Split(new char[] { '.' }, StringSplitOptions.RemoveEmptyEntries))
            {
                list.AddRange(EncodeValue((int)Convert.ToInt64(str)));
            }
            return list.ToArray();
        }
    }
}

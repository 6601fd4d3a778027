/*
 * Holds one BER-style tag/length/value item for SNMP: a one-byte ASN_PDU tag plus raw content
 * bytes. The constructors turn an int, a string or raw bytes into content. Binary adds the tag and
 * the length from GetLengthBytes, and Text or ToInteger read the content back. The static helpers
 * encode and decode lengths and base-128 OID arcs. Their ref-index overloads move the caller's
 * index past what they read, so a parser can call them one after another over one buffer; the
 * value overloads leave the caller's index alone.
 */
using System;
using System.Collections.Generic;
using System.Net;

namespace RENSALIN {
	public class ASN1Value {
		public ASN_PDU Type = ASN_PDU.NULL;
		public byte[] Value = new byte[0];

		public ASN1Value() {; }
		/// <summary>
		/// Clones the array, so later changes to the caller's buffer do not reach Value.
		/// </summary>
		public ASN1Value(ASN_PDU type, params byte[] data) {
			this.Type = type;
			Value = data.Clone() as byte[];
		}

		/// <summary>
		/// Big-endian with no leading zero bytes but the one that keeps a positive value positive:
		/// 300 gives {0x01,0x2C}, 200 gives {0x00,0xC8} and 0 gives {0x00}. A negative input stops
		/// after its lowest byte.
		/// </summary>
		public ASN1Value(ASN_PDU type, int data) {
			this.Type = type;
			// Only the four integer-like tags are encoded. Any other tag keeps the empty Value, so
			// ASN_PDU.NULL with 0 encodes as the tag plus a zero length.
			switch(Type) {
				case ASN_PDU.INTEGER:
				case ASN_PDU.Counter:
				case ASN_PDU.Gauge:
				case ASN_PDU.Counter64:
					List<byte> bytes = new List<byte>();
					// Collects the low byte first. It keeps going while bits remain, or while the
					// last byte's top bit is set, which adds the zero byte that keeps the value
					// positive. Reverse then gives big-endian order.
					do {
						bytes.Add((byte)(data & 0xFF));
						data = data >> 8;

					} while(data > 0 || (data == 0 && bytes[bytes.Count - 1] > 127));

					bytes.Reverse();
					this.Value = bytes.ToArray();
					break;
				default:
					break;
			}
		}

		/// <summary>
		/// Reads Value as a signed big-endian number. A first byte above 127 starts value at -1, so
		/// the shifts sign-extend: {0xFF,0x38} gives -1 and then -200. Null, empty or more than
		/// four bytes gives 0.
		/// </summary>
		public int ToInteger() {
			if(Value == null
				|| Value.Length == 0
				|| Value.Length > 4) {
				// out of range
				return 0;
			}

			int value = 0;

			if(Value[0] > 127)
				value = -1;

			foreach(byte b in this.Value) {
				value = (value << 8) | b;
			}

			return value;
		}

		public ASN1Value(ASN_PDU type, string data) {
			this.Type = type;

			// Null or empty text gives a single zero byte rather than empty content.
			if(data == null || data.Length == 0) {
				this.Value = new byte[1];
				return; 
			}


			// Each char keeps only its low byte. For an OID this copy is then replaced by the
			// String2OID encoding. Other tags keep the empty Value.
			if(Type == ASN_PDU.OCTET_STRING || Type == ASN_PDU.OBJECT_IDENTIFIER) {
				Value = new byte[data.Length];
				for(int i=0; i < Value.Length; Value[i]=(byte)data[i++]);
			}
			
			if(Type == ASN_PDU.OBJECT_IDENTIFIER)
				Value = ASN1Value.String2OID(data);
		}

		/// <summary>
		/// Length of the whole encoded item, with tag and length bytes, not just Value.
		/// </summary>
		public int Length {
			get {
				return Binary.Length;
			}
		}

		public byte[] Binary {
			get {
				List<byte> bytes = new List<byte>();

				bytes.Add((byte)Type);

				// Null content still encodes as the tag plus one zero length byte.
				if(Value == null) {
					bytes.Add((byte)0);
				} else {
					bytes.AddRange(GetLengthBytes(Value.Length));
					bytes.AddRange(Value);
				}
				return bytes.ToArray();
			}
		}

		public string ToString() {
			// Types that Text doesn't name give an empty text.
			string s = Text ?? "";
			if(s.StartsWith("OID: "))
				return s.Substring(5);
			return s;
		}

		public string Text {
			get {
				string buffer = "";
				switch(Type) {
					// Printable ASCII plus LF and CR comes back as text. The first other byte
					// switches to hex of the whole value, e.g. {0x41,0x00} gives "4100".
					case ASN_PDU.OCTET_STRING:
						foreach(byte b in Value) {
							if((b >=32 && b <= 126) || b == 0x0A || b == 0x0D)
								buffer += (char)b;
							else
								return BitConverter.ToString(Value).Replace("-", "");
						}
						return buffer;
					case ASN_PDU.INTEGER:
					case ASN_PDU.Counter:
					case ASN_PDU.Gauge:
					case ASN_PDU.Counter64:
						// Reads the bytes as unsigned hex, unlike ToInteger, which sign-extends:
						// {0x01,0x2C} gives "012C" and then "300".
						foreach(byte b in Value)
							buffer += b.ToString("X02");
						return Convert.ToInt64(buffer, 16).ToString();

					case ASN_PDU.OBJECT_IDENTIFIER:
						int index = 0;
						// Malformed OID content gives an empty text instead of an exception.
						try {
							return "OID: " + ASN1Value.OID2String(Value, ref index, Value.Length);
						} catch {
							return "";
						}

					case ASN_PDU.SEQUENCE:
						return "Sequence";
					case ASN_PDU.IpAddress:
						// Only the first four bytes are used.
						if(Value == null || Value.Length < 4)
							return "";
						return new IPAddress(new byte[] { Value[0], Value[1], Value[2], Value[3] }).ToString();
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

					default:
						return null;
				}
			}
		}
		#region Length bits

		/// <summary>
		/// Uses the short form for 0 to 127. Otherwise it writes 0x80 ORed with the byte count,
		/// then the bytes big-endian: for 300, hex "12C" is padded to "012C", giving
		/// {0x82,0x01,0x2C}.
		/// </summary>
		public static byte[] GetLengthBytes(int value) {
			if(value <= 127) {
				return new byte[] { (byte)value };
			} else {
				string s = value.ToString("X");
				int length = s.Length;

				if(length % 2 != 0) {
					s = "0" + s;
					length++;
				}

				byte[] output = new byte[1 + length / 2];

				output[0] = (byte)(0x80 | (length / 2));
				for(int i = 1; i < output.Length; i++) {
					output[i] = Convert.ToByte(s.Substring((i - 1) * 2, 2), 16);
				}

				return output;
			}
		}

		public static byte[] GetLengthBytes(byte[] data, int index) {
			return ASN1Value.GetLengthBytes(data, ref index);
		}

		/// <summary>
		/// Returns the raw length octets, first byte included, and moves index past them without
		/// decoding the number.
		/// </summary>
		public static byte[] GetLengthBytes(byte[] data, ref int index) {
			if(data[index] <= 127) {
				return new byte[] { data[index++] };
			} else {
				int count = data[index] & 0x7F;
				byte[] output = new byte[count + 1];
				for(int i = 0; i <= count; i++)
					output[i] = data[index++];

				return output;
			}
		}

		public static int GetLength(byte[] data, int index) {
			return ASN1Value.GetLength(data, ref index);
		}

		/// <summary>
		/// Decodes the same two forms to a number: {0x82,0x01,0x2C} gives 300 and moves index on by
		/// three.
		/// </summary>
		public static int GetLength(byte[] data, ref int index) {
			if(data[index] <= 127) {
				return data[index++];
			} else {
				int count = data[index++] & 0x7F;
				int output = 0;
				for(int i = 0; i < count; i++)
					output = (output << 8) | data[index++];

				return output;
			}
		}

		#endregion

		#region OID Conversions

		public static int GetValue(byte[] data, int index) {
			return ASN1Value.GetValue(data, ref index);
		}

		/// <summary>
		/// Decodes one base-128 OID arc. The low seven bits of each byte are appended, and a set
		/// top bit means another byte follows: {0x86,0x48} gives 6*128+72 = 840.
		/// </summary>
		public static int GetValue(byte[] data, ref int index) {
			int output = 0;

			do {
				output = output << 7 | (data[index] & 0x7F);
			} while(data[index++] > 0x7F);
			return output;
		}

		/// <summary>
		/// Inverse of GetValue. Seven-bit groups are put in front, and every group but the last
		/// gets the 0x80 flag, so 840 gives {0x86,0x48} and 0 gives {0x00}.
		/// </summary>
		public static byte[] EncodeValue(int value) {
			List<byte> numbers = new List<byte>();

			do {
				byte number = (byte)(value & 0x7F);
				value = value >> 7;

				numbers.Insert(0, numbers.Count > 0 ? (byte)
						(number | 0x80) : number);
			} while(value > 0);

			return numbers.ToArray();
		}

		public static string OID2String(byte[] data) {
			int index = 0;
			return ASN1Value.OID2String(data, ref index, data.Length);
		}

		/// <summary>
		/// Reads at most bytes bytes from index, clamped to the array end; an index outside that
		/// range gives an empty string. The byte 0x2B is the standard combined form of the first
		/// two arcs 1 and 3. Every other arc is printed with a leading dot.
		/// </summary>
		public static string OID2String(byte[] data, ref int index, int bytes) {
			int end = index + bytes;
			string output = "";

			if(end > data.Length)
				end = data.Length;
			if(index < 0 || index >= end)
				return output;

			if(data[index] == 0x2B) {
				output += "1.3";
				index++;
			}

			while(index < end)
				output += "." + ASN1Value.GetValue(data, ref index);


			return output;
		}
		
		public static byte[] String2OID(string oid) {
			List<byte> buffer = new List<byte>();
			oid = oid.Trim().TrimStart(new char[] { '.' });

			if(oid.StartsWith("1.3")) {
				oid = oid.Substring(3).TrimStart(new char[] { '.' });
				buffer.Add(0x2B);
			}

			foreach(string value in oid.Split(new char[] { '.' }, StringSplitOptions.RemoveEmptyEntries))
				buffer.AddRange(ASN1Value.EncodeValue((int)Convert.ToInt64(value)));

			return buffer.ToArray();
		}
		#endregion
	}
}

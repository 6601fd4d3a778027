/*
 * Declares numeric codes for BER/SNMP tags and for a UDP command set, plus plain counter structs
 * that group copy, print, scan and fax totals by paper format and colour mode.
 */
namespace RENSALIN{
	#region Enums

	public enum ASN_PDU
	{
		/// <summary>
		/// BER tag bytes: universal types up to SEQUENCE 0x30, SNMP application types from 0x40 and
		/// context-specific constructed PDU types from 0xA0; Counter/Counter32 and Gauge/Uinteger32
		/// share values, so ToString may give either name.
		/// </summary>
		INTEGER = 0x02,
		BIT_STRING = 0x03,
		OCTET_STRING = 0x04,
		NULL = 0x05,
		OBJECT_IDENTIFIER = 0x06,
		SEQUENCE = 0x30,
		IpAddress = 0x40,
		Counter = 0x41,
		Counter32 = 0x41,
		Gauge = 0x42,
		Uinteger32 = 0x42,
		TimeTicks = 0x43,
		Opaque = 0x44,
		NsapAddress = 0x45, 
		Counter64 = 0x46,
		SNMP_GetRequest = 0xA0,
		SNMP_GetNextRequest = 0xA1,
		SNMP_GetResponse = 0xA2,
		SNMP_SetRequest = 0xA3,
		SNMP_Trap = 0xA4,
		SNMP_GetBulkRequest = 0xA5,
		SNMP_InformRequest = 0xA6,
		SNMP_SNMPv2_Trap = 0xA7
	}
	
	/// <summary>
	/// Upper- and lowercase names are separate members with distinct values 0 to 5. The READ_ and
	/// price members are (group &lt;&lt; 8) | command; command 5 of group 0 is the authentication.
	/// </summary>
	public enum udpCommand{
		/// <summary>
		/// These values overlap the READ_ members, e.g. WRIT and READ_NAME are both 1.
		/// </summary>
		READ = 0, WRIT = 1, DATA = 2,
		read = 3, writ = 4, data = 5,
		READ_NAME = 0x0001, READ_MAC_ADDRESS = 0x0002, READ_SOFTWARE_VERSION = 0x0003, READ_PROTOCOL_VERSION = 0x0004,
		READ_BASE_GROUP_COMPUTER_ADDRESS = 0x0006, READ_SITE_CODE = 0x0007,
		/// <summary>
		/// All sixteen price members lie in group 2 with command (group-1)*4 + index, e.g.
		/// GROUP_3_PRICE_COMMUNICATION_2 is 0x020A, command 10.
		/// </summary>
		GROUP_1_PRICE_COMMUNICATION_1 = 0x0201, GROUP_1_PRICE_COMMUNICATION_2 = 0x0202, GROUP_1_PRICE_COMMUNICATION_3 = 0x0203, GROUP_1_PRICE_COMMUNICATION_4 = 0x0204,
		GROUP_2_PRICE_COMMUNICATION_1 = 0x0205, GROUP_2_PRICE_COMMUNICATION_2 = 0x0206, GROUP_2_PRICE_COMMUNICATION_3 = 0x0207, GROUP_2_PRICE_COMMUNICATION_4 = 0x0208,
		GROUP_3_PRICE_COMMUNICATION_1 = 0x0209, GROUP_3_PRICE_COMMUNICATION_2 = 0x020A, GROUP_3_PRICE_COMMUNICATION_3 = 0x020B, GROUP_3_PRICE_COMMUNICATION_4 = 0x020C,
		GROUP_4_PRICE_COMMUNICATION_1 = 0x020D, GROUP_4_PRICE_COMMUNICATION_2 = 0x020E, GROUP_4_PRICE_COMMUNICATION_3 = 0x020F, GROUP_4_PRICE_COMMUNICATION_4 = 0x0210
	}
	#endregion
	
	#region Structs
	public struct CopyCounters {
		public uint A4_sw;
		public uint A3_sw;
		public uint A4_1C;
		public uint A3_1C;
		public uint A4_Color;
		public uint A3_Color;
	}

	public struct PrintCounters {
		public uint A4_sw;
		public uint A3_sw;
		public uint A4_Color;
		public uint A3_Color;
	}

    /// <summary>
    /// Combines the per-format copy and print counters with single scan and fax totals.
    /// </summary>
    public struct FormatsCounters {     
		public CopyCounters Copies;
		public PrintCounters Prints;
		public uint Scans;
		public uint Faxes;
	}
	#endregion
}

/*
 * Loads the copier configuration from an INI file and packs, encrypts, sends and receives the
 * fixed 36-byte UDP packets. The Copiers constructor reads the global "Clicks" section, loads or
 * builds a price list, then turns every other section into a CopierData, an snmpCopier for its IP
 * and, where set, a device entry for its cbIP. In a UDP packet, bytes 0–3 hold the target address,
 * 4–7 the command, 8 the group, 9 the command code, 10 the data length, 11–34 the data and 35 the
 * encode flag or check byte. Callers fill the buffer with SetCommand and then SetData before
 * DoPacket or PostPacket, which encode the packet and send bytes 4–35.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Drawing;
using System.Windows.Forms;
using System.Text;
using System.IO;
using System.Globalization;

namespace RENSALIN
{
	public class Copiers: IEnumerable
	{
		/// <summary>
		/// Copier entries in INI section order until Sort reorders them by No.
		/// </summary>
		public List<CopierData> CopArr = new List<CopierData>();
		public PriceListsCollection prices;
		/// <summary>
		/// One SNMP driver per copier, added in the same order as CopArr; Sort does not reorder
		/// this list, so indices only line up before sorting.
		/// </summary>
		public List<snmpCopier> CopierList = new List<snmpCopier>();
		public Devices DeviceCollection = new Devices();
		/// <summary>
		/// Keyed by IP address.
		/// </summary>
		private Dictionary<IPAddress, string> ClicksBox_MACs = new Dictionary<IPAddress, string>();

		public uint MaxCopiersPerPage = 10, MaxCopierLines = 9, MaxCopierColumns = 2, NoUndoSteps = 100;
		public IPAddress DongleIP = new IPAddress(0);
		public uint Interval = 5555;
		public uint CopierTimeOut = 5;
		public bool UserWindow = false, MaximizedStart=false;
		public bool AlwaysOnTop = false, ShowResetButtons=true;
		public bool UseDataBase = false;
		public decimal WindowPosX, WindowPosY, WindowWidth, WindowHeight;
		public string ConfigDir = "";
		public bool CheckConnection = false;
		public string[] CanonPopUpMessage;
		public bool CanonFastlockOnly = true;
		public string ResetCode = "";
		/// <summary>
		/// Set to the number of loaded copiers at the end of the constructor.
		/// </summary>
		uint CopyNo = 0;

		#region IEnumerable Members
		IEnumerator IEnumerable.GetEnumerator()	{ return (IEnumerator) GetEnumerator(); }
		/// <summary>
		/// The enumerator walks a snapshot array taken here, so adding to or removing from CopArr
		/// during a foreach does not affect the loop.
		/// </summary>
		public CopiersEnum GetEnumerator() { return new CopiersEnum(CopArr.ToArray()); }
		#endregion

		public CopierData this[IPAddress ip]
		{
			// Linear search that returns the first copier whose IP matches, or null when none
			// matches or the list is null.
			get {if (CopArr!=null) foreach (CopierData c in CopArr) if (c.IP.Equals(ip)) return c; return null;}
		}	
		public CopierData this[ushort no]
		{
			// Same linear search by copier number; copiers whose section name was not numeric all
			// share UInt16.MaxValue, so this returns the first of them.
			get {if (CopArr!=null) foreach (CopierData c in CopArr) if (c.No==no) return c; return null;}
		}	
		/// <summary>
		/// Parses a window position or size: a trailing "%" yields a fraction, so "50 %" becomes
		/// "50%" and then 0.5, while "120" stays 120. Empty or unparsable input gives 0.
		/// </summary>
		private decimal GetPosValue(string value) 
		{
			if (!string.IsNullOrEmpty(value))
			{
				decimal xx = 0;
				string s = value.Trim().Replace(" ", "");
				if (s.EndsWith("%"))
				{
					if (decimal.TryParse(s.Substring(0, s.Length-1), out xx))
						return xx / 100;
				}
				else if (decimal.TryParse(s, out xx))
				{
					return xx;
				}
			}
			return 0;
		}

		public Copiers(string FileName)
		{
			// A missing file returns at once and leaves every field at its initializer, so prices
			// stays null and CopArr stays empty.
			if (!File.Exists(FileName)) return;
			IniClass configFile = new IniClass(FileName);
			if (configFile.Filename.Length == 0) 
			{
				MessageBox.Show("Es konnte Konfigurations-Datei gefunden werden. Bitte erst mit dem Clicks-Manager die Kopierer einrichten.", 
					"Keine Konfiguration gefunden", MessageBoxButtons.OK, MessageBoxIcon.Error);
				return;
			}
			ConfigDir = Path.GetDirectoryName(FileName) + "\\";
			// Without a price file, a single "Default" list is built whose first price entry is
			// 0.05.
			if (File.Exists(ConfigDir + "Clicks.xml"))
			{
				prices = new PriceListsCollection();
				prices.LoadFromFile(ConfigDir + "Clicks.xml");
			}
			else
			{
				prices = new PriceListsCollection();
				prices.PriceLists.Add(new PriceListObject("Default"));
				if (prices["Default"].Prices.Count == 0)
				{
					prices["Default"].Add(1, new decimal[] { 0.05M });
				}
				else
				{
					prices["Default"].Prices[0].copy_sw_a4 = 0.05M;
				}
			}
			string s = configFile.GetIniValue("Clicks", "CanonPopUp1");
			if (s != null && s.Trim().Length > 0)
			{
				CanonPopUpMessage = new string[4];
				CanonPopUpMessage[0] = s;
				s = configFile.GetIniValue("Clicks", "CanonPopUp2");
				CanonPopUpMessage[1] = s == null ? "" : s;
				s = configFile.GetIniValue("Clicks", "CanonPopUp3");
				CanonPopUpMessage[2] = s == null ? "" : s;
				s = configFile.GetIniValue("Clicks", "CanonPopUp4");
				CanonPopUpMessage[3] = s == null ? "" : s;
			}
			s = configFile.GetIniValue("Clicks", "CanonAllowRuiLock");
			if (s != null)
			{
				s = s.Trim().ToLower();
				// Only "1" or "true", case-insensitive, allows the other lock mode; any other
				// value keeps CanonFastlockOnly true, and a missing key leaves its default.
				CanonFastlockOnly = !(s == "1" || s == "true");
			}
			ResetCode = configFile.GetIniValue("Clicks", "ResetCode");
			// Prefixing "0" makes a missing or empty value parse as 0, because null + "0" is "0".
			// The fallback then applies: for example a missing CopiersPerPage gives 0, which
			// becomes 10.
			MaxCopiersPerPage = Convert.ToUInt32("0"+configFile.GetIniValue("Clicks", "CopiersPerPage"));
			if (MaxCopiersPerPage<2) MaxCopiersPerPage = 10;
			MaxCopierLines = Convert.ToUInt32("0"+configFile.GetIniValue("Clicks", "MaxCopierLines"));
			if (MaxCopierLines<1) MaxCopierLines = 9;
			MaxCopierColumns = Convert.ToUInt32("0"+configFile.GetIniValue("Clicks", "MaxCopierColumns"));
			// The fallback here is 15, not the field initializer 2.
			if (MaxCopierColumns<1) MaxCopierColumns = 15;
			try
			{
				// An unparsable or missing address falls back to 0.0.0.0.
				DongleIP = Tools.ParseIP(configFile.GetIniValue("Clicks", "Dongle-IP"));
			}
			catch 
			{
				DongleIP = new IPAddress(0);
			}
			Interval = Convert.ToUInt32("0"+configFile.GetIniValue("Clicks", "Interval"));
			// Interval is clamped to at least 300, so a missing value ("0") becomes 300 and 250
			// becomes 300.
			if (Interval<300) Interval = 300;
			string timeout = configFile.GetIniValue("Clicks", "CopierTimeOut");
			// CopierTimeOut keeps its default of 5 unless the key holds non-blank text.
			if (timeout != null && timeout.Trim().Length > 0)
				CopierTimeOut = Convert.ToUInt32("0" + configFile.GetIniValue("Clicks", "CopierTimeOut"));
			WindowPosX = GetPosValue(configFile.GetIniValue("Clicks", "PosX"));
			WindowPosY = GetPosValue(configFile.GetIniValue("Clicks", "PosY"));
			WindowWidth = GetPosValue(configFile.GetIniValue("Clicks", "Width"));
			WindowHeight = GetPosValue(configFile.GetIniValue("Clicks", "Height"));
			MaximizedStart = configFile.GetIniBool("Clicks", "MaximizedStart", false);
			UseDataBase = configFile.GetIniBool("Clicks", "UseDataBase", false);
			CheckConnection = configFile.GetIniBool("Clicks", "CheckConnection", false);
			AlwaysOnTop = configFile.GetIniBool("Clicks", "AlwaysOnTop", false);
			UserWindow = configFile.GetIniBool("Clicks", "UserWindow", false);
			ShowResetButtons = configFile.GetIniBool("Clicks", "ShowResetButtons", false);
			string[] cops = null;
			// Every section except "Clicks" describes one copier, and the section name is its
			// number.
			configFile.GetSections(ref cops);
			CopArr = new List<CopierData>();

			if (cops == null) return;
			ArrayList c = new ArrayList();
			c.InsertRange(0, cops);
			c.Remove("Clicks");
			uint col;
			// Each section yields one CopierData; when a key read throws, the matching catch
			// stores a default so one bad key does not abort the whole load.
			for (int i=0; i<c.Count; i++)
			{
				CopierData cop = new CopierData();
				CopArr.Add(cop);
				// A non-numeric section name gives No = UInt16.MaxValue, which sorts these copiers
				// after all numbered ones.
				try {cop.No= Convert.ToUInt16(c[i]);} catch {cop.No = UInt16.MaxValue;}
				// Color is read as hex, and the alpha bits are forced on, so "FF0000" becomes
				// 0xFFFF0000, an opaque color. An unparsable value leaves BackColor unchanged.
				if (UInt32.TryParse(configFile.GetIniValue(c[i].ToString(), "Color"), 
					NumberStyles.HexNumber, CultureInfo.CurrentCulture.NumberFormat, 
					out col))
					cop.BackColor = Color.FromArgb((int)col | unchecked((int)0xFF000000));
				try {cop.Info = configFile.GetIniValue(c[i].ToString(), "Info");}
				catch {cop.Info = "Kopierer "+(byte)(i+1);}
				try{cop.cbIF = Convert.ToByte(configFile.GetIniValue(c[i].ToString(), "cbIF"));}
				catch {cop.cbIF = 1;}
				try{cop.cbIF2 = Convert.ToByte(configFile.GetIniValue(c[i].ToString(), "cbIF2"));}
				catch {cop.cbIF2 = 1;}
				try {cop.cbIP = Tools.ParseIP(configFile.GetIniValue(c[i].ToString(), "cbIP"));}
				catch {cop.cbIP = new IPAddress(0);}
				cop.SNMP = configFile.GetIniBool(c[i].ToString(), "SNMP", true);
				cop.PlusView = configFile.GetIniBool(c[i].ToString(), "PLUSVIEW", false);
				// AltViewPos is 1 when PlusView is set and 0 otherwise.
				cop.AltViewPos = Convert.ToByte(cop.PlusView);
				try {cop.Model = configFile.GetIniValue(c[i].ToString(), "Model");}
				catch {cop.Model = "Modell "+(byte)(i+1);}
				try {cop.PcAdminName = configFile.GetIniValue(c[i].ToString(), "PcAdminName");}
				catch {cop.PcAdminName = "";}
				try {cop.Group = configFile.GetIniValue(c[i].ToString(), "Group");}
				catch {cop.Group = "";}
				try {cop.Pricelist = configFile.GetIniValue(c[i].ToString(), "PRICELIST");}
				catch {cop.Pricelist = "";}
				try {cop.Pricelist2 = configFile.GetIniValue(c[i].ToString(), "PRICELIST2");}
				catch {cop.Pricelist2 = "";}
				try{s = configFile.GetIniValue(c[i].ToString(), "DEVICETYPE");}
				catch {s = "";}
				cop.DeviceType = CopierData.GetDeviceTyp(s);
				try {cop.IP = Tools.ParseIP(configFile.GetIniValue(c[i].ToString(), "IP"));}
				catch {cop.IP = new IPAddress(0);}
				// Counter lists are normalized by trimming, removing spaces and dropping trailing
				// commas, so " 101, 102 ," becomes "101,102". A missing key makes Trim throw, and
				// the catch then stores "".
				try {cop.CntTotal = configFile.GetIniValue(c[i].ToString(), "CNT-TOTAL").Trim().Replace(" ","").TrimEnd(new char[] {','});}
				catch {cop.CntTotal = "";}
				try {cop.CntA3 = configFile.GetIniValue(c[i].ToString(), "CNT-A3").Trim().Replace(" ","").TrimEnd(new char[] {','});}
				catch {cop.CntA3 = "";}
				try {cop.CntCP_1CL = configFile.GetIniValue(c[i].ToString(), "CNT-CP-1CL").Trim().Replace(" ","").TrimEnd(new char[] {','});}
				catch {cop.CntCP_1CL = ""; cop.AnzA3 = 0;}
				try {cop.CntCP_FCL = configFile.GetIniValue(c[i].ToString(), "CNT-CP-FCL").Trim().Replace(" ","").TrimEnd(new char[] {','});}
				catch {cop.CntCP_FCL = ""; cop.AnzCP_FCL = 0;}
				try {cop.CntPrt_SW = configFile.GetIniValue(c[i].ToString(), "CNT-PRT-SW").Trim().Replace(" ","").TrimEnd(new char[] {','});}
				catch {cop.CntPrt_SW = ""; cop.AnzPrt_SW = 0;}
				try {cop.CntPrt_FCL = configFile.GetIniValue(c[i].ToString(), "CNT-PRT-FCL").Trim().Replace(" ","").TrimEnd(new char[] {','});}
				catch {cop.CntPrt_FCL = ""; cop.AnzPrt_FCL = 0;}
				try {cop.CntScn = configFile.GetIniValue(c[i].ToString(), "CNT-SCN").Trim().Replace(" ","").TrimEnd(new char[] {','});}
				catch {cop.CntScn = ""; cop.AnzScn = 0;}
				try {cop.CntScn2 = configFile.GetIniValue(c[i].ToString(), "CNT-SCN2").Trim().Replace(" ","").TrimEnd(new char[] {','});}
				catch {cop.CntScn2 = ""; cop.AnzScn2 = 0;}
				try {cop.CntFax = configFile.GetIniValue(c[i].ToString(), "CNT-FAX").Trim().Replace(" ","").TrimEnd(new char[] {','});}
				catch {cop.CntFax = ""; cop.AnzFax = 0;}
				try {cop.CntTO = Convert.ToUInt32(configFile.GetIniValue(c[i].ToString(), "CNT-TO"));}
				catch {cop.CntTO = 0;}
				cop.bColor = configFile.GetIniBool(c[i].ToString(), "ShowAsColor", true);
				cop.CntDblClk = configFile.GetIniBool(c[i].ToString(), "CNT-DBLCLK", true);
				cop.CntDblClkA3 = configFile.GetIniBool(c[i].ToString(), "CNT-DBLCLKA3", false);
				cop.CntSepA3 = configFile.GetIniBool(c[i].ToString(), "CNT-SEP-A3", true);
				cop.Equ_Prt_Cp = configFile.GetIniBool(c[i].ToString(), "EQU-PRT-CP", true);
				cop.Equ_1CL_SW = configFile.GetIniBool(c[i].ToString(), "EQU-1CL-SW", true);
				cop.PC = configFile.GetIniBool(c[i].ToString(), "PC", false);
				cop.Eco = configFile.GetIniBool(c[i].ToString(), "Eco", false);
				// Called after every flag and counter field has been set from the section.
				cop.CreateQuestion();
				// Create SNMP Drivers
				snmpCopier copier = new snmpCopier(cop.IP);
				CopierList.Add(copier);
				// Only a non-zero cbIP registers a device.
				if (cop.cbIP != null && !cop.cbIP.Equals(IPAddress.Parse("0.0.0.0")))
					DeviceCollection.AddDevice(cop.cbIP, "");
			}
			CopyNo = (UInt32) CopArr.Count;
			}

		/// <summary>
		/// Enumerator over a fixed array; position starts at -1, so Current is valid only after
		/// MoveNext has returned true.
		/// </summary>
		public struct CopiersEnum : IEnumerator 
		{
			public CopierData [] CopiersClass;
			int position;

			// Constructors
			public CopiersEnum(CopierData [] CopiersClass) 
			{
				this.CopiersClass = CopiersClass;
				position = -1;
			}

			// IEnumerator
			public bool MoveNext() 
			{
				position++;
				return (position < CopiersClass.Length);
			}
			
			// IEnumerator
			public void Reset() 
			{ position = -1; }
  
			// IEnumerator
			object IEnumerator.Current 
			{ get { return Current; } }

			// IEnumerable
			public CopierData Current 
			{ get {	return CopiersClass[position]; } }
			
		}
		public void Sort()
		{
			// Sorts only CopArr in place; CopierList keeps its load order.
			CopArr.Sort(CompareCopierData);
		}
		/// <summary>
		/// Orders by No ascending, with null entries placed before all non-null ones.
		/// </summary>
		private static int CompareCopierData(CopierData x, CopierData y)
		{
            if (x == null && y == null)
			{
                return 0;
			}
			// If x is null and y is not null, y
			// is greater. 
			if (x == null)
			{
				return -1;
			}
			// If x is not null and y is null, x
			// is greater.
			if (y == null)
			{
				return 1;
			}
			if (x.No == y.No)
				return 0;
			if (x.No >= y.No)
				return 1;
			return -1;
		}
	
	
	}

	/// <summary>
	/// Holds one 36-byte packet plus card and site data, and owns the UDP socket used to send it
	/// and await the reply.
	/// </summary>
	public class UDP
	{
		public byte [] Buffer;
		public byte CardTyp = 0;
		private Int16 CardNo = 0;
		private Int16 CardSC = 0;
		/// <summary>
		/// Also used as the key for EncodePacket and DecodePacket.
		/// </summary>
		public Int16 SiteCode = 0;		// 16-Bit Kombination aus HiSC und LoSC	
		/// <summary>
		/// Local port to bind; DoPacket may advance it while searching for a free port.
		/// </summary>
		public ushort PortNo=60970;
		private Socket s=null;

		public UDP()
		{
			Buffer = new byte[36];
			PortNo = 60970;
		}
		public UDP(ushort Port)
		{
			Buffer = new byte[36];
			PortNo = Port;
		}
		/// <summary>
		/// The finalizer closes the socket if one was opened.
		/// </summary>
		~UDP()
		{
			if (s!=null)
				s.Close();
		}

		public Int16 CardNumber16 {get { return CardNo;} set {CardNo = value;}} 
		/// <summary>
		/// Combines the low 16 bits from CardNo and the high bits from CardSC. For example, setting
		/// 0x00021234 stores CardNo 0x1234 and CardSC 2, and the getter rebuilds 0x00021234. The
		/// cast to ushort keeps a negative CardNo from sign-extending.
		/// </summary>
		public int CardNumber32	{get	{return ((ushort)CardNo + (CardSC << 16));}
								 set {CardNo = (short)(value & 0xFFFF); CardSC = (short)(value>>16 & 0xFFFF);}} 
		public UInt16 Port {get {return PortNo;} set {PortNo = value;}}
		public Int16 CardSiteCode {get {return CardSC;} set {CardSC = value;}} 
		public byte Group {get { return Buffer[8];} set { Buffer[8] = value;}}
		public byte Command { get { return Buffer[9]; } set { Buffer[9] = value; } }
		public byte DataLength { get { return Buffer[10]; } set { Buffer[10] = value; } }
		public bool Encode { get { return Convert.ToBoolean(Buffer[35]); } set { Buffer[35] = Convert.ToByte(value); } }
		public IPAddress IP_Address
		{ 
			// Bytes 0–3 are never sent; they only select the destination in DoPacket and
			// PostPacket.
			get { return new IPAddress(new byte[4] {Buffer[0], Buffer[1], Buffer[2], Buffer[3]});} 
			set { Buffer[0] = value.GetAddressBytes()[0]; Buffer[1] = value.GetAddressBytes()[1]; Buffer[2] = value.GetAddressBytes()[2]; Buffer[3] = value.GetAddressBytes()[3];} 
		}

		/// <summary>
		/// Writes at most 23 characters from byte 11 onward, stores length+1 in DataLength and
		/// zeroes the rest up to byte 34. For example, "ABC" fills bytes 11–13, sets DataLength to
		/// 4 and clears bytes 14–34. Each char is cast to a single byte.
		/// </summary>
		public void SetData(string data)
		{
			if (data.Length > 23)	//data is max 24 Bytes long
				data = data.Substring(0, 23);
			DataLength = Convert.ToByte(data.Length+1);
			int i;
			for (i = 11; i < (data.Length + 11); i++)
			{
				Buffer[i] = (byte) data[i - 11];
			}
			while (i<Buffer.Length-1)	// all unused bytes needed to be set to Zero
				Buffer[i++] = 0;
		}
		/// <summary>
		/// Fills the whole buffer with random non-zero bytes, including the address bytes 0–3, so
		/// IP_Address must be set after this call. When encode is false, every byte after the
		/// command is cleared, so byte 35 ends up 0.
		/// </summary>
		public void SetCommand(string command, bool encode)
		{
			if (command.Length > 4)	//Command is max 4 Bytes long
				command = command.Substring(0, 4);
			
			//Fuellung mit Zufzallszahlen sollte vor der Uebergabe bereits geschehen
			RNGCryptoServiceProvider S = new RNGCryptoServiceProvider();
			S.GetNonZeroBytes(Buffer);

			//setzt das Kommando
			int i;
			for (i = 4; i < command.Length+4; i++)
			{
				Buffer[i] = (byte) command[i-4];
			}
			if (!encode)
			{
				while (i < Buffer.Length) //alle unbenutzte werden auf 0 gesetzt
					Buffer[i++] = 0;
			}
			Encode = encode;
		}
		public void SetCommand(string command, bool encode, UInt16 com)
		{
			// Splits com into high byte for the group and low byte for the command; for example,
			// 0x0A05 gives group 10 and command 5.
			SetCommand(command, encode, (byte)(com>>8), (byte)com);
		}

		public void SetCommand(string command, UInt16 com)
		{
			SetCommand(command, false, (byte)(com>>8), (byte)com);
		}

		/// <summary>
		/// Like the two-argument form, but it saves and restores bytes 0–3 around the random fill,
		/// so an address set earlier survives. It then writes the group and command into bytes 8
		/// and 9.
		/// </summary>
		public void SetCommand(string command, bool encode, byte grp, byte com)
		{
			if (command.Length > 4)	//Command is max 4 Bytes long
				command = command.Substring(0, 4);
			
			//Fuellung mit Zufzallszahlen sollte vor der Uebergabe bereits geschehen
			RNGCryptoServiceProvider S = new RNGCryptoServiceProvider();
			byte hostip0 = Buffer[0];
			byte hostip1 = Buffer[1];
			byte hostip2 = Buffer[2];
			byte hostip3 = Buffer[3];

			S.GetNonZeroBytes(Buffer);
			Buffer[0] = hostip0;
			Buffer[1] = hostip1;
			Buffer[2] = hostip2;
			Buffer[3] = hostip3;

			//setzt das Kommando
			int i;
			for (i = 4; i < command.Length+4; i++)
			{
				Buffer[i] = (byte) command[i-4];
			}

			if (!encode)
			{
				while (i < Buffer.Length) //alle unbenutzte werden auf 0 gesetzt
					Buffer[i++] = 0;
			}
			Group = grp;
			Command = com;
			Encode = encode;
		}

		public void SetData(uint startbyte, byte[] data)
		{
			int a=0;
			// Copies bytes into the data area starting at 11+startbyte and stops before index 35,
			// so the encode byte is never overwritten.
			for (uint i=11+startbyte; i<Math.Min(11+startbyte+data.Length, 35); i++)
			{
				Buffer[i] = data[a++];
			}
		}
		public void SetData(uint startbyte, string data)
		{
			for (int i=0; i<Math.Min(data.Length, 24); i++)
			{
				Buffer[11+startbyte+i] = (byte) data[i];
			}
		}
		public void SetData(uint startbyte, byte data)
		{
			Buffer[11+startbyte] = Convert.ToByte(data & 0xFF);
		}
		/// <summary>
		/// Multi-byte values are stored little-endian from 11+startbyte; for example, 0x1234 stores
		/// 0x34, then 0x12.
		/// </summary>
		public void SetData(uint startbyte, UInt16 data)
		{
			Buffer[11+startbyte] = Convert.ToByte(data & 0xFF);
			Buffer[11+startbyte+1] = Convert.ToByte((data>>8) & 0xFF);
		}
		public void SetData(uint startbyte, uint data)
		{
			Buffer[11+startbyte] = Convert.ToByte(data & 0xFF);
			Buffer[11+startbyte+1] = Convert.ToByte((data>>8) & 0xFF);
			Buffer[11+startbyte+2] = Convert.ToByte((data>>16) & 0xFF);
			Buffer[11+startbyte+3] = Convert.ToByte((data>>24) & 0xFF);
		}
		/// <summary>
		/// Reads `bytes` little-endian bytes starting at 11+startbyte, from the highest address
		/// down. For example, with 0x34 and 0x12 stored, i=2 gives 0x12 and i=1 gives 0x1234.
		/// </summary>
		public int GetData(uint startbyte, uint bytes)
		{
			int res = 0;
			for (uint i=bytes; i>0; i--) 
			{
				res = (res << 8) + Buffer[11+startbyte+i-1];
			}
			return res;
		}
		public string GetDataString(uint startbyte)
		{
			string str = "";
			// Reads until a zero byte or the end of the data area at index 34. Bytes 8–15 map to
			// the special characters below, and every other byte is taken as a char code.
			for (uint i=startbyte+11; i<35 && Buffer[i]!=0; i++)
			{
				switch (Buffer[i])
				{
					case 8:
						str += "€";
						break;
					case 9:
						str += "£";
						break;
					case 10:
						str += "ł";
						break;
					case 11:
						str += "č";
						break;
					case 12:
						str += "å";
						break;
					case 13:
						str += "ø";
						break;
					case 14:
						str += "æ";
						break;
					case 15:
						str += '_';
						break;
					default:
						str += Convert.ToChar(Buffer[i]);
						break;
				}
			}
			return str;
		}
		/// <summary>
		/// Copies the string into btBuf one char per byte, starting at index 0 and stopping at
		/// index 35 or the end of the string.
		/// </summary>
		public void FillBuffer(ref byte[] btBuf, string FillString)
		{
			for (byte i=0; i<FillString.Length && i<=35; i++)
				btBuf[i] = (byte) FillString[i];
		}

		/// <summary>
		/// Packs card type, card number and site code into data bytes 11–15. Byte 15 takes the low
		/// 6 bits of the site code's high byte, plus bits shifted into its top two positions.
		/// </summary>
		public void FillCardData(ref byte[] btBuf)
		{
			btBuf[11] = CardTyp;
			btBuf[12] = (byte) (CardNo  & 0xFF);
			btBuf[13] = (byte) (CardNo >> 8 & 0xFF);
			btBuf[14] = (byte) (CardSC  & 0xFF);
			btBuf[15] = (byte) (((CardSC >> 8) & 0x3F) + ((((ushort)CardNo >> 16) & 0x03) << 6) & 0xFF);
		}
		
		//Sendet die Buffer-Daten zur angegeben Adresse und wartet bis Antwort eintrifft (oder timeout)
		public bool DoPacket()
		{
			TimeSpan duration= new TimeSpan();
			return (DoPacket(ref Buffer, ref duration));
		}		
		public bool DoPacket(ref byte[] btBuf)
		{
			TimeSpan duration= new TimeSpan();
			return (DoPacket(ref btBuf, ref duration));
		}
		public bool DoPacket(ref TimeSpan duration)
		{
			return (DoPacket(ref Buffer, ref duration));
		}
		/// <summary>
		/// Sends one packet and waits for a matching reply. On success, btBuf is replaced with the
		/// decoded reply and duration holds the time until that reply arrived.
		/// </summary>
		public bool DoPacket(ref byte[] btBuf, ref TimeSpan duration)
		{
			if (s==null)
			{
				// When no socket is open yet, tries binding on successive ports from Port up to
				// 61183 and keeps the first one that binds; Port is left at that value.
				for (Port=Port;Port<=61183;Port++)
				{
					OpenSocket();
					if (s!=null)
						break;
				}
				if (s==null)
					return false;
			}
			// Encoding changes btBuf in place, so after the call the caller's buffer holds the
			// sent, encoded form.
			if (!EncodePacket(ref btBuf)) return false;

			bool ok=false;
			// Builds the destination from bytes 0–3, with byte 0 as the first octet;
			// IPEndPoint(long) expects this byte order.
			long ipx=(long) (btBuf[3]<<24 | btBuf[2]<<16 | btBuf[1]<<8 | btBuf[0]) & 0xFFFFFFFF;
			IPEndPoint sender = new IPEndPoint(ipx,60970);
			long starttime= DateTime.Now.Ticks;
		
			try
			{
				// Only bytes 4–35 (32 bytes) go on the wire.
				s.SendTo(btBuf, 4,32, SocketFlags.None, sender);
	
			}		
			catch (SocketException ex)
			{				
				Console.WriteLine("SocketException caught!!!");
				Console.WriteLine("Source : " + ex.Source);
				Console.WriteLine("Message : " + ex.Message);
				return false;
			}
			catch( Exception e )
			{
				Console.WriteLine( "Error: Failed to retrieve the required data from the DataBase.\n{0}", e.Message );
				return false;
			}
		
			try
			{
				// A receive that sees nothing for 500 ms throws a SocketException, which ends the
				// wait loop with ok still false.
				s.ReceiveTimeout=500;
				byte[] replyBuf = new byte[36];
				EndPoint Sender= new IPEndPoint(IPAddress.Any, PortNo);
				do 
				{
					// A reply shorter than 32 bytes stops waiting.
					if (s.ReceiveFrom(replyBuf,4,32, SocketFlags.None, ref Sender)!=32) 
						break;
					// The sender's address is written into bytes 0–3, so a reply only matches when
					// it comes from the target address and echoes the request's group and command
					// bytes. Other datagrams are skipped, and the loop keeps reading.
					replyBuf[3]=((IPEndPoint) Sender).Address.GetAddressBytes()[3];
					replyBuf[2]=((IPEndPoint) Sender).Address.GetAddressBytes()[2];
					replyBuf[1]=((IPEndPoint) Sender).Address.GetAddressBytes()[1];
					replyBuf[0]=((IPEndPoint) Sender).Address.GetAddressBytes()[0];
					if (replyBuf[0]==btBuf[0] && replyBuf[1]==btBuf[1] && replyBuf[2]==btBuf[2] && replyBuf[3]==btBuf[3] && replyBuf[8]==btBuf[8] && replyBuf[9]==btBuf[9]) 
					{						
						// Duration is taken at the first matching reply, even if decoding then
						// fails and the loop continues.
						duration = new TimeSpan(DateTime.Now.Ticks - starttime);
						if (DecodePacket(ref replyBuf))
						{
							ok=true;
							for (byte i=0;i<=35;i++)
								btBuf[i]=replyBuf[i];
						}
					}				
				} while (!ok);
			}
			catch (SocketException exp)
			{				
				Console.WriteLine("SocketException caught!!!");
				Console.WriteLine("Source : " + exp.Source);
				Console.WriteLine("Message : " + exp.Message);
			}
			catch( Exception e )
			{
				Console.WriteLine( "Error: Failed to retrieve the required data from the DataBase.\n{0}", e.Message );
			}
			return ok;
		}

		//Sendet die Buffer-Daten zur angegeben Adresse
		public bool PostPacket()
		{
			return(PostPacket(ref Buffer));
		}

		/// <summary>
		/// Sends without waiting for a reply; unlike DoPacket, it tries only the current Port when
		/// opening the socket.
		/// </summary>
		public bool PostPacket(ref byte[] btBuf)
		{
			if (s==null)
				OpenSocket();
			if (s==null)
				return false;
			if (!EncodePacket(ref btBuf)) return false;

			bool ok=false;
			long ipx=(long) (btBuf[3]<<24 | btBuf[2]<<16 | btBuf[1]<<8 | btBuf[0]) & 0xFFFFFFFF;
			IPEndPoint sender = new IPEndPoint(ipx,60970);
		
			try
			{
				s.SendTo(btBuf, 4,32, SocketFlags.None, sender);
				ok=true;
			}		
			catch (SocketException ex)
			{				
				Console.WriteLine("SocketException caught!!!");
				Console.WriteLine("Source : " + ex.Source);
				Console.WriteLine("Message : " + ex.Message);
				return false;
			}
			catch( Exception e )
			{
				Console.WriteLine( "Error: Failed to retrieve the required data from the DataBase.\n{0}", e.Message );
				return false;
			}
			return ok;
		}

		private void OpenSocket()
		{
			try 
			{
				s=new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
				try
				{					
					s=new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
					s.Bind(new IPEndPoint(IPAddress.Any, PortNo));
				}
				catch (SocketException ex)
				{				
					Console.WriteLine("SocketException caught!!!");
					Console.WriteLine("Source : " + ex.Source);
					Console.WriteLine("Message : " + ex.Message);
					s=null;
				}
			}
			catch
			{
				s=null;
			}
		}

		/// <summary>
		/// Modifies btBuf in place. When byte 35 is non-zero, the data bytes 11–34 are scrambled
		/// and a 16-bit checksum of their plain values goes into bytes 6–7. In every case, byte 35
		/// then gets the XOR of bytes 4–34 added, which DecodePacket uses to tell plain packets
		/// from encoded ones.
		/// </summary>
		public bool EncodePacket(ref byte[] btBuf)
		{
			// Zufallsverschlüsselung für Datenteil starten
			byte wert1;
			if ((wert1 = btBuf[35])!=0) 
			{
				// When bytes 4–7 match this fixed value, byte 5 is changed before encoding.
				if (btBuf[4] == 82 && btBuf[5] == 69 && btBuf[6] == 65 && btBuf[7] == 68) btBuf[5] = 68;

				byte[] rnd = new byte[1];
				RNGCryptoServiceProvider A = new RNGCryptoServiceProvider();
				A.GetBytes(rnd);
				// Random key byte from rnd%254+166, wrapping modulo 256; for example, rnd 0 gives
				// 166 and rnd 100 gives 10.
				wert1 = (byte) (rnd[0] % 254);
				wert1 = (byte) (wert1 + 166);
				btBuf[35] = (byte) wert1;

				// Each data byte is mixed with the previous ciphertext byte, and the chain starts
				// from address byte 3 plus the key. So the receiver must use the same byte 3,
				// which it does because the sender's address is written there.
				byte wert2 = (byte) (btBuf[3] + wert1);
				byte sch1 = (byte) (60 + (SiteCode & 0xFF));
				byte sch2 = (byte) (99 + (SiteCode >>8));
    
				UInt16 chksm = 0; 
				for (byte b=11; b<=34; b++) 
				{ 
					chksm += btBuf[b]; 
					if ((b & 1) == 1)
						btBuf[b] =(byte) (((btBuf[b] ^ 170) + sch1 + wert2) ^ wert1); 
					else 
						btBuf[b] =(byte) (((btBuf[b] ^ 85) + sch2 + wert2) ^ wert1); 
					wert2 = btBuf[b];
				}
          
				btBuf[6] = (byte) chksm;
				btBuf[7] = (byte) (chksm>>8);
            
				// XOR with 165 hides the key, and DecodePacket recovers it as (byte35 − XOR-sum) ^
				// 165.
				btBuf[35] ^= 165;
			}
			// Zufallsverschlüsselung für Datenteil fertisch 
        
			// Gesammtprüfsumme der Daten bilden
			byte wert = 0; 
			// For a plain packet, byte 35 starts at 0, so it becomes exactly the XOR of bytes
			// 4–34.
			for (byte i=4; i<=34; i++) { wert ^= btBuf[i];  } 
			btBuf[35] = (byte) (btBuf[35] + wert); 
        
			return true;
		}
		/// <summary>
		/// Returns true at once when byte 35 equals the XOR of bytes 4–34, which marks a plain
		/// packet. Otherwise it recovers the key, unscrambles bytes 34 down to 11, and accepts the
		/// packet only if their sum matches the checksum in bytes 6–7.
		/// </summary>
		public bool DecodePacket(ref byte[] btBuf)
		{
			byte wert=0;
			for (byte i=4; i<=34; i++) { wert ^= btBuf[i]; } // Prüfsumme der Daten wird gebildet 
			if (btBuf[35] == wert) 
				return true; 
			
			// bei falscher Prüfsumme - dann entschlüsseln 
			byte sch1 = (byte) ((60 + SiteCode) & 0xFF); 
			byte sch2 = (byte) (((99 + (SiteCode >> 8)) & 0xFF)); 
			byte pruef = (byte) (btBuf[35] - wert ^ 165); 
		 
			UInt16 chksm = 0; 
            
			// Works backward, so btBuf[q-1] is still the ciphertext byte that was used as the
			// chain value during encoding.
			for (byte q=34; q>=12; q--) 
			{ 
				if ((q & 1) == 1) 
					btBuf[q] = (byte) ((((btBuf[q] ^ pruef) -  btBuf[q-1]) - sch1) ^ 170); 
				else	 
					btBuf[q] = (byte) ((((btBuf[q] ^ pruef) -  btBuf[q-1]) - sch2) ^ 85); 
				chksm += btBuf[q]; 
			} 
			// Byte 11 was chained to address byte 3 plus the key, so both are subtracted here.
			btBuf[11] = (byte) ((((btBuf[11] ^ pruef) -  btBuf[3]) - pruef) - sch1 ^ 170);
			chksm += btBuf[11];
          
			if (chksm == (byte) (btBuf[6] & 0xFF) + (((btBuf[7] & 0xFF)) << 8)) 
				return true; 
			else 
				return false;
		}
	}
}

/*
 * Holds the configuration and live state of one copier or counting device, and builds the binary
 * request used to poll it. Setup code fills the Cnt* strings with comma-separated hex text.
 * CreateQuestion counts these entries into the Anz* fields and packs them, inside several
 * length-prefixed hex layers, into the Question byte array. The Show* properties read those counts
 * together with SNMP and sockPageCounter, so they match the configuration only after
 * CreateQuestion has run. Clone gives a copy of the settings and counters without the socket
 * references. udpEventArgs hands a received datagram's sender address and a copy of its bytes to
 * event handlers.
 */
using System;
using System.Drawing;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace RENSALIN {
    public class udpEventArgs : EventArgs {
        public udpBuffer packetData = new udpBuffer();
        public bool Handled;

        /// <summary>
        /// The endpoint must be an IPEndPoint, because for any other kind the as-cast yields null
        /// and reading Address throws NullReferenceException. Bytes beyond the length of
        /// packetData.buffer are dropped, and when the packet is shorter the remaining buffer bytes
        /// are left as they are.
        /// </summary>
        public udpEventArgs(EndPoint _device, byte[] _data) {
            packetData.ip = (_device as IPEndPoint).Address;

            // copy packet data to pass via event args 
            for (int i = 0; i < Math.Min(_data.Length, packetData.buffer.Length); ++i)
                packetData.buffer[i] = _data[i];
        }
    }
}
namespace RENSALIN
    {
        public class CopierData
        {
        public enum DeviceTypes {SNMP_Copier, Canon, Canon2, Samsung, ClicksBoxOnly, SNMP_ClicksBox, PC };
        /// <summary>
        /// Matches the exact, case-sensitive enum name, so "canon" does not find Canon. Null, empty
        /// or unknown text falls back to SNMP_Copier.
        /// </summary>
        public static DeviceTypes GetDeviceTyp(string devicetype) {
            if (!string.IsNullOrEmpty(devicetype)) {
                foreach (DeviceTypes x in Enum.GetValues(typeof(DeviceTypes))) {
                    if (x.ToString().Equals(devicetype)) {
                        return x;
                    }
                }
            }
            return DeviceTypes.SNMP_Copier;
        }


            /// <summary>
            /// The four counter sets start as fresh Counters objects, and Clone keeps a null one
            /// null in the copy.
            /// </summary>
            public Counters Total = new Counters();
            public Counters Periode = new Counters();
            public Counters Week = new Counters();
            public Counters Day = new Counters();

            public Customer LastCustomer;
            public Customer Customer = new Customer();
            /// <summary>
            /// Clone never copies the two socket references, so a copy starts with both null.
            /// </summary>
            public udpSocket sockUDP;
            public snmpSocket sockSNMP;

            public DateTime LastInUsage;
            public DateTime InUsage;
            public bool AltView;
            public byte AltViewPos;
            public bool PlusView;

            public bool prc_prints_equ;

            public bool bColor;

            public DeviceTypes DeviceType;

            public Thread pcCommunication;

            public Color BackColor = Color.LightGray;
            public ushort No;
            public ushort PcNo;
            public string Model;
            public string Group;
            public string Info;
            public string ErrorMessage;
            public string[] Memo;
            public string[] LastMemo;
        public string[] SnmpErrors;
        public string[] SnmpWarnings;

        public string PcAdminName;

            public IPAddress IP;
            public string CntTotal;
            public string CntA3;
            public string CntCP_1CL;
            public string CntCP_FCL;
            public string CntPrt_SW;
            public string CntPrt_FCL;
            public string CntScn;
            public string CntScn2;
            public string CntFax;
            /// <summary>
            /// CreateQuestion fills these from the entry counts of the matching Cnt* strings; for
            /// example, CntScn "a,b" gives AnzScn 2.
            /// </summary>
            public byte AnzTotal;
            public byte AnzA3;
            public byte AnzCP_1CL;
            public byte AnzCP_FCL;
            public byte AnzPrt_SW;
            public byte AnzPrt_FCL;
            public byte AnzScn;
        public byte AnzScn2;
        public byte AnzFax;
            /// <summary>
            /// Request bytes built by CreateQuestion from the Cnt* strings; null until it first
            /// runs.
            /// </summary>
            public byte[] Question;
            public byte[] LastAnswer;
            public long[] LastCounters;
            public uint lstA3;
            public uint lstCP_1CL;
            public uint lstCP_FCL;
            public uint lstPRT_SW;
            public uint lstPRT_FCL;
            public uint lstSCN;
            public uint lstSCN2;
            public uint lstFAX;
            public uint lstTOT;
            public bool firstAns;
            public bool CanonCounterStart;
            public uint lstCanonPA4sw;
            public uint lstCanonPA3sw;
            public uint lstCanonPA4cl;
            public uint lstCanonPA3cl;
            public ushort pckCntSNMP;
            public ushort pckCntUDP;
            public DateTime UsedSince;
            public uint CntTO;
            public bool CntDblClk;
            public bool CntDblClkA3;
            public bool CntSepA3;
            public bool Equ_Prt_Cp;
            public bool Equ_1CL_SW;
            public bool PC;
        public bool Eco;
        public bool UseEcoPricelist;
            public string Pricelist;
            public string Pricelist2;
            public bool UsePricelist2;
            public int UsePC;
            public bool HideUserCounter;

            public byte cbInputs;
            public bool SNMP;
            public IPAddress cbIP;
            public byte cbIF;
            public byte cbIF2;
            public bool cbRelOn;
        public bool cbRelOnCredit;

            public Canon sockCanon;
        public PageCounter sockPageCounter;

            #region Properties

        public bool ShowColorCounter {
            get {
                return (bColor);
            }
        }

        /// <summary>
        /// Uses the same SNMP test as ShowPrintCounter, so on SNMP devices the copy and print
        /// counters show together. A page counter can also enable it on its own through
        /// HasCopyCounter.
        /// </summary>
        public bool ShowCopyCounter {
            get {
                return ((SNMP && (AnzPrt_SW + AnzPrt_FCL) > 0) ||
                        (sockPageCounter != null && sockPageCounter.HasCopyCounter));
            }
        }

        /// <summary>
        /// On SNMP devices this depends on the entry counts CreateQuestion stored for CntPrt_SW and
        /// CntPrt_FCL. Otherwise, or when both are 0, a page counter that reports print counts
        /// enables it.
        /// </summary>
        public bool ShowPrintCounter {
            get {
                return ((SNMP && (AnzPrt_SW + AnzPrt_FCL) > 0)
                     || (sockPageCounter != null && sockPageCounter.HasPrintCounter));
            }
        }

        /// <summary>
        /// Needs CntSepA3 in every case. Removing the commas first means a list made only of
        /// separators counts as no A3 entries configured, as does no list at all.
        /// </summary>
        public bool ShowA3Counter {
            // Example: with SNMP true, no page counter and CntA3 ",,", the first test fails and
            // the counter stays hidden. With SNMP false the A3 list is never looked at, and
            // CntSepA3 alone decides.
            get {
                return (((CntA3 != null && CntA3.Replace(",", "").Trim().Length > 0) ||
                        (!SNMP || sockPageCounter != null)) && CntSepA3);
            }
        }

        /// <summary>
        /// True when CreateQuestion counted scan entries on an SNMP device, or when a page counter
        /// reports scans.
        /// </summary>
        public bool ShowScanCounter {
            get {
                return ((SNMP && (AnzScn) > 0)
                    || (sockPageCounter != null && sockPageCounter.HasScanCounter));
            }
        }

        public bool ShowFaxCounter {
            get {
                return ((SNMP && (AnzFax) > 0)
                    || (sockPageCounter != null && sockPageCounter.HasFaxCounter));
            }
        }

        /// <summary>
        /// Sums a price read from the start of each memo line and returns the total as a decimal.
        /// </summary>
        public decimal AddMemoCosts {
            get {
                // A null or empty memo array adds nothing.
                if (Memo == null || Memo.Length == 0) return 0;
                decimal AddCosts = 0;
                foreach (string memo in Memo) {
                    string mem = memo.Trim();
                    int Pos = mem.IndexOfAny(new char[] { ',', '.' });
                    // A line without a comma or period adds nothing.
                    if (Pos >= 0 && Pos <= mem.Length - 1) {
                        try {
                            // Keeps two characters after the first separator: "12.50 extra" gives
                            // Pos 2, so the text becomes "12,50". For "5," the requested length
                            // exceeds the text, Substring throws ArgumentOutOfRangeException, and
                            // the catch skips the line.
                            mem = mem.Substring(0, Pos + 3).Replace(".", ",");
                            decimal val;
                            // Parsing uses the current culture, so whether the comma acts as the
                            // decimal separator depends on it. Text before the separator that is
                            // not a number, as in "Paper 3.20", fails to parse and adds nothing.
                            if (decimal.TryParse(mem, out val)) {
                                AddCosts += val;
                            }
                        } catch { }
                    }
                }
                return AddCosts;
            }
        }

        #endregion

        #region Kopierer Daten
        public CopierData()
            {
                No = 1;
                Model = "";
                Info = "";
                ErrorMessage = "";
                pckCntSNMP = 0;
                pckCntUDP = 0;
                // The construction time; Clone overwrites it with the source's value.
                UsedSince = DateTime.Now;
                IP = new IPAddress(0);
                cbIP = new IPAddress(0);

                AltView = false;
                AltViewPos = 0;
                PlusView = true;
                firstAns = true;
                CanonCounterStart = true;

                cbRelOn = false;

                PcAdminName = "";
            }

            /// <summary>
            /// Returns a copy whose Counters, Customer and byte arrays are cloned, while the
            /// IPAddress objects and the Memo array are shared references and the sockets stay
            /// null. The copy starts from constructor defaults, so only fields assigned here carry
            /// over, and a newly added field must be assigned here to be copied.
            /// </summary>
            public CopierData Clone()
            {
                CopierData cd = new CopierData();
                // Cleared first so that a null source counter stays null instead of keeping the
                // constructor's fresh Counters.
                cd.Total = null;
                if (Total != null)
                {
                    cd.Total = Total.Clone();
                }
                cd.Periode = null;
                if (Periode != null)
                {
                    cd.Periode = Periode.Clone();
                }
                cd.Week = null;
                if (Week != null)
                {
                    cd.Week = Week.Clone();
                }
                cd.Day = null;
                if (Day != null)
                {
                    cd.Day = Day.Clone();
                }
                cd.Customer = null;
                if (this.Customer != null)
                {
                    cd.Customer = this.Customer.Clone();
                }
                cd.sockUDP = null;
                cd.sockSNMP = null;
                cd.InUsage = InUsage;
                cd.AltView = AltView;
                cd.AltViewPos = AltViewPos;
                cd.PlusView = PlusView;
                cd.prc_prints_equ = prc_prints_equ;
                cd.bColor = bColor;
                cd.BackColor = BackColor;
                cd.No = No;
                // string.Clone returns the same instance; strings are immutable, so sharing them
                // behaves like copying.
                cd.Model = null;
                if (Model != null)
                {
                    cd.Model = Model.Clone() as string;
                }
                cd.Group = null;
                if (Group != null)
                {
                    cd.Group = Group.Clone() as string;
                }
                cd.Info = null;
                if (Info != null)
                {
                    cd.Info = Info.Clone() as string;
                }
                cd.ErrorMessage = null;
                if (ErrorMessage != null)
                {
                    cd.ErrorMessage = ErrorMessage.Clone() as string;
                }
                // Memo is not cloned: both objects use the same array, so changing an element
                // through one is seen through the other.
                cd.Memo = Memo;
                cd.PcAdminName = null;
                if (PcAdminName != null)
                {
                    cd.PcAdminName = PcAdminName.Clone() as string;
                }
                cd.IP = IP;
                cd.CntTotal = null;
                if (CntTotal != null)
                {
                    cd.CntTotal = CntTotal.Clone() as string;
                }
                cd.CntA3 = null;
                if (CntA3 != null)
                {
                    cd.CntA3 = CntA3.Clone() as string;
                }
                cd.CntCP_1CL = null;
                if (CntCP_1CL != null)
                {
                    cd.CntCP_1CL = CntCP_1CL.Clone() as string;
                }
                cd.CntCP_FCL = null;
                if (CntCP_FCL != null)
                {
                    cd.CntCP_FCL = CntCP_FCL.Clone() as string;
                }
                cd.CntPrt_SW = null;
                if (CntPrt_SW != null)
                {
                    cd.CntPrt_SW = CntPrt_SW.Clone() as string;
                }
                cd.CntPrt_FCL = null;
                if (CntPrt_FCL != null)
                {
                    cd.CntPrt_FCL = CntPrt_FCL.Clone() as string;
                }
                cd.CntScn = null;
                if (CntScn != null)
                {
                    cd.CntScn = CntScn.Clone() as string;
                }
                cd.CntScn2 = null;
                if (CntScn2 != null) {
                    cd.CntScn2 = CntScn2.Clone() as string;
                }
                cd.CntFax = null;
                if (CntFax != null) {
                    cd.CntFax = CntFax.Clone() as string;
                }
                cd.AnzTotal = AnzTotal;
                cd.AnzA3 = AnzA3;
                cd.AnzCP_1CL = AnzCP_1CL;
                cd.AnzCP_FCL = AnzCP_FCL;
                cd.AnzPrt_SW = AnzPrt_SW;
                cd.AnzPrt_FCL = AnzPrt_FCL;
                cd.AnzScn = AnzScn;
                cd.AnzScn2 = AnzScn2;
                cd.AnzFax = AnzFax;
                // Array.Clone on a byte array gives an independent copy of its bytes.
                cd.Question = null;
                if (Question != null)
                {
                    cd.Question = Question.Clone() as byte[];
                }
                cd.LastAnswer = null;
                if (LastAnswer != null)
                {
                    cd.LastAnswer = LastAnswer.Clone() as byte[];
                }
                cd.lstA3 = lstA3;
                cd.lstCP_1CL = lstCP_1CL;
                cd.lstCP_FCL = lstCP_FCL;
                cd.lstPRT_SW = lstPRT_SW;
                cd.lstPRT_FCL = lstPRT_FCL;
                cd.lstSCN = lstSCN;
                cd.lstSCN2 = lstSCN2;
                cd.lstFAX = lstFAX;
                cd.lstTOT = lstTOT;
                cd.firstAns = firstAns;
                cd.pckCntSNMP = pckCntSNMP;
                cd.pckCntUDP = pckCntUDP;
                cd.UsedSince = UsedSince;
                cd.CntTO = CntTO;
                cd.CntDblClk = CntDblClk;
                cd.CntDblClkA3 = CntDblClkA3;
                cd.CntSepA3 = CntSepA3;
                cd.Equ_Prt_Cp = Equ_Prt_Cp;
                cd.Equ_1CL_SW = Equ_1CL_SW;
                cd.PC = PC;
                cd.Eco = Eco;

                cd.Pricelist = null;
                if (Pricelist != null)
                {
                    cd.Pricelist = Pricelist.Clone() as string;
                }
                cd.Pricelist2 = null;
                if (Pricelist2 != null) {
                    cd.Pricelist2 = Pricelist2.Clone() as string;
                }

                cd.SNMP = SNMP;
                cd.cbIP = cbIP;
                cd.cbIF = cbIF;
                cd.cbIF2 = cbIF2;
                cd.cbRelOn = cbRelOn;

                return cd;
            }

            /// <summary>
            /// Rebuilds Question from the Cnt* strings. Each non-empty string is counted into its
            /// Anz* field and appended to one hex text, in the order CntA3, CntCP_FCL, CntCP_1CL,
            /// CntPrt_SW, CntPrt_FCL, CntScn, CntFax, CntTotal. The commas are then removed and the
            /// text is wrapped three times; each layer adds fixed hex prefixes and a two-byte
            /// length of everything after it. The result is parsed as two hex digits per byte.
            /// </summary>
            public void CreateQuestion()
            {
                string OIDString = "";
                // Counts are reset first, so an entry removed since the last call no longer
                // counts.
                this.AnzA3 = 0;
                this.AnzCP_1CL = 0;
                this.AnzCP_FCL = 0;
                this.AnzPrt_SW = 0;
                this.AnzPrt_FCL = 0;
                this.AnzScn = 0;
                this.AnzFax = 0;
                this.AnzTotal = 0;
                if (CntA3 != null && CntA3.Trim().Length > 0)
                {
                    // Counts the commas plus one, so "a,b,c" gives 3, and "a,b," also gives 3
                    // because the trailing empty entry counts.
                    AnzA3 = (byte)CntA3.Split(new char[] { ',' }).Length;
                    OIDString += CntA3;
                }
                if (CntCP_FCL != null && CntCP_FCL.Trim().Length > 0)
                {
                    AnzCP_FCL = (byte)CntCP_FCL.Split(new char[] { ',' }).Length;
                    OIDString += CntCP_FCL;
                }
                if (CntCP_1CL != null && CntCP_1CL.Trim().Length > 0)
                {
                    AnzCP_1CL = (byte)CntCP_1CL.Split(new char[] { ',' }).Length;
                    OIDString += CntCP_1CL;
                }
                if (CntPrt_SW != null && CntPrt_SW.Trim().Length > 0)
                {
                    AnzPrt_SW = (byte)CntPrt_SW.Split(new char[] { ',' }).Length;
                    OIDString += CntPrt_SW;
                }
                if (CntPrt_FCL != null && CntPrt_FCL.Trim().Length > 0)
                {
                    AnzPrt_FCL = (byte)CntPrt_FCL.Split(new char[] { ',' }).Length;
                    OIDString += CntPrt_FCL;
                }
                if (CntScn != null && CntScn.Trim().Length > 0)
                {
                    AnzScn = (byte)CntScn.Split(new char[] { ',' }).Length;
                    OIDString += CntScn;
                }
                if (CntFax != null && CntFax.Trim().Length > 0) {
                    AnzFax = (byte)CntFax.Split(new char[] { ',' }).Length;
                    OIDString += CntFax;
                }
                if (CntTotal != null && CntTotal.Trim().Length > 0)
                {
                    AnzTotal = (byte)CntTotal.Split(new char[] { ',' }).Length;
                    OIDString += CntTotal;
                }

                // Entries are joined without separators, so each entry must already consist of
                // whole hex byte pairs for the bytes to line up.
                OIDString = OIDString.Replace(",", "");
                // Any entry containing "canon" in any letter case replaces the whole list with one
                // fixed hex request, and only AnzTotal counts it, as a single value.
                if (OIDString.ToLower().Contains("canon"))
                {
                    OIDString = "3010060C2B060102012B0A02010401010500";
                    this.AnzA3 = 0;
                    this.AnzCP_1CL = 0;
                    this.AnzCP_FCL = 0;
                    this.AnzPrt_SW = 0;
                    this.AnzPrt_FCL = 0;
                    this.AnzScn = 0;
                this.AnzFax = 0;
                    this.AnzTotal = 1;
                }

                // The length is in bytes (two hex digits each), written as four hex digits: 20 hex
                // characters give 10, which is "000A". The two Substring calls rejoin the same
                // four digits.
                int len = OIDString.Length / 2;
                string len_tmp = len.ToString("X4");
                OIDString = len_tmp.Substring(0, 2) + len_tmp.Substring(2, 2) + OIDString;
                OIDString = "3082" + OIDString;
                OIDString = "020100" + OIDString;
                OIDString = "020100" + OIDString;
                // The device number goes in as four hex digits, so No 1 gives "0001" and No 300
                // gives "012C".
                OIDString = "0202" + this.No.ToString("X4") + OIDString;

                // This length counts everything built so far, including the inner length and its
                // prefixes.
                len = OIDString.Length / 2;
                len_tmp = len.ToString("X4");
                OIDString = len_tmp.Substring(0, 2) + len_tmp.Substring(2, 2) + OIDString;
                OIDString = "A082" + OIDString;
                OIDString = "04067075626C6963" + OIDString;
                OIDString = "020100" + OIDString;

                // The outermost length, taken after the fixed literal and "020100" have been
                // prepended.
                len_tmp = (OIDString.Length / 2).ToString("X4");
                OIDString = len_tmp.Substring(0, 2) + len_tmp.Substring(2, 2) + OIDString;
                OIDString = "3082" + OIDString;
                Question = new byte[OIDString.Length / 2];
                // An odd trailing hex digit is dropped by the integer division, and a pair that is
                // not valid hex becomes 0 rather than stopping the build.
                for (int i = 0; i < OIDString.Length / 2; i++)
                {
                    try
                    {
                        Question[i] = Convert.ToByte(OIDString.Substring(i * 2, 2), 16);
                    }
                    catch
                    {
                        Question[i] = 0;
                    }
                }

            }
            #endregion
        }
    }

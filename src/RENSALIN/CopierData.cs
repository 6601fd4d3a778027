/*
 * Holds the state of one copier in a list: its counter sets, customer data, connection handles,
 * display flags and the SNMP counter configuration. The Cnt strings hold comma-separated hex
 * parts. CreateQuestion counts those parts into the Anz fields and joins them into the Question
 * byte packet, so it must run again after a Cnt string changes, before Question or the Anz-based
 * Show properties are used. The Show properties decide which counters appear, using either the Anz
 * counts when SNMP is set or the attached page counter. AddMemoCosts sums money amounts from the
 * Memo lines, and Clone copies the data without the live sockets.
 */
using System;
using System.Drawing;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace RENSALIN
{
    /// <summary>
    ///  Verwaltung der Kopierer-Daten
    /// </summary>
    public class CopierData
    {
        public Counters Total = new Counters();         // Counter Total
        public Counters Periode = new Counters();       // Counter Periode
        public Counters Week = new Counters();          // Counter Week
        public Counters Day = new Counters();           // Counter Day
        public Customer Customer = new Customer();      // Daten des Kunden
        public Customer LastCustomer;                           // Daten des letzten Kunden
        public udpSocket sockUDP;
        public snmpSocket sockSNMP;
        public DateTime LastInUsage;
        public DateTime InUsage;

        public Color BackColor = Color.LightGray;
        public bool AltView = false;                            // Anzeige Alternativ-Zähler
        public byte AltViewPos = 0x00;                          // Anzeige Alternativ-Zähler an Pos
        public bool PlusView = true;                            // Anzeige PlusBox ?
        public bool prc_prints_equ = false;                     // Prints = Copies (PRC80)
        public bool bColor = false;                             // Copierer color ?

        /// <summary>
        /// Set from a configuration name through GetDeviceTyp, which falls back to SNMP_Copier.
        /// </summary>
        public DeviceTypes DeviceType;

        /// <summary>
        /// GetDeviceTyp matches these member names exactly, so renaming a member changes which
        /// stored strings are recognised.
        /// </summary>
        public enum DeviceTypes {
            SNMP_Copier             = 0,
            Canon                   = 1,
            Canon2                  = 2,
            Samsung                 = 3,
            ClicksBoxOnly           = 4,
            SNMP_ClicksBox          = 5,
            PC                      = 6
        };

        /// <summary>
        /// Looks up a device type by its exact, case-sensitive member name. For example, "Canon2"
        /// gives Canon2, while "canon2", an unknown name, null or "" all give SNMP_Copier.
        /// </summary>
        static public DeviceTypes GetDeviceTyp(string devicetype)
        {
            if (!String.IsNullOrEmpty(devicetype))
            {
                // Enum.GetValues walks the members in value order, and each name is unique, so at
                // most one member can match.
                foreach (DeviceTypes e in Enum.GetValues(typeof(DeviceTypes)))
                {
                    if (e.ToString().Equals(devicetype))
                    {
                        return e;
                    }
                }
            }
            // Reached on null, empty or unmatched input, so a bad setting silently selects the
            // SNMP copier type.
            return DeviceTypes.SNMP_Copier;
        }

        /// <summary>
        /// CreateQuestion writes this number into the packet as a two-byte integer, so it must fit
        /// in a ushort (0 to 65535, written as "0000" to "FFFF").
        /// </summary>
        public ushort No                      = 1;              // fortlaufende Nummer in der Liste
        public ushort PcNo;                                     // ClickBox No (IP)
        public string Model                     = "";           // Kopierer-Modell
        public string Group;
        public string Info                      = "";           // Information zum Kopierer
        public string ErrorMessage              = "";           // Fehlermeldung wenn Info
        public System.Threading.Thread pcCommunication;
        public string[] Memo;                                   // Geldeinwurf-Memo einlesen
        public string[] LastMemo;                               // letzter Geldeinwurf
        public string[] SnmpErrors;                             // Error-Meldungen per SNMP
        public string[] SnmpWarnings;
        public string PcAdminName;                              // Admin-Name der Plusbox
        public IPAddress IP = new IPAddress(0);                 // IP-Adresse des Kopierers

        // merkt sich die Gesamtzähler-Anzahl
        public string CntTotal;                                 // Zähler Gesamt            max. 16
        /// <summary>
        /// Like the other Cnt strings, this holds hex text split by commas. CreateQuestion counts
        /// the comma-separated parts and appends the text, with the commas removed, to the packet.
        /// </summary>
        public string CntA3;                                    // Zähler A3                max. 16
        public string CntCP_1CL;                                // Zähler 1st CL            max. 16
        public string CntCP_FCL;                                // Zähler perFCL              max. 16
        public string CntPrt_SW;                                // Zähler Printer SW        max. 16
        public string CntPrt_FCL;                               // Zähler Printer CL        max. 16
        public string CntScn;                                   // Zähler Scanner           max. 16
        public string CntScn2;                                  // Zähler zweiter Scanner   max. 16
        public string CntFax;                                   // Zähler Fax               max. 16

        // merkt sich die Anzahl der zu prüfenden Kopierer-Werte
        public byte AnzTotal;                                   // Anzahl Zähler Gesamt     max. 16, sind die Zähler laut SNMP-Anfrage
        /// <summary>
        /// Like the other Anz fields, CreateQuestion rewrites this with the number of parts in the
        /// matching Cnt string, or 0 if that string is null or blank.
        /// </summary>
        public byte AnzA3;                                      // Anzahl Zähler A3         max. 16
        public byte AnzCP_1CL;                                  // Anzahl Zähler 1st CL     max. 16
        public byte AnzCP_FCL;                                  // Anzahl Zähler perFCL       max. 16
        public byte AnzPrt_SW;                                  // Anzahl Zähler Print SW   max. 16
        public byte AnzPrt_FCL;                                 // Anzahl Zähler Print FCL  max. 16
        public byte AnzScn;                                     // Anzahl Zähler Scanner    max. 16
        public byte AnzScn2;                                    // Anzahl Zähler second Scn max. 16
        public byte AnzFax;                                     // Anzahl Zähler Fax        max. 16

        // merkt sich die Adresse der abzufragenden OID
        public byte[] Question;                                 // alte snmp auflisten
        public byte[] LastAnswer;                               // alter SNMP-Empfang (zur Absicherung gegen grutige OIDs)

        public long[] LastCounters;

        // merkt sich den ersten Zählerstand
        public uint lstA3                       = 0;            // A3
        public uint lstCP_1CL                   = 0;            // 1st CL
        public uint lstCP_FCL                     = 0;            // perFCL
        public uint lstPRT_SW                   = 0;            // Prints SW
        public uint lstPRT_FCL                  = 0;            // Prints FCL
        public uint lstSCN                      = 0;            // Scans
        public uint lstSCN2                     = 0;            // Scans2
        public uint lstFAX                      = 0;            // Fax
        public uint lstTOT                      = 0;            // Total
        public bool firstAns                    = true;         // Erste Antwort nicht bearbeiten (SNMP-Case4)

        public bool CanonCounterStart           = true;

        // merken des LetzterZählerstände die vom Copierer-Bericht kommen
        public uint lstCanonPA4sw;
        public uint lstCanonPA3sw;
        public uint lstCanonPA4cl;
        public uint lstCanonPA3cl;

        // Packet-Counter
        public ushort pckCntSNMP                = 0;            // Anzahl gesendete SNMP Packete
        public ushort pckCntUDP                 = 0;            // Anzahl empfangene UDP Packete

        public DateTime UsedSince               = DateTime.Now; // merkt die Zeit, wann zuletzt die Farbseiten verändert wurden
        public uint CntTO;
        public bool CntDblClk;
        public bool CntDblClkA3;
        /// <summary>
        /// Required by ShowA3Counter; when it is false, the A3 counter is never shown.
        /// </summary>
        public bool CntSepA3;
        public bool Equ_Prt_Cp;
        public bool Equ_1CL_SW;
        public bool PC;
        public bool Eco;
        public bool UseEcoPricelist;

        public string Pricelist;                                // snmp Preisgruppen Achtung, bendet sich auch in customer
        public string Pricelist2;                               // snmp Preisgruppen
        public bool UsePricelist2;
        public int UsePC;
        public bool HideUserCounter;

        // merken für ClickBox
        public byte cbInputs                    = 0;            // Anzahl Eingänge (verfügbar)
        /// <summary>
        /// Chooses the source the Show properties use: the Anz counts when true, otherwise
        /// sockPageCounter.
        /// </summary>
        public bool SNMP                        = false;        // SNMP läuft (für JetWrite da bereits bearbeitet)
        public IPAddress cbIP                   = new IPAddress(0);
        public byte cbIF                        = 0x00;
        public byte cbIF2                       = 0x00;
        public bool cbRelOn                     = false;
        public bool cbRelOnCredit               = false;

        /// <summary>
        ///  Konstruktor der Klasse
        /// </summary>
        public CopierData()
        {
            // Sets the same values the field initializers already give, so a new instance and a
            // Clone start from the same defaults.
            Model = "";
            Info = "";
            ErrorMessage = "";
            UsedSince = DateTime.Now;
            IP = new IPAddress(0);
            cbIP = new IPAddress(0);
            AltView = false;
            AltViewPos = 0x00;
            PlusView = true;
            firstAns = true;
            CanonCounterStart = true;
            cbRelOn = false;
            cbRelOnCredit = false;
            PcAdminName = "";
        }

        /// <summary>
        ///  Count for CopierData
        /// </summary>
        public Canon sockCanon = null;

        /// <summary>
        ///  Count for Samsung CopierData
        /// </summary>
        public PageCounter sockPageCounter = null;

        /// <summary>
        ///  Counterwert Copy anzeigen ?
        /// </summary>
        public bool ShowColorCounter { 
            // Depends only on bColor, whatever the device type or the SNMP state.
            get { return bColor; } 
        }

        /// <summary>
        ///  Counterwert Copy anzeigen ?
        /// </summary>
        public bool ShowCopyCounter
        {
            get
            {
                // With SNMP, a copy counter is shown as soon as either print group has parts. The
                // byte values are added as int, so the sum cannot overflow.
                if (SNMP && AnzPrt_SW + AnzPrt_FCL > 0)
                    return true;
                // Without SNMP, or with no print parts, the attached page counter decides; with
                // neither, the counter stays hidden.
                if (sockPageCounter != null)
                    return sockPageCounter.HasCopyCounter;
                return false;
            }
        }

        /// <summary>
        ///  Counterwert Print anzeigen ?
        /// </summary>
        public bool ShowPrintCounter
        {
            get
            {
                if (SNMP && AnzPrt_SW + AnzPrt_FCL > 0)
                    return true;
                if (sockPageCounter != null)
                    return sockPageCounter.HasPrintCounter;
                return false;
            }
        }

        /// <summary>
        ///  Counterwert A3 anzeigen ?
        /// </summary>
        public bool ShowA3Counter
        {
            get
            {
                // CntSepA3 is always required. Beyond that, one of three things is enough: CntA3
                // holding something other than commas and spaces, SNMP being off, or a page
                // counter being attached. For example, CntA3 = " , " with SNMP on and no page
                // counter gives false.
                if (((CntA3 != null && CntA3.Replace(",", "").Trim().Length > 0) || !SNMP || sockPageCounter != null) && CntSepA3)
                    return true;
                return false;
            }
        }

        /// <summary>
        ///  Counterwert Scan anzeigen ?
        /// </summary>
        public bool ShowScanCounter
        {
            get
            {
                // Same pattern as the copy counter, but keyed only on the scanner parts. AnzScn2
                // plays no part here.
                if (SNMP && AnzScn > 0)
                    return true;
                if (sockPageCounter != null)
                    return sockPageCounter.HasScanCounter;
                return false;
            }
        }

        /// <summary>
        ///  Counterwert Fax anzeigen ?
        /// </summary>
        public bool ShowFaxCounter
        {
            get
            {
                // The fax check follows the scanner logic, using AnzFax and the page counter's
                // HasFaxCounter.
                if (SNMP && AnzFax > 0)
                    return true;
                if (sockPageCounter != null)
                    return sockPageCounter.HasFaxCounter;
                return false;
            }
        }

        /// <summary>
        ///  Geldeinwurf-Memo für die Anzeige holen
        /// </summary>
        public decimal AddMemoCosts
        {
            get
            {
                // A null or empty Memo yields 0 instead of throwing. A null element inside Memo
                // would still throw at Trim, which runs outside the try block.
                if (Memo == null || Memo.Length == 0) return (decimal)0;
                decimal ZahlungWert = 0;
                string[] ZahlungArr = Memo;                                             
                foreach (string mi in ZahlungArr)
                {
                    string m = mi.Trim();
                    // The first ',' or '.' is taken as the decimal separator. Lines without either
                    // are skipped completely, so "5" adds nothing.
                    int iKomma = m.IndexOfAny(new char[] { ',', '.' });
                    if (iKomma >= 0 && iKomma <= m.Length - 1)
                    {
                        try
                        {
                            // Keeps the text up to two digits after the separator and makes it a
                            // comma. For example, " 3.456 EUR" becomes "3,45". With fewer than two
                            // digits after the separator (as in "3.5"), Substring throws, and the
                            // catch skips that line.
                            m = m.Substring(0, iKomma + 3).Replace(".", ",");
                            decimal decValue;
                            // TryParse uses the current culture. The comma only reads as a decimal
                            // separator where the culture uses one; otherwise "3,45" is read with
                            // the comma as a group separator. Text that cannot be parsed is left
                            // out of the sum.
                            if (decimal.TryParse(m, out decValue))
                                ZahlungWert += decValue;
                        }
                        catch
                        {
                        }				
                    }
                }
                return ZahlungWert;		    	
            }
        }

        /// <summary>
        ///  Klone die Instanz
        /// </summary>
        public CopierData Clone()
        {
	        // The new instance starts with constructor defaults. Fields not assigned below keep
	        // those defaults: LastCustomer, LastInUsage, LastMemo, SnmpErrors, SnmpWarnings,
	        // LastCounters, CanonCounterStart, the lstCanon values, sockCanon, sockPageCounter and
	        // pcCommunication.
	        CopierData cd = new CopierData();

	        // Each counter set and the customer are copied through their own Clone. A null source
	        // stays null in the copy, instead of being replaced by the fresh object the
	        // constructor made.
	        cd.Total							= null;
	        if (this.Total != null)  cd.Total		= this.Total.Clone();
	        cd.Periode							= null;
	        if (this.Periode != null)  cd.Periode	= this.Periode.Clone();
	        cd.Week								= null;
	        if (this.Week != null)  cd.Week			= this.Week.Clone();
	        cd.Day								= null;
	        if (this.Day != null)  cd.Day			= this.Day.Clone();
	        cd.Customer							= null;
	        if (this.Customer != null)  cd.Customer	= this.Customer.Clone();

            // The sockets are not carried over, so the clone holds data only and cannot send or
            // receive.
            cd.sockUDP = null;

            cd.sockSNMP = null;
	        cd.InUsage							= this.InUsage;
	        cd.AltView							= this.AltView;
	        cd.AltViewPos						= this.AltViewPos;
	        cd.PlusView							= this.PlusView;
	        cd.prc_prints_equ					= this.prc_prints_equ;
	        cd.bColor							= this.bColor;
	        cd.BackColor						= this.BackColor;
	        cd.No								= this.No;
	        cd.DeviceType						= this.DeviceType;
	        cd.PcNo								= this.PcNo;
	        cd.Model							= null;
	        if (this.Model != null)  cd.Model	= this.Model.Clone() as String;
	        cd.Group							= null;
	        if (this.Group != null)  cd.Group	= this.Group.Clone() as String;
	        cd.Info								= null;
	        if (this.Info != null)  cd.Info		= this.Info.Clone() as String;
	        cd.ErrorMessage						= null;
	        if (this.ErrorMessage != null)  cd.ErrorMessage				= this.ErrorMessage.Clone() as String;
	        // Memo shares the same array with the source, so changing an element in either
	        // instance shows in the other.
	        cd.Memo								= this.Memo;
	        cd.PcAdminName						= null;
	        if (this.PcAdminName != null)  cd.PcAdminName				= this.PcAdminName.Clone() as String;
	        cd.IP								= this.IP;
	        cd.CntTotal							= null;
	        if (this.CntTotal != null)  cd.CntTotal						= this.CntTotal.Clone() as String;
	        cd.CntA3							= null;
	        if (this.CntA3 != null)  cd.CntA3							= this.CntA3.Clone() as String;
	        cd.CntCP_1CL						= null;
	        if (this.CntCP_1CL != null)  cd.CntCP_1CL					= this.CntCP_1CL.Clone() as String;
	        cd.CntCP_FCL						= null;
	        if (this.CntCP_FCL != null)  cd.CntCP_FCL					= this.CntCP_FCL.Clone() as String;
	        cd.CntPrt_SW						= null;
	        if (this.CntPrt_SW != null)  cd.CntPrt_SW					= this.CntPrt_SW.Clone() as String;
	        cd.CntPrt_FCL						= null;
	        if (this.CntPrt_FCL != null)  cd.CntPrt_FCL					= this.CntPrt_FCL.Clone() as String;
	        cd.CntScn							= null;
	        if (this.CntScn != null)  cd.CntScn							= this.CntScn.Clone() as String;
	        cd.CntScn2							= null;
	        if (this.CntScn2 != null)  cd.CntScn2						= this.CntScn2.Clone() as String;
	        cd.CntFax							= null;
	        if (this.CntFax != null)  cd.CntFax							= this.CntFax.Clone() as String;
	        cd.AnzTotal							= this.AnzTotal;
	        cd.AnzA3							= this.AnzA3;
	        cd.AnzCP_1CL						= this.AnzCP_1CL;
	        cd.AnzCP_FCL						= this.AnzCP_FCL;
	        cd.AnzPrt_SW						= this.AnzPrt_SW;
	        cd.AnzPrt_FCL						= this.AnzPrt_FCL;
	        cd.AnzScn							= this.AnzScn;
	        cd.AnzScn2							= this.AnzScn2;
	        cd.AnzFax							= this.AnzFax;
	        cd.Question							= null;
	        // Array.Clone gives the copy its own byte array, so changes to the source packet do
	        // not reach the clone.
	        if (this.Question != null)  cd.Question						= this.Question.Clone() as Byte[];
	        cd.LastAnswer						= null;
	        if (this.LastAnswer != null)  cd.LastAnswer					= this.LastAnswer.Clone() as Byte[];
	        cd.lstA3							= this.lstA3;
	        cd.lstCP_1CL						= this.lstCP_1CL;
	        cd.lstCP_FCL						= this.lstCP_FCL;
	        cd.lstPRT_SW						= this.lstPRT_SW;
	        cd.lstPRT_FCL						= this.lstPRT_FCL;
	        cd.lstSCN							= this.lstSCN;
	        cd.lstSCN2							= this.lstSCN2;
	        cd.lstFAX							= this.lstFAX;
	        cd.lstTOT							= this.lstTOT;
	        cd.firstAns							= this.firstAns;
	        cd.pckCntSNMP						= this.pckCntSNMP;
	        cd.pckCntUDP						= this.pckCntUDP;
	        cd.UsedSince						= this.UsedSince;
	        cd.CntTO							= this.CntTO;
	        cd.CntDblClk						= this.CntDblClk;
	        cd.CntDblClkA3						= this.CntDblClkA3;
	        cd.CntSepA3							= this.CntSepA3;
	        cd.Equ_Prt_Cp						= this.Equ_Prt_Cp;
	        cd.Equ_1CL_SW						= this.Equ_1CL_SW;
	        cd.PC								= this.PC;
	        cd.Eco								= this.Eco;
	        cd.UseEcoPricelist					= this.UseEcoPricelist;
	        cd.Pricelist						= null;
	        if (this.Pricelist != null)  cd.Pricelist					= this.Pricelist.Clone() as String;
	        cd.Pricelist2						= null;
	        if (this.Pricelist2 != null)  cd.Pricelist2					= this.Pricelist2.Clone() as String;
	        cd.UsePricelist2					= this.UsePricelist2;
	        cd.UsePC							= this.UsePC;
	        cd.HideUserCounter					= this.HideUserCounter;
	        cd.SNMP								= this.SNMP;
	        cd.cbIP								= this.cbIP;
	        cd.cbIF								= this.cbIF;
	        cd.cbIF2							= this.cbIF2;
	        cd.cbRelOn							= this.cbRelOn;
	        cd.cbRelOnCredit					= this.cbRelOnCredit;
	        cd.cbInputs							= this.cbInputs;
	
	        return cd;
        }

        /// <summary>
        ///  Kopierer-Fragepaket erstellen
        /// </summary>
        public void CreateQuestion()
        {
	        // Builds the packet as hex text from the inside out. Each step prepends an element,
	        // and the length fields are worked out from the text gathered so far, two hex
	        // characters per byte.
	        string Frg = "";

            // Byteanzahl der vom Kopierer angegebenen Zähler bestimmen
            AnzA3 = 0;
            // AnzScn2 is not reset here, and CntScn2 does not take part in the packet below.
            AnzCP_1CL = 0;
            AnzCP_FCL = 0;
            AnzPrt_SW = 0;
            AnzPrt_FCL = 0;
            AnzScn = 0;
            AnzFax = 0;
            AnzTotal = 0;

	        // The groups are appended in a fixed order: A3, FCL, 1CL, print black-and-white, print
	        // FCL, scan, fax, total. Each Anz value records how many parts its group added.
	        if (CntA3 != null && CntA3.Trim().Length > 0)
	        {
		        // The part count comes from Split, so empty parts count too: "AA,BB" gives 2, and
		        // "AA,BB," gives 3. The byte cast would wrap past 255 parts.
		        AnzA3	= (byte)CntA3.Split(new char[] {','}).Length;
                Frg    += CntA3;
	        }

	        if (CntCP_FCL != null && CntCP_FCL.Trim().Length > 0)
	        {
		        AnzCP_FCL = (byte)CntCP_FCL.Split(new char[] {','}).Length;
		        Frg += CntCP_FCL;
	        }

            if (CntCP_1CL != null && CntCP_1CL.Trim().Length > 0)
            {
                AnzCP_1CL = (byte)CntCP_1CL.Split(new char[] { ',' }).Length;
                Frg += CntCP_1CL;
            }

	        if (CntPrt_SW != null && CntPrt_SW.Trim().Length > 0)
	        {
		        AnzPrt_SW = (byte)CntPrt_SW.Split(new char[] {','}).Length;
		        Frg += CntPrt_SW;
	        }

	        if (CntPrt_FCL != null && CntPrt_FCL.Trim().Length > 0)
	        {
		        AnzPrt_FCL = (byte)CntPrt_FCL.Split(new char[] {','}).Length;
		        Frg += CntPrt_FCL;
	        }

	        if (CntScn != null && CntScn.Trim().Length > 0)
	        {
		        AnzScn	= (byte)CntScn.Split(new char[] {','}).Length;
		        Frg	   += CntScn;
	        }

	        if (CntFax != null && CntFax.Trim().Length > 0)
	        {
		        AnzFax	= (byte)CntFax.Split(new char[] {','}).Length;
		        Frg	   += CntFax;
	        }

	        if (CntTotal != null && CntTotal.Trim().Length > 0)
	        {
		        AnzTotal= (byte)CntTotal.Split(new char[] {','}).Length;
		        Frg    += CntTotal;
	        }
            
            // The commas only separate parts for counting; the packet body is the joined hex text.
            Frg = Frg.Replace(",", "");

            // If any configured counter text contains "canon", whatever its case, the whole body
            // is replaced by one fixed request. Only one total counter is then expected.
            if (Frg.ToLower().Contains("canon"))
            {
                Frg = "3010060C2B060102012B0A02010401010500";
                AnzA3 = 0;
                AnzCP_1CL = 0;
                AnzCP_FCL = 0;
                AnzPrt_SW = 0;
                AnzPrt_FCL = 0;
                AnzScn = 0;
                AnzFax = 0;
                AnzTotal = 1;
            }
            
	        // Works out the body length in bytes as four hex digits. For example, 36 hex
	        // characters give 18 bytes, which is "0012" and becomes the two length bytes 00 12 in
	        // front of the body.
	        int Len = (Frg.Length/2);
	        string LenStr		= Len.ToString("X4");
	        Frg					= (LenStr.Substring(0,2)) + (LenStr.Substring(2,2)) + Frg;
	        Frg					= "3082"	+ Frg;																		// 3 .. / 82 2 Byte Längenangabe folgt / XX Länge
	        // Two one-byte zero integers are placed in front of the counter list, one on this line
	        // and one on the next, each written as "020100".
	        Frg					= "0201"	+ "00"	+ Frg;
	        Frg					= "0201"	+ "00"													+ Frg;									//INT (length) + value (1 Byte: 00)

	        // Places No in front as a two-byte integer. For example, No = 1 gives "02020001".
	        Frg					= "0202"	+ No.ToString("X4").Substring(0,4)						+ Frg;
	        Len					= (Frg.Length/2);
	        LenStr				= Len.ToString("X4");
	        Frg					= (LenStr.Substring(0,2)) + (LenStr.Substring(2,2)) + Frg;
	        // A0 opens a context-specific constructed element, which SNMP uses for its request
	        // PDU. The 82 marks a two-byte length, which is taken from everything built so far.
	        Frg					= "A0" + "82"															+ Frg;
	        // An octet string of six bytes, given directly in hex.
	        Frg					= "0406"	+ "7075626C6963"											+ Frg;									// Klartext veröffentlicht
	        Frg					= "0201"	+ "00"													+ Frg;
	        // The outer length covers every byte built so far, and the outer SEQUENCE header goes
	        // in front of it, again with a two-byte length.
	        LenStr				= ((Frg.Length/2).ToString("X4"));
	        Frg					= LenStr.Substring(0,2) + LenStr.Substring(2,2)							+ Frg;
	        Frg					= "3082"+ Frg;

	        // Integer division drops a trailing odd hex character, so an odd-length text loses its
	        // last half byte.
	        Question			= new Byte[Frg.Length/2];
	        for (Len=0; Len<(Frg.Length/2); Len++)
	        {
		        try
		        {
			        // Each pair of hex characters becomes one byte. For example, "30" becomes
			        // 0x30.
			        Question[Len] = Convert.ToByte(Frg.Substring(Len*2, 2), 16);				
		        }
		        catch
		        {
			        // A pair that is not hex, such as one coming from a malformed Cnt string,
			        // becomes 0x00. The packet keeps its length rather than failing.
			        Question[Len] = 0x00;	// Error set 0
		        }
	        }
        }

    }
}

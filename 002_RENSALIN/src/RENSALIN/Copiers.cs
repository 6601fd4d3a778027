/*
 * Loads the program's configuration from an INI file and holds the resulting list of copiers
 * together with display, polling and price settings. The constructor reads the Clicks section for
 * global options and loads price lists from Clicks.xml in the same folder, or builds a one-entry
 * default. It then turns every other section into a CopierData, adds a matching snmpCopier to
 * CopierList, and adds any nonzero cbIP to DeviceCollection. Callers then look copiers up by IP or
 * number through the indexers, reorder them by number with Sort, or iterate a snapshot through the
 * enumerator, all of which read CopArr.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Drawing;
using System.Globalization;
using System.Collections;
using System.Windows.Forms;
using RENSALIN;

namespace RENSALIN
{
    public class Copiers : IEnumerable
    {
        /// <summary>
        /// The non-generic interface method forwards to the public GetEnumerator, so both paths
        /// enumerate the same kind of snapshot.
        /// </summary>
        IEnumerator IEnumerable.GetEnumerator()
        { return GetEnumerator();}

        /// <summary>
        /// Enumerates a snapshot taken with ToArray, so changes to CopArr after this call don't
        /// affect the enumeration. CopArr is empty when the constructor returned early.
        /// </summary>
        public CopiersEnum GetEnumerator()
        { return new CopiersEnum(CopArr.ToArray()); }


        /// <summary>
        /// Holds one entry per configuration section other than Clicks, in section order until Sort
        /// is called.
        /// </summary>
        public List<CopierData> CopArr = new List<CopierData>();
        /// <summary>
        /// Filled in step with CopArr during loading, one snmpCopier per copier built from its IP;
        /// Sort reorders CopArr only.
        /// </summary>
        public List<snmpCopier> CopierList = new List<snmpCopier>();
        public Devices DeviceCollection = new Devices();
        private Dictionary<IPAddress, String> ClicksBox_MACs = new Dictionary<IPAddress, String>();
        /// <summary>
        /// Stays null when the constructor returns early; otherwise it is set, either loaded from
        /// Clicks.xml or holding a single Default list.
        /// </summary>
        public PriceListsCollection prices = null;

        /// <summary>
        /// Linear search returning the first copier whose IP equals the given address, or null if
        /// none does; with duplicate IPs, later entries are unreachable through this indexer.
        /// </summary>
        public CopierData this[IPAddress ip]
        {
            get
            {
                if (CopArr == null)
                    return null;
                foreach (CopierData c in CopArr)
                {
                    if (c.IP.Equals(ip))
                        return c;
                }
                return null;
            }
        }

        /// <summary>
        /// Same linear search by number. Sections whose names are not valid UInt16 values all get
        /// 65535, so a lookup of 65535 returns only the first of them.
        /// </summary>
        public CopierData this[UInt16 no]
        {
            get
            {
                if (CopArr == null)
                    return null;
                foreach (CopierData c in CopArr)
                {
                    if (c.No == no)
                        return c;
                }
                return null;
            }
        }

        /// <summary>
        /// These initial values only survive when the constructor returns early; otherwise it
        /// overwrites each with the configured value or its own fallback.
        /// </summary>
        public uint MaxCopiersPerPage = 0;
        public uint MaxCopierLines = 9;
        public uint MaxCopierColumns = 2;
        public IPAddress DongleIP;
        public uint Interval;
        public uint NoUndoSteps = 100;
        public uint CopierTimeOut = 5;
        public bool UserWindow;
        public bool ShowResetButtons = true;
        public bool MaximizedStart;
        public bool AlwaysOnTop;
        public bool UseDataBase;
        public String ConfigDir = "";
        public bool CanonFastlockOnly = true;
        public string ResetCode = "";
        public decimal WindowPosX;
        public decimal WindowPosY;
        public decimal WindowWidth;
        public decimal WindowHeight;
        public bool CheckConnection = false;
        private UInt32 CopyNo;
        public string[] CanonPopUpMessage = null;

        public void Sort()
        {
            CopArr.Sort(CompareCopierData);
        }

        /// <summary>
        /// Orders by No ascending with null entries first. Equal numbers compare as 0, and
        /// List.Sort is not stable, so copiers sharing a number may swap places.
        /// </summary>
        private static int CompareCopierData(CopierData x, CopierData y)
        {
            if (x == null && y == null)
                return 0;
            if (x == null)
                return -1;
            if (y == null)
                return 1;
            if (x.No == y.No)
                return 0;
            else
                if (x.No < y.No)
                return -1;
                else
                    return 1;
        }

        /// <summary>
        /// Parses a window position or size setting after removing all spaces. A trailing percent
        /// sign yields a fraction: "50 %" becomes "50%", then 50 / 100 = 0.5, while "800" stays
        /// 800. Null, empty or unparsable text returns 0. decimal.TryParse uses the current
        /// culture, so the decimal separator follows the system settings.
        /// </summary>
        private decimal GetPosValue(string value)
        {
            if (!string.IsNullOrEmpty(value))
            {
                value = value.Trim().Replace(" ", "");
                decimal result;
                if (value.EndsWith("%"))
                {
                    if (decimal.TryParse(value.Substring(0, value.Length - 1), out result))
                        return result / (decimal)100;
                }
                else
                    if (decimal.TryParse(value, out result))
                        return result;
            }
            return 0;
        }
        
        /// <summary>
        /// If the file is missing, the constructor returns before anything is set. Fields keep
        /// their initializers and CopArr stays empty.
        /// </summary>
        public Copiers(string FileName)
        {
            IniClass Clcs_ini;

            if (!File.Exists(FileName))
                return;

            Clcs_ini = new IniClass(FileName);

            // Only reached when the file exists. An empty Filename from IniClass is treated as no
            // configuration: it shows an error box and leaves all settings at their defaults.
            if (Clcs_ini.Filename.Length == 0)
            {
                MessageBox.Show("Es konnte Konfigurations-Datei gefunden werden. Bitte erst mit dem Clicks-Manager die Kopierer einrichten.",
                    "Keine Konfiguration gefunden", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }

            string Value;

            // The trailing backslash lets the file names below be appended directly.
            ConfigDir = Path.GetDirectoryName(FileName) +  "\\";

            if (File.Exists(ConfigDir + "Clicks.xml"))
            {
                prices = new PriceListsCollection();
                prices.LoadFromFile(ConfigDir + "Clicks.xml");

                int pl = prices.PriceLists.Count;
            }
            else
            {
                // Without Clicks.xml a single list named Default is built and its first entry gets
                // copy_sw_a4 = 0.05; the count check handles both an empty list and one that
                // already has an entry.
                prices = new PriceListsCollection();
                prices.PriceLists.Add(new PriceListObject("Default"));
                if (prices["Default"].Prices.Count == 0)
                    prices["Default"].Add(1, new decimal[] { (decimal)0.05 });
                else
                    prices["Default"].Prices[0].copy_sw_a4 = (decimal)0.05;
            }

            // The popup text array is created only when CanonPopUp1 holds non-whitespace text. The
            // three further keys then fill the remaining slots, with absent ones stored as empty
            // strings.
            Value = Clcs_ini.GetIniValue("Clicks", "CanonPopUp1");
            if ((Value != null) && (Value.Trim().Length > 0))
            {
                CanonPopUpMessage = new string[4];
                CanonPopUpMessage[0] = Value;
                Value = Clcs_ini.GetIniValue("Clicks", "CanonPopUp2");
                CanonPopUpMessage[1] = (Value == null ? "" : Value);
                Value = Clcs_ini.GetIniValue("Clicks", "CanonPopUp3");
                CanonPopUpMessage[2] = (Value == null ? "" : Value);
                Value = Clcs_ini.GetIniValue("Clicks", "CanonPopUp4");
                CanonPopUpMessage[3] = (Value == null ? "" : Value);
            }

            // Only "1" or "true", in any case and with surrounding spaces, clears
            // CanonFastlockOnly. Any other present value sets it, and an absent key keeps the
            // initial true.
            Value = Clcs_ini.GetIniValue("Clicks", "CanonAllowRuiLock");
            if (Value != null)
            {
                Value = Value.Trim().ToLower();
                CanonFastlockOnly = !((Value == "1")||(Value == "true"));
            }

            ResetCode = Clcs_ini.GetIniValue("Clicks", "ResetCode");


            // Prefixing "0" turns a missing or empty value into "0" and leaves digits unchanged,
            // e.g. "12" becomes "012" and converts to 12. A result below 2 falls back to 10.
            MaxCopiersPerPage = Convert.ToUInt32("0" + Clcs_ini.GetIniValue("Clicks", "CopiersPerPage"));
            if (MaxCopiersPerPage < 2)
                MaxCopiersPerPage = 10;

            MaxCopierLines = Convert.ToUInt32("0" + Clcs_ini.GetIniValue("Clicks", "MaxCopierLines"));
            if (MaxCopierLines < 1)
                MaxCopierLines = 9;

            MaxCopierColumns = Convert.ToUInt32("0" + Clcs_ini.GetIniValue("Clicks", "MaxCopierColumns"));
            // A value of 0 falls back to 15 here, not to the field's initial 2.
            if (MaxCopierColumns < 1)
                MaxCopierColumns = 15;

            // If parsing the Dongle-IP text throws, the address becomes 0.0.0.0.
            try
            {
                DongleIP = Tools.ParseIP(Clcs_ini.GetIniValue("Clicks", "Dongle-IP"));
            }
            catch
            {
                DongleIP = new IPAddress(0);
            }

            // Enforces a floor of 300: a missing value or 120 both give 300, while 1000 is kept.
            Interval = Convert.ToUInt32("0" + Clcs_ini.GetIniValue("Clicks", "Interval"));
            if (Interval < 300)
                Interval = 300;

            // An absent or blank CopierTimeOut keeps the initial 5.
            Value = Clcs_ini.GetIniValue("Clicks", "CopierTimeOut");
            if ((Value != null)&&(Value.Trim().Length > 0))
                CopierTimeOut = Convert.ToUInt32("0" + Clcs_ini.GetIniValue("Clicks", "CopierTimeOut"));

            WindowPosX = GetPosValue(Clcs_ini.GetIniValue("Clicks", "PosX"));
            WindowPosY = GetPosValue(Clcs_ini.GetIniValue("Clicks", "PosY"));
            WindowWidth = GetPosValue(Clcs_ini.GetIniValue("Clicks", "Width"));
            WindowHeight = GetPosValue(Clcs_ini.GetIniValue("Clicks", "Height"));
            MaximizedStart = Clcs_ini.GetIniBool("Clicks", "MaximizedStart", false);
            UseDataBase = Clcs_ini.GetIniBool("Clicks", "UseDataBase", false);
            CheckConnection = Clcs_ini.GetIniBool("Clicks", "CheckConnection", false);
            AlwaysOnTop = Clcs_ini.GetIniBool("Clicks", "AlwaysOnTop", false);
            UserWindow = Clcs_ini.GetIniBool("Clicks", "UserWindow", false);
            // Each call passes false as its fallback, including ShowResetButtons, whose field
            // starts as true.
            ShowResetButtons = Clcs_ini.GetIniBool("Clicks", "ShowResetButtons", false);

            String[] Sections = null;

            // CopArr is replaced before the null check, so an INI without sections still leaves an
            // empty list.
            Clcs_ini.GetSections(ref Sections);
            CopArr = new List<CopierData>();
            if (Sections == null)
                return;

            ArrayList sa = new System.Collections.ArrayList();
            sa.InsertRange(0, Sections);
            // ArrayList.Remove drops only the first exact, case-sensitive match of "Clicks"; every
            // other section becomes a copier.
            sa.Remove("Clicks");

            uint u;

            for (int i = 0; i < sa.Count; i++)
            {
                // The copier is added before its fields are read, so it stays in CopArr with
                // fallback values even when individual keys fail.
                CopierData c = new CopierData();

                CopArr.Add(c);
                try
                {
                    // The section name is the copier number; names that are not whole numbers from
                    // 0 to 65535 map to 65535.
                    c.No = Convert.ToUInt16(sa[i]);
                }
                catch 
                {
                    c.No = 65535;
                }
                // Color is read as hex without a prefix, and OR-ing in 0xFF000000 makes it fully
                // opaque: "FF8000" gives 0xFFFF8000. Unparsable text leaves BackColor unchanged.
                if (uint.TryParse(Clcs_ini.GetIniValue((string)sa[i], "Color"),
                    NumberStyles.HexNumber, NumberFormatInfo.CurrentInfo, out u))
                    c.BackColor = Color.FromArgb((int)(u | 0xFF000000));
                // Each try/catch below supplies a fallback if the lookup or conversion throws. For
                // Info and Model, the fallback numbers copiers from 1 by their section position.
                try
                {
                    c.Info = Clcs_ini.GetIniValue((string)sa[i], "Info");
                }
                catch
                {
                    c.Info = "Kopierer " + ((byte)(i + 1)).ToString();
                }
                try
                {
                    // Convert.ToByte of null returns 0 without throwing, so only malformed or
                    // out-of-range text reaches the fallback 1.
                    c.cbIF = Convert.ToByte(Clcs_ini.GetIniValue((string)sa[i], "cbIF"));
                }
                catch
                {
                    c.cbIF = 1;
                }
                try
                {
                    c.cbIF2 = Convert.ToByte(Clcs_ini.GetIniValue((string)sa[i], "cbIF2"));
                }
                catch
                {
                    c.cbIF2 = 1;
                }
                try
                {
                    c.cbIP = Tools.ParseIP(Clcs_ini.GetIniValue((string)sa[i], "cbIP"));
                }
                catch
                {
                    c.cbIP = new IPAddress(0);
                }
                c.SNMP = Clcs_ini.GetIniBool((string)sa[i], "SNMP", true);
                c.PlusView = Clcs_ini.GetIniBool((string)sa[i], "PLUSVIEW", false);
                // Convert.ToByte maps true to 1 and false to 0.
                c.AltViewPos = Convert.ToByte(c.PlusView);
                try
                {
                    c.Model = Clcs_ini.GetIniValue((string)sa[i], "Model");
                }
                catch
                {
                    c.Model = "Modell " + ((byte)(i+1)).ToString();
                }
                try
                {
                    c.PcAdminName = Clcs_ini.GetIniValue((string)sa[i], "PcAdminName");
                }
                catch
                {
                    c.PcAdminName = "";
                }
                try
                {
                    c.Group = Clcs_ini.GetIniValue((string)sa[i], "Group");
                }
                catch
                {
                    c.Group = "";
                }
                try
                {
                    c.Pricelist = Clcs_ini.GetIniValue((string)sa[i], "PRICELIST");
                }
                catch
                {
                    c.Pricelist = "";
                }
                try
                {
                    c.Pricelist2 = Clcs_ini.GetIniValue((string)sa[i], "PRICELIST2");
                }
                catch
                {
                    c.Pricelist2 = "";
                }
                try
                {
                    Value = Clcs_ini.GetIniValue((string)sa[i], "DEVICETYPE");
                }
                catch
                {
                    Value = "";
                }
                // An empty string is passed when reading DEVICETYPE throws.
                c.DeviceType = CopierData.GetDeviceTyp(Value);
                try
                {
                    c.IP = Tools.ParseIP(Clcs_ini.GetIniValue((string)sa[i], "IP"));
                }
                catch
                {
                    c.IP = new IPAddress(0);
                }
                try
                {
                    // Counter settings are normalised by trimming and by removing inner spaces and
                    // trailing commas: " 1, 2 ,3,," becomes "1,2,3". If the value is null, Trim
                    // throws and the catch stores an empty string.
                    c.CntTotal = Clcs_ini.GetIniValue((string)sa[i], "CNT-TOTAL").Trim().Replace(" ", "").TrimEnd(new char[] { ',' });
                }
                catch
                {
                    c.CntTotal = "";
                }
                try
                {
                    c.CntA3 = Clcs_ini.GetIniValue((string)sa[i], "CNT-A3").Trim().Replace(" ", "").TrimEnd(new char[] { ',' });
                }
                catch
                {
                    c.CntA3 = "";
                }
                try
                {
                    c.CntCP_1CL = Clcs_ini.GetIniValue((string)sa[i], "CNT-CP-1CL").Trim().Replace(" ", "").TrimEnd(new char[] { ',' });
                }
                catch
                {
                    c.CntCP_1CL = "";
                    c.AnzA3 = 0;
                }
                try
                {
                    c.CntCP_FCL = Clcs_ini.GetIniValue((string)sa[i], "CNT-CP-FCL").Trim().Replace(" ", "").TrimEnd(new char[] { ',' });
                }
                catch
                {
                    c.CntCP_FCL = "";
                    c.AnzCP_FCL = 0;
                }
                try
                {
                    c.CntPrt_SW = Clcs_ini.GetIniValue((string)sa[i], "CNT-PRT-SW").Trim().Replace(" ", "").TrimEnd(new char[] { ',' });
                }
                catch
                {
                    c.CntPrt_SW = "";
                    c.AnzPrt_SW = 0;
                }
                try
                {
                    c.CntPrt_FCL = Clcs_ini.GetIniValue((string)sa[i], "CNT-PRT-FCL").Trim().Replace(" ", "").TrimEnd(new char[] { ',' });
                }
                catch
                {
                    c.CntPrt_FCL = "";
                    c.AnzPrt_FCL = 0;
                }
                try
                {
                    c.CntScn = Clcs_ini.GetIniValue((string)sa[i], "CNT-SCN").Trim().Replace(" ", "").TrimEnd(new char[] { ',' });
                }
                catch
                {
                    c.CntScn = "";
                    c.AnzScn = 0;
                }
                try
                {
                    c.CntScn2 = Clcs_ini.GetIniValue((string)sa[i], "CNT-SCN2").Trim().Replace(" ", "").TrimEnd(new char[] { ',' });
                }
                catch
                {
                    c.CntScn2 = "";
                    c.AnzScn2 = 0;
                }
                try
                {
                    c.CntFax = Clcs_ini.GetIniValue((string)sa[i], "CNT-FAX").Trim().Replace(" ", "").TrimEnd(new char[] { ',' });
                }
                catch
                {
                    c.CntFax = "";
                    c.AnzFax = 0;
                }
                try
                {
                    // Convert.ToUInt32 of null returns 0; malformed text also ends as 0 through
                    // the catch.
                    c.CntTO = Convert.ToUInt32(Clcs_ini.GetIniValue((string)sa[i], "CNT-TO"));
                }
                catch
                {
                    c.CntTO = 0;
                }
                c.bColor = Clcs_ini.GetIniBool((string)sa[i], "ShowAsColor", true);
                c.CntDblClk = Clcs_ini.GetIniBool((string)sa[i], "CNT-DBLCLK", true);
                c.CntDblClkA3 = Clcs_ini.GetIniBool((string)sa[i], "CNT-DBLCLKA3", false);
                c.CntSepA3 = Clcs_ini.GetIniBool((string)sa[i], "CNT-SEP-A3", true);
                c.Equ_Prt_Cp = Clcs_ini.GetIniBool((string)sa[i], "EQU-PRT-CP", true);
                c.Equ_1CL_SW = Clcs_ini.GetIniBool((string)sa[i], "EQU-1CL-SW", true);
                c.PC = Clcs_ini.GetIniBool((string)sa[i], "PC", false);
                c.Eco = Clcs_ini.GetIniBool((string)sa[i], "Eco", false);

                // Called only after all of the copier's fields above are assigned.
                c.CreateQuestion();
                
                {
                    snmpCopier snmp_copier = new snmpCopier(c.IP);
                    CopierList.Add(snmp_copier);
                    // The zero address, which is also the fallback for an unparsable cbIP, is
                    // excluded, so only configured cbIP addresses reach DeviceCollection.
                    if ((c.cbIP != null)&&(!c.cbIP.Equals(IPAddress.Parse("0.0.0.0"))))
                        DeviceCollection.AddDevice(c.cbIP, "");
                }
            }

            CopyNo = (uint)CopArr.Count;
        }
    }
}

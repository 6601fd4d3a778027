using System;
using System.Timers;
using System.Collections.Generic;
using System.Net;
using System.Net.NetworkInformation;

namespace RENSALIN
{
    /// <summary>
    /// Class for managing devices resp. checking for SNMP-enabled units
    /// </summary>
    public class snmpCopier
    {
        public enum SNMP_DeviceStatus
        {
            Unknown = 1,
            Running,
            Warning,
            Testing,
            Down
        }
        public enum SNMP_PrinterStatus
        {
            Other = 1,
            Unknown,
            Idle,
            Printing,
            Warmup
        }
        public enum SNMP_PrinterDetectedErrorState
        {
            lowPaper = 1,
            noPaper = 2,
            lowToner = 4,
            noToner = 8,
            doorOpen = 16,
            jammed = 32,
            offline = 64,
            serviceRequested = 128,
            inputTrayMissing = 256,
            outputTrayMissing = 512,
            markerSupplyMissing = 1024,
            outputNearFull = 2048,
            outputFull = 4096,
            inputTrayEmpty = 8192,
            overduePreventMaint = 16384
        }

        private enum PingMarker
        {
            Instantiated = 12345,
            IPchanged = 45678,
            Cyclical = 54321
        }

        private class PingData
        {
            public System.Net.IPAddress IP;
            public PingMarker Mark;
            public PingData(System.Net.IPAddress ip, PingMarker mark)
            {
                IP = ip;
                Mark = mark;
            }
        }

        #region "delegates"
        /// <summary>
        /// Delegate to store the Event-trigger for a counter change
        /// </summary>
        /// <param name="sender">Object, that is the sender of the event - should be a snmpCopier object</param>
        /// <param name="e">...the (empty) EventArgs</param>
        public delegate void OnCounterChangedDelegate(object sender, CounterChangedEventArgs e);

        /// <summary>
        /// Delegate to store the Event-trigger for a consumable status change
        /// </summary>
        /// <param name="sender">Object, that is the sender of the event - should be a snmpCopier object</param>
        /// <param name="e">...the StatusEventArgs with Paper, Toner and Cover status information</param>
        public delegate void OnStatusChangedDelegate(object sender, StatusChangedEventArgs e);

        /// <summary>
        /// Delegate to store the Event-trigger for a consumable low warning
        /// </summary>
        /// <param name="sender">Object, that is the sender of the event - should be a snmpCopier object</param>
        /// <param name="e">...the ConsumableLowEventArgs with the new status of the consumables</param>
        public delegate void ConsumableLowEventDelegate(object sender, ConsumableLowEventArgs e);

        /// <summary>
        /// Delegate to store the event for a opened cover
        /// </summary>
        /// <param name="sender">Object, that is the sender of the event - should be a snmpCopier object</param>
        /// <param name="e">...the CoverEventArgs with the name of the cover that has been closed</param>
        public delegate void CoverEventDelegate(snmpCopier sender, CoverEventArgs e);

        /// <summary>
        /// Delegate to store the event for a finished initialization of a new snmpCopier-object
        /// </summary>
        /// <param name="sender">Object, that is the sender of the event - should be a snmpCopier object</param>
        public delegate void InitialisationFinishedEventDelegate(snmpCopier sender);

        /// <summary>
        /// Delegate to store the event for a finished request for the device-unit consumables
        /// </summary>
        /// <param name="sender">Object, that is the sender of the event - should be a snmpCopier object</param>
        public delegate void ConsumableStatesFinishedEventDelegate(snmpCopier sender);
        #endregion

        #region "class-argument-headers"
        /// <summary>
        /// Class for storing arguments for Counter events
        /// </summary>
        public class CounterChangedEventArgs : EventArgs
        {
            /// <summary>
            /// No implementation yet to parse values and stuff
            /// </summary>
            public CounterChangedEventArgs()
            {
            }
        }

        public class PrinterStatus
        {
            public SNMP_PrinterStatus printerStatus = 0;
            public SNMP_DeviceStatus deviceStatus = 0;
            public SNMP_PrinterDetectedErrorState printerDetectedErrorState = 0;
            
            public PrinterStatus(SNMP_PrinterStatus printerstatus, SNMP_DeviceStatus devicestatus, SNMP_PrinterDetectedErrorState printerdetectederrorstate)
            {
                printerStatus = printerstatus;
                deviceStatus = devicestatus;
                printerDetectedErrorState = printerdetectederrorstate;
            }
        }

        /// <summary>
        /// Class for storing arguments for status events
        /// </summary>
        public class StatusChangedEventArgs : EventArgs
        {
            private PrinterStatus printerState;
            public StatusChangedEventArgs(PrinterStatus printerstate)
            {
                printerState = printerstate;
            }
        }

        /// <summary>
        /// Class for storing arguments for consumable low events
        /// </summary>
        public class ConsumableLowEventArgs : EventArgs
        { }

        /// <summary>
        /// Class for storing arguments for cover events
        /// </summary>
        public class CoverEventArgs : EventArgs
        {
            /// <summary>
            /// the name of the cover - I use a nearing to english language to describe
            /// </summary>
            public string CoverName;
            public bool CoverOpen;

            /// <summary>
            /// only new instances possible
            /// </summary>
            /// <param name="covername"></param>
            /// <param name="coveropen"></param>
            public CoverEventArgs(string covername, bool coveropen)
            {
                this.CoverName = covername;
                this.CoverOpen = coveropen;
            }
        }
        #endregion

        #region "pageCounter methods"
        /// <summary>
        /// TimerTrigger method included above
        /// </summary>
        /// <param name="source">the timer that started the event - have no use according</param>
        /// <param name="e">ElapsedEventArgs, the time the event was triggered</param>
        private void tCounter_Elapsed(object source, ElapsedEventArgs e)
        {
            (source as System.Timers.Timer).Stop();
            RequestCounter();
            RequestState();
            (source as System.Timers.Timer).Start();
        }
        private static readonly string[] _counternames = new string[] { "CNT-TOTAL", "CNT-A3", "CNT-CP-1CL", "CNT-CP-FCL", "CNT-PRT-SW", "CNT-PRT-FCL", "CNT-SCN" };
        private const int Range = 30;
        private Timer tCounter = new Timer(500); //<-- use this to periodically check the printer counter 
        private Dictionary<string, int> lstAns = new Dictionary<string, int>();
        private const int CounterIntervalMin = 300;
        private const int CounterIntervalMax = 300;
        public bool CntDblClk = true;
        public bool CntSepA3 = true;

        private const int SNMPCOUNTERREQUESTID = 12345;
        private const int SNMPSTATEREQUESTID = 55555;
        private const string _CNT_TOTAL = "CNT-TOTAL";
        private const string _CNT_A3 = "CNT-A3";
        private const string _CNT_CP_1CL = "CNT-CP-1CL";
        private const string _CNT_CP_FCL = "CNT-CP-FCL";
        private const string _CNT_PRT_SW = "CNT-PRT-SW";
        private const string _CNT_PRT_FCL = "CNT-PRT-FCL";
        private const string _CNT_SCN = "CNT-SCN";

        private CntOIDTyp[] CntTypeArray = new CntOIDTyp[]
            {CntOIDTyp.A3,CntOIDTyp.cp1Cl,CntOIDTyp.cpFCl,CntOIDTyp.prtSW,CntOIDTyp.prtFCl,CntOIDTyp.Scn
            ,CntOIDTyp.Total,CntOIDTyp.Fax};
        private enum CntOIDTyp { Total, A3, cp1Cl, cpFCl, prtSW, prtFCl, Scn, Fax, TO };
        private Dictionary<CntOIDTyp, SNMPValue[]> _dicCntOID = new Dictionary<CntOIDTyp, SNMPValue[]>();
        const string _TOTAL = "Total";
        const string _SW = "SW";
        const string _FARBE = "Farbe";

        //=========================================================
        //request SNMP-Counter
        //=========================================================
        /// <summary>
        /// The trigger-event
        /// </summary>
        public event OnCounterChangedDelegate OnCounterChanged;

        /// <summary>
        /// Raised after a device state answer has been evaluated
        /// </summary>
        public event OnStatusChangedDelegate OnStatusChanged;

        /// <summary>
        /// Raised when a consumable runs low
        /// </summary>
        public event ConsumableLowEventDelegate OnConsumableLow;

        /// <summary>
        /// Raised when a cover has been opened
        /// </summary>
        public event CoverEventDelegate OnCoverOpened;

        /// <summary>
        /// Raised when a cover has been closed
        /// </summary>
        public event CoverEventDelegate OnCoverClosed;

        /// <summary>
        /// Gets or Sets the interval the devices Counter is refreshed
        /// </summary>
        public int CounterInterval
        {
            get
            {
                // A stopped timer reads as 0, which is the value the setter takes to stop it. That
                // is how SetCounterConfig restores the previous state.
                if (!tCounter.Enabled) return 0;
                return Convert.ToInt32(tCounter.Interval);
            }
            set
            {
                // The accepted range is 100 to 10000 ms, and 0 stops the timer. The exception text
                // quotes the CounterIntervalMin and CounterIntervalMax constants, not these
                // limits.
                if (value >= 100 && value <= 10000)
                {
                    tCounter.Interval = value;
                    tCounter.Enabled = true;
                }
                else if (value == 0)
                {
                    tCounter.Enabled = false;
                }
                else throw new ArgumentOutOfRangeException("CounterInterval", "Must be in the range " + CounterIntervalMin + ".." + CounterIntervalMax);
            }
        }

        /// <summary>
        /// Refreshes your counters
        /// </summary>
        public void RefreshCounters()
        {
            SNMPMessage mess = new SNMPMessage();
        }

        public Counters PageCounters = new Counters();

        /// <summary>
        /// Prepares and sends the device state query package
        /// </summary>
        public void RequestState()
        {
            SNMPMessage message = new SNMPMessage();
            message.RequestId = SNMPSTATEREQUESTID;
            message.Command = ASN_PDU.SNMP_GetNextRequest;
            // GetNext is used on table column OIDs, so the answer holds the first row of each
            // column.
            message.Values.Add(new SNMPValue(SNMP_OIDs.OID_hrDeviceStatus));
            message.Values.Add(new SNMPValue(SNMP_OIDs.OID_hrPrinterStatus));
            message.Values.Add(new SNMPValue(SNMP_OIDs.OID_hrPrinterDetectedErrorState));
            SendPacket(message.Binary);
        }

        /// <summary>
        /// Evaluates the device state answer and stores it in PrinterStatusInfo
        /// </summary>
        /// <param name="packet">for parsing values from snmp response</param>
        public void EvaluateStateAnswer(SNMPMessage packet)
        {
            try
            {
                // The order of the values follows the OIDs added in RequestState: device status,
                // printer status, then error state. Any parse failure is swallowed and the last
                // known state is kept. The error state is an OCTET STRING of bits: bit n, counted
                // from the high bit of the first octet, is the flag 1<<n.
                SNMP_PrinterStatus printerStatus = (SNMP_PrinterStatus)packet.Values[1].Value.ToInteger();
                SNMP_DeviceStatus deviceStatus = (SNMP_DeviceStatus)packet.Values[0].Value.ToInteger();
                byte[] errorBits = packet.Values[2].Value.Value;
                int errorFlags = 0;
                for (int n = 0; n < Math.Min(errorBits.Length, 4) * 8; n++)
                    if ((errorBits[n / 8] & (0x80 >> (n % 8))) != 0) errorFlags |= 1 << n;
                SNMP_PrinterDetectedErrorState errorState = (SNMP_PrinterDetectedErrorState)errorFlags;

                if (PrinterStatusInfo == null)
                {
                    PrinterStatusInfo = new PrinterStatus(printerStatus, deviceStatus, errorState);
                }
                else if (PrinterStatusInfo.printerStatus != printerStatus
                    || PrinterStatusInfo.deviceStatus != deviceStatus
                    || PrinterStatusInfo.printerDetectedErrorState != errorState)
                {
                    PrinterStatusInfo.printerStatus = printerStatus;
                    PrinterStatusInfo.deviceStatus = deviceStatus;
                    PrinterStatusInfo.printerDetectedErrorState = errorState;
                }

                // This is raised after every evaluated answer, whether or not the state has
                // changed.
                if (OnStatusChanged != null)
                    OnStatusChanged(this, new StatusChangedEventArgs(PrinterStatusInfo));
            }
            catch
            {
            }
        }

        /// <summary>
        /// Prepares the counter query package
        /// </summary>
        public void RequestCounter()
        {
            SendPacket(GetCounterMessage(SNMPCOUNTERREQUESTID).Binary);
        }

        /// <summary>
        /// eValuates the counter packages results
        /// and increases the counter of the respective instance and file if needed
        /// </summary>
        /// <param name="packet">for parsing values from snmp response</param>
        public void EvaluateCounterAnswer(SNMPMessage packet)
        {
            // A NULL value in any varbind means that answer is incomplete. It is dropped without
            // touching the stored baseline.
            foreach (SNMPValue item in packet.Values)
            {
                if (item.Value.Type == ASN_PDU.NULL) return;
            }
            // The first answer, or one whose OID count differs from the stored set, only becomes
            // the new baseline. Deltas need two matching readings, so nothing is counted on this
            // call.
            if (lstAns.Count != packet.Values.Count)
            {
                lstAns.Clear();
                foreach (SNMPValue item in packet.Values)
                {
                    lstAns.Add(item.OID.Text, item.Value.ToInteger());
                }
                return;
            }
            Dictionary<string, int> dicDiff = new Dictionary<string, int>();
            // An OID that is missing from the baseline makes the indexer throw. The baseline is
            // then cleared, and the next answer starts a fresh one.
            try
            {
                foreach (SNMPValue item in packet.Values)
                {
                    dicDiff.Add(item.OID.Text, item.Value.ToInteger() - lstAns[item.OID.Text]);
                }
            }
            catch
            {
                lstAns.Clear();
                return;
            }
            Dictionary<CntOIDTyp, int> dicCnt = new Dictionary<CntOIDTyp, int>();
            // Each counter type adds up the deltas of all the OIDs configured for it, so one type
            // can be the sum of several device counters.
            foreach (CntOIDTyp cntt in CntTypeArray)
            {
                dicCnt.Add(cntt, 0);
                if (_dicCntOID.ContainsKey(cntt))
                {
                    foreach (SNMPValue valu in _dicCntOID[cntt])
                    {
                        dicCnt[cntt] += dicDiff[valu.OID.Text];
                    }
                }
            }
            // When Total, scan and fax have not moved, the baseline is left alone, so small deltas
            // in other counters carry over until the next real change.
            if (dicCnt[CntOIDTyp.Total] == 0
                && dicCnt[CntOIDTyp.Scn] == 0
                && dicCnt[CntOIDTyp.Fax] == 0
                ) return;

            // The baseline moves forward only here, after a change has been confirmed. The page
            // counts built below always come from the difference to the last confirmed reading.
            foreach (SNMPValue item in packet.Values)
            {
                lstAns[item.OID.Text] = item.Value.ToInteger();
            }

            Counters cnt = new Counters();
            // With CntDblClk set, one A3 sheet counts as two clicks on the click counters. The
            // splitting below relies on that.
            int iMultiClic = (CntDblClk) ? 2 : 1;

            //ungewollter FarbCopy_A3
            if (dicCnt[CntOIDTyp.prtFCl] > 0)
            {
                // Takes as many A3 sheets as this counter's clicks can cover. With CntDblClk on,
                // an A3 sheet counts as two clicks, so 10 clicks and an A3 delta of 3 give min(3,
                // 10/2) = 3 A3 pages, leaving 4 clicks for A4.
                uint val = (uint)Math.Min((long)dicCnt[CntOIDTyp.A3], (long)(uint)(dicCnt[CntOIDTyp.prtFCl] / iMultiClic));

                cnt.Prints.A3_Color += val;
                // The A3 pages found here take their clicks out of Total, so the clicks left in
                // Total at the end end up as black-and-white A4 copies. Math.Max keeps each
                // remainder at zero or above.
                dicCnt[CntOIDTyp.Total] = Math.Max(0,
                    (int)(dicCnt[CntOIDTyp.Total] - (val * iMultiClic)));
                dicCnt[CntOIDTyp.A3] = Math.Max(0, (int)(dicCnt[CntOIDTyp.A3] - val));
                dicCnt[CntOIDTyp.prtFCl] = Math.Max(0, (int)(dicCnt[CntOIDTyp.prtFCl] - (val * iMultiClic)));

                // The clicks left in this counter after the A3 share are counted as A4 pages, one
                // click each.
                cnt.Prints.A4_Color += (uint)dicCnt[CntOIDTyp.prtFCl];
                dicCnt[CntOIDTyp.Total] = Math.Max(0, dicCnt[CntOIDTyp.Total] - dicCnt[CntOIDTyp.prtFCl]);
            }

            //ungewollter SW_A3
            if (dicCnt[CntOIDTyp.prtSW] > 0)
            {
                uint val = (uint)Math.Min((long)dicCnt[CntOIDTyp.A3], (long)(uint)(dicCnt[CntOIDTyp.prtSW] / iMultiClic));

                cnt.Prints.A3_sw += val;
                dicCnt[CntOIDTyp.Total] = Math.Max(0, (int)(dicCnt[CntOIDTyp.Total] - (val * iMultiClic)));
                dicCnt[CntOIDTyp.A3] = Math.Max(0, (int)(dicCnt[CntOIDTyp.A3] - val));
                dicCnt[CntOIDTyp.prtSW] = Math.Max(0, (int)(dicCnt[CntOIDTyp.prtSW] - (val * iMultiClic)));

                cnt.Prints.A4_sw += (uint)dicCnt[CntOIDTyp.prtSW];
                dicCnt[CntOIDTyp.Total] = Math.Max(0, dicCnt[CntOIDTyp.Total] - dicCnt[CntOIDTyp.prtSW]);
            }

            //gewollter FarbCopy
            //gewollter FarbCopy_A3
            if (dicCnt[CntOIDTyp.cpFCl] > 0)
            {
                uint val = (uint)Math.Min((long)dicCnt[CntOIDTyp.A3], (long)(uint)(dicCnt[CntOIDTyp.cpFCl] / iMultiClic));

                cnt.Copies.A3_Color += val;
                dicCnt[CntOIDTyp.Total] = Math.Max(0,
                    (int)(dicCnt[CntOIDTyp.Total] - (val * iMultiClic)));
                dicCnt[CntOIDTyp.A3] = Math.Max(0, (int)(dicCnt[CntOIDTyp.A3] - val));
                dicCnt[CntOIDTyp.cpFCl] = Math.Max(0, (int)(dicCnt[CntOIDTyp.cpFCl] - (val * iMultiClic)));

                cnt.Copies.A4_Color += (uint)dicCnt[CntOIDTyp.cpFCl];
                dicCnt[CntOIDTyp.Total] = Math.Max(0, dicCnt[CntOIDTyp.Total] - dicCnt[CntOIDTyp.cpFCl]);
            }

            //gewollter 1C Copy_A3
            if (dicCnt[CntOIDTyp.cp1Cl] > 0)
            {
                uint val = (uint)Math.Min((long)dicCnt[CntOIDTyp.A3], (long)(uint)(dicCnt[CntOIDTyp.cp1Cl] / iMultiClic));

                cnt.Copies.A3_1C += val;
                dicCnt[CntOIDTyp.Total] = Math.Max(0,
                    (int)(dicCnt[CntOIDTyp.Total] - (val * iMultiClic)));
                dicCnt[CntOIDTyp.A3] = Math.Max(0, (int)(dicCnt[CntOIDTyp.A3] - val));
                dicCnt[CntOIDTyp.cp1Cl] = Math.Max(0, (int)(dicCnt[CntOIDTyp.cp1Cl] - (val * iMultiClic)));

                cnt.Copies.A4_1C += (uint)dicCnt[CntOIDTyp.cp1Cl];
                dicCnt[CntOIDTyp.Total] = Math.Max(0, dicCnt[CntOIDTyp.Total] - dicCnt[CntOIDTyp.cp1Cl]);
            }

            //gewollter SW-Copy_A3 + rest SW-Copy
            cnt.Copies.A3_sw += (uint)dicCnt[CntOIDTyp.A3];
            // For example, with Total 12, A3 2 and double clicks on, this books 2 A3 copies and 12
            // - 4 = 8 A4 copies.
            dicCnt[CntOIDTyp.Total] = Math.Max(0, dicCnt[CntOIDTyp.Total] - dicCnt[CntOIDTyp.A3] * iMultiClic);
            cnt.Copies.A4_sw += (uint)dicCnt[CntOIDTyp.Total];

            //Scans and Faxes should not be devided
            cnt.Scans += (uint)dicCnt[CntOIDTyp.Scn];
            cnt.Faxes += (uint)dicCnt[CntOIDTyp.Fax];

            // With CntSepA3 off, every A3 page is booked as two A4 pages, so 3 A3 colour copies
            // become 6 A4 colour copies.
            if (!CntSepA3)
            {
                cnt.Copies.A4_sw += 2 * cnt.Copies.A3_sw;  cnt.Copies.A3_sw = 0;
                cnt.Copies.A4_1C += 2 * cnt.Copies.A3_1C; cnt.Copies.A3_1C = 0;
                cnt.Copies.A4_Color += 2 * cnt.Copies.A3_Color; cnt.Copies.A3_Color = 0;

                cnt.Prints.A4_sw += 2 * cnt.Prints.A3_sw; cnt.Prints.A3_sw = 0;
                cnt.Prints.A4_Color += 2 * cnt.Prints.A3_Color; cnt.Prints.A3_Color = 0;
            }
            // This comes after the A3 folding, so a delta that splits into no pages at all raises
            // no event.
            if (cnt.TotalPages == 0) return;
            PageCounters += cnt;

            if (OnCounterChanged != null)
                OnCounterChanged(this, new CounterChangedEventArgs());
        }

        //=========================================================
        //request SNMP-Counter for the printer
        //=========================================================

        public void SetCounterConfig(Dictionary<string, string> ini_area)
        {
            List<string> li = new List<string>();
            foreach (KeyValuePair<string, string> kvp in ini_area) li.Add(kvp.Key + "=" + kvp.Value);
            SetCounterConfig(li.ToArray());
        }

        public void SetCounterConfig(params string[] configlines)
        {
            // The counter timer is stopped while the OID table is rebuilt, so a poll cannot run
            // against a half-built table. The previous interval is put back at the end, and an
            // interval of 0 leaves the timer stopped.
            int iCounterInterval = CounterInterval;
            CounterInterval = 0;//stop snmp-Message
            // The old readings belong to the old OID set. Keeping them would produce deltas
            // between unrelated counters.
            lstAns.Clear();//throw away old values

            //set default
            _dicCntOID.Clear();
            // Total always has an OID by default. A CNT-TOTAL line in the config replaces it.
            _dicCntOID.Add(CntOIDTyp.Total, new SNMPValue[] { new SNMPValue("1.3.6.1.2.1.43.10.2.1.4.1.1") });

            foreach (string line in configlines)
            {
                // Anything after '#' or ';' is treated as a comment. A line is used only if it
                // splits into exactly one key and one value at '='. Keys are matched without
                // regard to case.
                string[] aLine = line.Split(new char[] { '#', ';' })[0].Trim().Split('=');
                if (aLine.Length == 2)
                {
                    switch (aLine[0].ToUpper())
                    {
                        case _CNT_TOTAL: _SetCounterConfig(CntOIDTyp.Total, aLine[1]); break;
                        case _CNT_A3: _SetCounterConfig(CntOIDTyp.A3, aLine[1]); break;
                        case _CNT_CP_1CL: _SetCounterConfig(CntOIDTyp.cp1Cl, aLine[1]); break;
                        case _CNT_CP_FCL: _SetCounterConfig(CntOIDTyp.cpFCl, aLine[1]); break;
                        case _CNT_PRT_SW: _SetCounterConfig(CntOIDTyp.prtSW, aLine[1]); break;
                        case _CNT_PRT_FCL: _SetCounterConfig(CntOIDTyp.prtFCl, aLine[1]); break;
                        case _CNT_SCN: _SetCounterConfig(CntOIDTyp.Scn, aLine[1]); break;
                        case "CNT-FAX": _SetCounterConfig(CntOIDTyp.Fax, aLine[1]); break;
                        case "CNT-TO": continue;//not needed
                    }
                }
            }
            CounterInterval = iCounterInterval;//start snmp-Message
        }
        /// <summary>
        /// The value is a comma-separated list of OIDs. Tokens that SNMPValue rejects are skipped,
        /// and if every token is empty the existing entry stays as it is.
        /// </summary>
        private void _SetCounterConfig(CntOIDTyp type, string oid_hexstring)
        {
            string str = oid_hexstring.Split(new char[] { '#', ';' })[0];//shorten if enxtra words are given
            string[] toks = str.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
            if(toks.Length == 0) return;
            List<SNMPValue> value = new List<SNMPValue>();
            foreach (string tok in toks)
            {
                try
                {
                    SNMPValue v = new SNMPValue(tok);
                    if (v.OID.Value.Length > 0) value.Add(v);
                }
                catch { }
            }

            // An OID list set again for the same type replaces the earlier one instead of adding
            // to it.
            if (_dicCntOID.ContainsKey(type))
                _dicCntOID[type] = value.ToArray();
            else
                _dicCntOID.Add(type, value.ToArray());
        }
        /// <summary>
        /// prepares the Getcounter message that can be used for the particular unit
        /// </summary>
        /// <param name="id">for setting the message type</param>
        /// <returns>the message prepared for sending(not yet sent)</returns>
        public SNMPMessage GetCounterMessage(int id)
        {
            SNMPMessage message = new SNMPMessage();
            message.Command = ASN_PDU.SNMP_GetRequest;
            message.RequestId = id;

            // The OIDs are sent in CntTypeArray order. EvaluateCounterAnswer matches answers by
            // OID text, not by position, so that order does not affect the result.
            foreach (CntOIDTyp type in CntTypeArray)
            {
                if (_dicCntOID.ContainsKey(type))
                { message.Values.AddRange(_dicCntOID[type]); }
            }
            return message;
        }
        #endregion

        //=========================================================
        //get consumable-status
        //=========================================================

        /// <summary>
        /// Gets or Sets the interval for refreshing the consumable information
        /// </summary>
        public int ConsumablesInterval
        {
            get
            {
                return Convert.ToInt32(tConsumables.Interval);
            }
            set
            {
                if (value < 100 || value > 10000)
                {
                    throw new ArgumentOutOfRangeException("CounterInterval", "Must be in the range 300..10000");
                }
                tConsumables.Interval = value;
            }
        }
        /// <summary>
        /// the Timer that starts the consumable requests
        /// </summary>
        private Timer tConsumables = new Timer(500);

        /// <summary>
        /// TimerTrigger method included above
        /// just a stub for now
        /// </summary>
        /// <param name="source">the timer that started the event - have no use according</param>
        /// <param name="e">ElapsedEventArgs, the time the event was triggered</param>
        private void tConsumables_Elapsed(object source, ElapsedEventArgs e)
        {
        }

        /// <summary>
        /// Refreshes the stored information about low consumables if needed
        /// </summary>
        public void RefreshConsumables()
        {
        }

        //=========================================================
        //request open Covers
        //=========================================================

        /// <summary>
        /// Refreshes the stored information about open covers
        /// </summary>
        public void RefreshCoverStates()
        {
            slRequestedOIDs.Clear();
            boCoverFinished = false;
            SNMPMessage.RequestOID(_s, _ip, liCoverStateOIDs, ASN_PDU.SNMP_GetRequest, SNMP_OIDs.ID_Cover);
        }

        //=========================================================
        //get all Data from device
        //=========================================================

        /// <summary>
        /// Stores the Socket Class
        /// </summary>
        private snmpSocket _s = new snmpSocket();

        /// <summary>
        /// Stores the OIDs that are queried in background in order
        /// </summary>
        private List<string> slRequestedOIDs = new List<string>();
        
        /// <summary>
        /// Stores the IP of the Copier
        /// </summary>
        private System.Net.IPAddress _ip = null;
        
        /// <summary>
        /// Stores the last message received time stamp
        /// </summary>
        private DateTime _lastReceived = new DateTime(0);

        /// <summary>
        /// Stores the answered OIDs and the Values
        /// </summary>
        private Dictionary<string, Object> RxOIDs = new Dictionary<string, Object>();

        /// <summary>
        /// Flag that indicates that State Queries are over
        /// </summary>
        private bool boGeneralFinished = true;

        private string _name;
        private string _name2;

        private string[] slOIDsGeneral = new string[] { "1.3.6.1.2.1.43.5.1.1.16", "1.3.6.1.2.1.1.1", "1.3.6.1.2.1.2.2.1.3", "1.3.6.1.2.1.2.2.1.6", "1.3.6.1.2.1.43.5.1.1.17", "1.3.6.1.2.1.43.10.2.1.4", "1.3.6.1.2.1.25.1.2" };
        private string _serialno = "NoSerial";
        private string _macaddress = "NoMAC";
        private int _totalcounter = -1;

        private string OID_DetectSamsung = "1.3.6.1.4.1.236.11.5.11.53.11.2.1.7.1.1";
        private string OID_DetectXerox = "1.3.6.1.4.1.253.8.53.13.2.1.6.1.20.1";

        /// <summary>
        /// Creates a new device and starts the initial queries
        /// </summary>
        /// <param name="ip">the IP of the device</param>
        public snmpCopier(System.Net.IPAddress ip)
        {
            // An empty config installs the default Total OID before any timer can fire.
            SetCounterConfig(new string[0]);
            _s.OnReceive += new snmpSocket.EventDelegate(s_OnReceive);
            tCounter.Elapsed += new ElapsedEventHandler(tCounter_Elapsed);
            tConsumables.Elapsed += new ElapsedEventHandler(tConsumables_Elapsed);
            _ip = ip;
            // The ping runs on a background thread, and its result is not used here. The send only
            // contacts the device.
            SendPing(PingMarker.Instantiated);
            RequestInitOIDs();
            // Request id 199 is not handled in s_OnReceive's switch. These answers are only stored
            // in RxOIDs, where IsSamsung and IsXerox look for them.
            SNMPMessage.RequestOID(_s, _ip, OID_DetectSamsung, ASN_PDU.SNMP_GetRequest, SNMP_OIDs.ID_ModelDetect);
            SNMPMessage.RequestOID(_s, _ip, OID_DetectXerox, ASN_PDU.SNMP_GetRequest, SNMP_OIDs.ID_ModelDetect);
        }

        /// <summary>
        /// Gets or Sets the IP of the device; a new IP renews all data
        /// </summary>
        public IPAddress IP
        {
            get { return _ip; }
            set
            {
                if (value == null) throw new ArgumentNullException();
                // When the address is unchanged, no renewal is triggered.
                if (_ip.Equals(value)) return;
                _ip = value;
                RenewAllData();
            }
        }

        public bool InitFinished { get { return _bInitFinished; } }

        /// <summary>
        /// true, if the device answered within the last 5 seconds
        /// </summary>
        public bool IsOnline { get { return (DateTime.Now - _lastReceived).TotalSeconds < 5; } }

        public int TotalCounter { get { return _totalcounter; } }

        public string Serial_No { get { return _serialno; } }

        public string MAC_Address { get { return _macaddress; } }

        public string Name { get { return _name; } }

        public Dictionary<string, string> TonerLevel { get { return _dictonerlevel; } }

        public Dictionary<string, string> DrumLevel { get { return _dicdrumlevel; } }

        public Dictionary<string, string> DeveloperLevel { get { return _dicdevellevel; } }

        public List<string> lstOpenCover { get { return _lstopencover; } }

        public List<string> lstCounterOIDs { get { return liCounterOIDs; } }

        public string[] CounterNames { get { return _counternames; } }

        public bool IsSamsung { get { return RxOIDs.ContainsKey(OID_DetectSamsung); } }

        public bool IsXerox { get { return RxOIDs.ContainsKey(OID_DetectXerox); } }

        /// <summary>
        /// Pings the device in background
        /// </summary>
        /// <param name="control_id">marks the reason of the ping</param>
        private void SendPing(PingMarker control_id)
        {
            System.Threading.Thread thread = new System.Threading.Thread(new System.Threading.ParameterizedThreadStart(_SendPing));
            thread.IsBackground = true;
            thread.Start(new PingData(_ip, control_id));
        }

        /// <summary>
        /// A ping failure of any kind is swallowed, so this thread cannot throw.
        /// </summary>
        private void _SendPing(object pingdata)
        {
            try
            {
                using (Ping ping = new Ping())
                {
                    ping.Send((pingdata as PingData).IP, 500);
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// should we send an update all subclasses Event additionally to start second time initialisation or let the job to be done?
        /// </summary>
        public void RenewAllData()
        {
        }

        /// <summary>
        /// Requests the supply levels from the unit
        /// </summary>
        public void GetState()
        {
            // Clearing the list lets answers to earlier OIDs be evaluated again in this round.
            slRequestedOIDs.Clear();
            boTonerFinished = false;
            SNMPMessage.RequestOID(_s, _ip, liMarkerSuppliesLevelOIDs, ASN_PDU.SNMP_GetRequest, SNMP_OIDs.ID_Toner);
        }

        /// <summary>
        /// Adds a counter OID, "clear" empties the list
        /// </summary>
        public void SetLiCounterOIDs(string sOID)
        {
            if (sOID == "clear")
            {
                liCounterOIDs.Clear();
                return;
            }
            liCounterOIDs.Add(sOID);
        }

        /// <summary>
        /// Sets the counter name of an OID, "clear" empties the list
        /// </summary>
        public void SetDicCounterOIDName(string sOID, string sName)
        {
            if (sOID == "clear")
            {
                dicCounterOIDName.Clear();
                return;
            }
            dicCounterOIDName[sOID] = sName;
        }

        /// <summary>
        /// Requests the Initilisation Variables from the unit
        /// </summary>
        private void RequestInitOIDs()
        {
            // All four phase flags are reset here. Initialisation completes only when every phase
            // has reported that it is finished.
            slRequestedOIDs.Clear();

            boGeneralFinished = false;
            boTonerFinished = false;
            boPaperFinished = false;
            boCoverFinished = false;

            // Request id 21 sends the answers to General, 31 (the page counter column) to Counter,
            // and 41, 51 and 61 start the walks over the toner, paper and cover columns.
            SNMPMessage.RequestOID(_s, _ip, slOIDsGeneral, ASN_PDU.SNMP_GetNextRequest, SNMP_OIDs.ID_General);
            SNMPMessage.RequestOID(_s, _ip, slOIDsGeneral[5], ASN_PDU.SNMP_GetNextRequest, SNMP_OIDs.ID_Counter);
            SNMPMessage.RequestOID(_s, _ip, slOIDsToner, ASN_PDU.SNMP_GetNextRequest, SNMP_OIDs.ID_Toner);
            SNMPMessage.RequestOID(_s, _ip, slOIDsPaper, ASN_PDU.SNMP_GetNextRequest, SNMP_OIDs.ID_Paper);
            SNMPMessage.RequestOID(_s, _ip, slOIDsCover, ASN_PDU.SNMP_GetNextRequest, SNMP_OIDs.ID_Cover);
        }

        /// <summary>
        /// Just another method to send a packet...might be handy
        /// </summary>
        /// <param name="packet">you know it, don't you?</param>
        private bool SendPacket(params byte[] packet) { return _s.SendPacket(_ip, packet); }

        /// <summary>
        /// Handles the Received Packages
        /// </summary>
        /// <param name="sender">the snmpSocket that received the packet - not needed</param>
        /// <param name="e">contains the snmp packet in it's Withinsubclass snmpEventArgs.Data</param>
        private void s_OnReceive(object sender, snmpEventArgs e)
        {
            SNMPMessage packet = new SNMPMessage(e.Data);
            List<string> nextOIDs = new List<string>();
            // Packets with an SNMP error status are dropped before anything is stored.
            if (packet.ErrorStatus != 0) return;

            for (int i = 0; i < packet.Values.Count; i++)
            {
                SNMPValue value = packet.Values[i];
                string sOID = value.OID.Text;
                // An OID text that contains a space is reduced to its second word. Otherwise it is
                // kept whole.
                try { sOID = sOID.Split(' ')[1]; }
                catch { }

                if (RxOIDs.ContainsKey(sOID))
                    RxOIDs[sOID] = value;
                else
                    RxOIDs.Add(sOID, value);

                string sValue = null;
                try
                {
                    // Values that parse as integers are stored in their ToInteger form. Everything
                    // else is kept as text.
                    Convert.ToInt32(value.Value.Text);
                    sValue = packet.Values[i].Value.ToInteger().ToString();
                }
                catch
                {
                    sValue = value.Value.Text;
                }

                int requestId = packet.RequestId;
                string prefix = "";
                _lastReceived = DateTime.Now;

                if (requestId == SNMPCOUNTERREQUESTID)
                {
                    EvaluateCounterAnswer(packet);
                }
                else if (requestId == SNMPSTATEREQUESTID)
                {
                    EvaluateStateAnswer(packet);
                }
                else if (requestId == SNMP_OIDs.IndexOf(prefix = "1.3.6.1.2.1.2.1"))
                {
                    if (!sOID.StartsWith(prefix + "."))
                        _macaddress = "NoMAC";
                    else
                        SNMPMessage.RequestOID(_s, IP, "1.3.6.1.2.1.2.2.1.3", ASN_PDU.SNMP_GetNextRequest);
                }
                else if (requestId == SNMP_OIDs.IndexOf(prefix = "1.3.6.1.2.1.2.2.1.3"))
                {
                    if (!sOID.StartsWith(prefix + "."))
                    {
                        _macaddress = "NoMAC";
                    }
                    else
                    {
                        //request the physical address of the first suitable interface
                        SNMPMessage macRequest = new SNMPMessage();
                        macRequest.RequestId = SNMP_OIDs.IndexOf("1.3.6.1.2.1.2.2.1.6");
                        macRequest.Command = ASN_PDU.SNMP_GetNextRequest;
                        for (int y = 0; y < packet.Values.Count; y++)
                        {
                            int ifType = packet.Values[y].Value.ToInteger();
                            if (ifType == 6 || ifType == 7 || ifType == 11 || ifType == 62 || ifType == 69 || ifType == 117)
                            {
                                SNMPValue macValue = new SNMPValue();
                                if (y == 0)
                                    macValue.OID = new ASN1Value(ASN_PDU.OBJECT_IDENTIFIER, ASN1Value.String2OID("1.3.6.1.2.1.2.2.1.6"));
                                else
                                    macValue.OID = new ASN1Value(ASN_PDU.OBJECT_IDENTIFIER, ASN1Value.String2OID("1.3.6.1.2.1.2.2.1.6." + (y - 1)));
                                macValue.Value = new ASN1Value(ASN_PDU.NULL, 0);
                                macRequest.Values.Add(macValue);
                                break;
                            }
                        }
                        SendPacket(macRequest.Binary);
                    }
                }

                // Each OID is handled only once per round. Walk phases stop when a GetNext answer
                // repeats an OID that was already seen.
                if (slRequestedOIDs.IndexOf(sOID) == -1)
                {
                    slRequestedOIDs.Add(sOID);
                    switch (requestId)
                    {
                        case SNMP_OIDs.ID_General:
                            General(sOID, sValue);
                            break;
                        case SNMP_OIDs.ID_Counter:
                            // During initialisation, a handled OID is fed back as the next GetNext
                            // start point, which walks the table. After initialisation, only the
                            // known OIDs are read.
                            if (Counter(sOID, sValue) && !_bInitFinished) nextOIDs.Add(sOID);
                            break;
                        case SNMP_OIDs.ID_Toner:
                            if (Toner(sOID, sValue) && !_bInitFinished) nextOIDs.Add(sOID);
                            break;
                        case SNMP_OIDs.ID_Paper:
                            if (Paper(sOID, sValue) && !_bInitFinished) nextOIDs.Add(sOID);
                            break;
                        case SNMP_OIDs.ID_Cover:
                            if (Cover(sOID, sValue) && !_bInitFinished) nextOIDs.Add(sOID);
                            break;
                    }
                }
            }

            // A phase counts as finished once one of its answers yields no further OID to walk.
            if (nextOIDs.Count > 0)
            {
                SNMPMessage.RequestOID(_s, e.ip, nextOIDs, ASN_PDU.SNMP_GetNextRequest, packet.RequestId);
            }
            else
            {
                switch (packet.RequestId)
                {
                    case SNMP_OIDs.ID_General: boGeneralFinished = true; break;
                    case SNMP_OIDs.ID_Counter: boCounterFinished = true; break;
                    case SNMP_OIDs.ID_Toner: boTonerFinished = true; break;
                    case SNMP_OIDs.ID_Paper: boPaperFinished = true; break;
                    case SNMP_OIDs.ID_Cover: boCoverFinished = true; break;
                }
            }

            // The name from the printer name column is replaced by the description-derived name
            // when it is shorter than 6 characters or not contained in that name. It is then cut
            // at the first space after a digit, provided that space sits past position 6.
            if (_name != null && _name2 != null)
            {
                if (_name.Length < 6 || !_name2.Contains(_name)) _name = _name2;
                try
                {
                    int idx = _name.IndexOfAny(new char[] { '0', '1', '2', '3', '4', '5', '6', '7', '8', '9' });
                    idx = _name.IndexOf(' ', idx);
                    if (idx > 6 && idx < _name.Length) _name = _name.Substring(0, idx);
                }
                catch { }
            }

            // Once all phases are done, paper dimensions are worked out only on the first
            // completion. Counters are evaluated and the consumables event is raised only on later
            // rounds.
            if (boGeneralFinished && boTonerFinished && boPaperFinished && boCoverFinished && boCounterFinished)
            {
                if (OnInitialisationFinished != null)
                    OnInitialisationFinished(this);
                if (!_bInitFinished) EvaluatePaperDim();
                EvaluatePaperLevel();
                EvaluateSupplies();
                if (_bInitFinished) EvaluateCounter();
                if (_bInitFinished && OnConsumableStatesFinished != null)
                    OnConsumableStatesFinished(this);
                _bInitFinished = true;
            }
        }

        /// <summary>
        /// Will receive a message from general subclass and will parse out needde values for the class properties
        /// </summary>
        /// <param name="sOID">The OID that will be parsed...</param>
        /// <param name="sValue">...and the received Value</param>
        public void General(string sOID, string sValue)
        {
            // The last OID component is the table index. Only index 1 or lower is used for the
            // name and MAC address.
            short iLastPoint = Convert.ToInt16(sOID.Substring(sOID.LastIndexOf(".") + 1));

            if (sOID.StartsWith(slOIDsGeneral[0]))//General - Printer name
            {
                if (iLastPoint > 1 || sValue == "") return;
                _name = sValue;
            }
            else if (sOID.StartsWith(slOIDsGeneral[1]))//General - Description
            {
                // The description only fills in the name when none is set yet. It is cut at the
                // first space after the first digit, which keeps the model part.
                if (_name != null) return;//if Construction from inifile pass through, unless name is not set yet

                string tmp = sValue;
                int idx = tmp.IndexOfAny(new char[] { '0', '1', '2', '3', '4', '5', '6', '7', '8', '9' });
                if (idx > 0)
                {
                    idx = tmp.IndexOf(" ", idx);
                    if (idx > 0)
                    {
                        tmp = tmp.Remove(idx);
                    }
                }
                _name = tmp;
                return;
            }
            else if (sOID.StartsWith(slOIDsGeneral[3]))//General - Host-MACAddress
            {
                if (iLastPoint > 1) return;
                if (sValue == "") { _macaddress = "NoMAC"; return; }
                for (short i = 0; i < sValue.Length; i++)
                {
                    _macaddress += Convert.ToInt16(sValue[i]).ToString("x2").ToUpper();
                }
                // The hex string built above is overwritten, so the raw value is what is kept.
                _macaddress = sValue;
            }
            else if (sOID.StartsWith(slOIDsGeneral[4]))//General - Serial-No
            {
                if (sValue == "") { _serialno = "NoSerial"; return; }

                _serialno = sValue;
            }
            else if (sOID.StartsWith(slOIDsGeneral[5]))//General - Counter
            {
                _totalcounter = Convert.ToInt32(sValue);
                // Counter OIDs found during initialisation are kept for later polling.
                if (!_bInitFinished) liCounterOIDs.Add(sOID);
            }
        }

        private bool boCounterFinished = false;
        /// <summary>
        /// Will receive a message from counter subclass and will parse out needde values for the class properties
        /// </summary>
        /// <param name="sOID">The OID that will be parsed...</param>
        /// <param name="sValue">...and the received Value</param>
        /// <returns>...be it true or false</returns>
        public bool Counter(string sOID, string sValue)
        {
            if (dicCounterOIDValue.ContainsKey(sOID))
                dicCounterOIDValue[sOID] = sValue;
            else
                dicCounterOIDValue.Add(sOID, sValue);
            return false;
        }

        private string[] slOIDsToner = new string[] { "1.3.6.1.2.1.43.11.1.1.6", "1.3.6.1.2.1.43.11.1.1.8", "1.3.6.1.2.1.43.11.1.1.9" };
        private string[] arDefColors = new string[] { "black", "cyan", "magenta", "yellow" };
        private string[] arDefType = new string[] { "toner", "drum", "developer" };
        private Dictionary<string, string> dicSupplDescr = new Dictionary<string, string>();
        private Dictionary<string, int> dicSupplMaxCap = new Dictionary<string, int>();
        private Dictionary<string, int> dicSupplLevel = new Dictionary<string, int>();
        private List<string> liMarkerSuppliesLevelOIDs = new List<string>();
        private Dictionary<string, string> _dictonerlevel = new Dictionary<string, string>();
        private Dictionary<string, string> _dicdrumlevel = new Dictionary<string, string>();
        private Dictionary<string, string> _dicdevellevel = new Dictionary<string, string>();

        private bool boTonerFinished = false;
        /// <summary>
        /// Will receive a message from toner subclass and will parse out needde values for the class properties
        /// </summary>
        /// <param name="sOID">The OID that will be parsed...</param>
        /// <param name="sValue">...and the received Value</param>
        /// <returns>...be it true or false</returns>
        public bool Toner(string sOID, string sValue)
        {
            if (sOID.StartsWith(slOIDsToner[0]))//Toner - Supply Description
            {
                // The key is the OID suffix after the column, which is the supply index. The same
                // suffix links the description, max capacity and level columns.
                string sKey = sOID.Replace(slOIDsToner[0], "");
                foreach (string str in arDefType)
                {
                    if (sValue.ToLower().Contains(str))
                    {
                        foreach (string str2 in arDefColors)
                        {
                            if (sValue.ToLower().Contains(str2))
                            {
                                // The first type in arDefType order and the first colour in
                                // arDefColors order that occur in the text decide the key. Adding
                                // the same index twice throws.
                                dicSupplDescr.Add(sKey, str2 + "-" + str);
                                return true;
                            }
                        }
                        if (str == "toner")//if no color was given to the toner it is assumed that it is black, but if a waste container is present, whow...
                        {
                            // A toner with no colour is taken as black only if it is the first
                            // supply found. A waste container is stored as waste, also when it
                            // was first taken as black.
                            if (dicSupplDescr.Count == 0) dicSupplDescr.Add(sKey, arDefColors[0] + "-" + str);
                            if (sValue.ToLower().Contains("waste")) dicSupplDescr[sKey] = "waste" + "-" + str;
                        }
                    }
                }
            }
            else if (sOID.StartsWith(slOIDsToner[1]))//Toner - Supply Max-Capacity
            {
                string sKey = sOID.Replace(slOIDsToner[1], "");
                // Capacities and levels are stored only for supplies that got a description.
                if (dicSupplDescr.ContainsKey(sKey))
                {
                    if (dicSupplMaxCap.ContainsKey(sKey))
                        dicSupplMaxCap[sKey] = Convert.ToInt32(sValue);
                    else
                        dicSupplMaxCap.Add(sKey, Convert.ToInt32(sValue));
                }
            }
            else if (sOID.StartsWith(slOIDsToner[2]))//Toner - Supply current level
            {
                string sKey = sOID.Replace(slOIDsToner[2], "");
                if (dicSupplDescr.ContainsKey(sKey))
                {
                    if (dicSupplLevel.ContainsKey(sKey))
                        dicSupplLevel[sKey] = Convert.ToInt32(sValue);
                    else
                        dicSupplLevel.Add(sKey, Convert.ToInt32(sValue));
                    if (!_bInitFinished) liMarkerSuppliesLevelOIDs.Add(sOID);
                }
            }
            else return false;
            return true;
        }

        private string[] slOIDsPaper = new string[] { "1.3.6.1.2.1.43.8.2.1.12", "1.3.6.1.2.1.43.8.2.1.3", "1.3.6.1.2.1.43.8.2.1.4", "1.3.6.1.2.1.43.8.2.1.5", "1.3.6.1.2.1.43.8.2.1.10" };
        private string[] arFormats = new string[] { "a6", "a5", "a4", "a3", "a2" };
        private int[] arFormatsInMM = new int[] { 148, 210, 297, 420, 594 };
        private Dictionary<string, string> dicPaperName = new Dictionary<string, string>();
        private Dictionary<string, int> dicPaperDimUnit = new Dictionary<string, int>();
        private Dictionary<string, int> dicPaperDimX = new Dictionary<string, int>();
        private Dictionary<string, int> dicPaperDimY = new Dictionary<string, int>();
        private List<string> liInputCurrentLevelOIDs = new List<string>();

        private Dictionary<string, int> dicPaperLevel = new Dictionary<string, int>();
        private Dictionary<string, string> _dicpaperlevel = new Dictionary<string, string>();
        public Dictionary<string, string> PaperLevel { get { return _dicpaperlevel; } }
        private Dictionary<string, string> _dicpaperlevelsum = new Dictionary<string, string>();
        public Dictionary<string, string> PaperLevelSum { get { return _dicpaperlevelsum; } }
        private bool boPaperFinished = false;
        /// <summary>
        /// Will receive a message from paper subclass and will parse out needde values for the class properties
        /// </summary>
        /// <param name="sOID">The OID that will be parsed...</param>
        /// <param name="sValue">...and the received Value</param>
        /// <returns>...be it true or false</returns>
        public bool Paper(string sOID, string sValue)
        {
            if (sOID.StartsWith(slOIDsPaper[0]))//Paper - Name
            {
                string sKey = sOID.Replace(slOIDsPaper[0], "");
                foreach (string str in arFormats)
                {
                    if (sValue.ToLower().Contains(str))
                    {
                        if (dicPaperName.ContainsKey(sKey))
                            dicPaperName[sKey] = str;
                        else
                            dicPaperName.Add(sKey, str);
                    }
                }
            }
            else if (sOID.StartsWith(slOIDsPaper[4]))//Paper - current Level
            {
                string sKey = sOID.Replace(slOIDsPaper[4], "");
                if (dicPaperLevel.ContainsKey(sKey))
                    dicPaperLevel[sKey] = Convert.ToInt32(sValue);
                else
                    dicPaperLevel.Add(sKey, Convert.ToInt32(sValue));
                if (!_bInitFinished) liInputCurrentLevelOIDs.Add(sOID);
            }
            else if (sOID.StartsWith(slOIDsPaper[1]))//Paper - DimensionsUnit
            {
                string sKey = sOID.Replace(slOIDsPaper[1], "");
                if (dicPaperDimUnit.ContainsKey(sKey))
                    dicPaperDimUnit[sKey] = Convert.ToInt32(sValue);
                else
                    dicPaperDimUnit.Add(sKey, Convert.ToInt32(sValue));
            }
            else if (sOID.StartsWith(slOIDsPaper[2]))//Paper - Dimensions X
            {
                string sKey = sOID.Replace(slOIDsPaper[2], "");

                int iTempX = Convert.ToInt32(sValue);
                // Negative sizes are stored unconverted. They are later skipped as unknown.
                if (iTempX < 0)
                {
                    if (dicPaperDimX.ContainsKey(sKey))
                        dicPaperDimX[sKey] = iTempX;
                    else
                        dicPaperDimX.Add(sKey, iTempX);
                }
                else
                {
                    // Unit 4 is divided by 1000 to get millimetres, and every other unit is
                    // treated as ten-thousandths of an inch. For example, 2970000 gives 297 mm,
                    // and 82500 gives round(82500 * 25.4 / 10000) = 210 mm.
                    if (dicPaperDimUnit[sKey] == 4)
                    {
                        if (dicPaperDimX.ContainsKey(sKey))
                            dicPaperDimX[sKey] = (iTempX / 1000);
                        else
                            dicPaperDimX.Add(sKey, (iTempX / 1000));
                    }
                    else
                    {
                        if (dicPaperDimX.ContainsKey(sKey))
                            dicPaperDimX[sKey] = Convert.ToInt32(iTempX * 25.4 / 10000);
                        else
                            dicPaperDimX.Add(sKey, Convert.ToInt32(iTempX * 25.4 / 10000));
                    }
                }
            }
            else if (sOID.StartsWith(slOIDsPaper[3]))//Paper - Dimensions Y
            {
                string sKey = sOID.Replace(slOIDsPaper[3], "");

                int iTempY = Convert.ToInt32(sValue);
                if (iTempY < 0)
                {
                    if (dicPaperDimY.ContainsKey(sKey))
                        dicPaperDimY[sKey] = iTempY;
                    else
                        dicPaperDimY.Add(sKey, iTempY);
                }
                else
                {
                    if (dicPaperDimUnit[sKey] == 4)
                    {
                        if (dicPaperDimY.ContainsKey(sKey))
                            dicPaperDimY[sKey] = (iTempY / 1000);
                        else
                            dicPaperDimY.Add(sKey, (iTempY / 1000));
                    }
                    else
                    {
                        if (dicPaperDimY.ContainsKey(sKey))
                            dicPaperDimY[sKey] = Convert.ToInt32(iTempY * 25.4 / 10000);
                        else
                            dicPaperDimY.Add(sKey, Convert.ToInt32(iTempY * 25.4 / 10000));
                    }
                }
            }
            else return false;
            return true;
        }

        private string[] slOIDsCover = new string[] { "1.3.6.1.2.1.43.6.1.1.2", "1.3.6.1.2.1.43.6.1.1.3" };
        private Dictionary<string, string> dicCoverDescr = new Dictionary<string, string>();
        private List<string> _lstopencover = new List<string>();
        private List<string> liCoverStateOIDs = new List<string>();
        private bool boCoverFinished = false;

        /// <summary>
        /// Will receive a message from cover subclass and will parse out needde values for the class properties
        /// </summary>
        /// <param name="sOID">The OID that will be parsed...</param>
        /// <param name="sValue">...and the received Value</param>
        /// <returns>...be it true or false</returns>
        public bool Cover(string sOID, string sValue)
        {
            short iLastPoint = Convert.ToInt16(sOID.Substring(sOID.LastIndexOf(".") + 1));
            if (sOID.StartsWith(slOIDsCover[0]))//Covers - Descriptions
            {
                string sKey = sOID.Replace(slOIDsCover[0], "");
                if (!dicCoverDescr.ContainsKey(sKey)) dicCoverDescr.Add(sKey, sValue);
            }
            else if (sOID.StartsWith(slOIDsCover[1]))//Covers - State
            {
                // Before initialisation, cover states are only collected, so the first read raises
                // no events.
                if (_bInitFinished)
                {
                    string sKey = sOID.Replace(slOIDsCover[1], "");
                    // States 3 and 5 count as open. Each cover is tracked as "ip,description", so
                    // the opened and closed events fire only on a change.
                    if (Convert.ToInt32(sValue) == 3 || Convert.ToInt32(sValue) == 5)
                    {
                        if (!_lstopencover.Contains(this._ip + "," + dicCoverDescr[sKey]))
                        {
                            _lstopencover.Add(this._ip + "," + dicCoverDescr[sKey]);
                            if (OnCoverOpened != null)
                                OnCoverOpened(this, new CoverEventArgs(dicCoverDescr[sKey], true));
                        }
                    }
                    else if (_lstopencover.Contains(this._ip + "," + dicCoverDescr[sKey]))
                    {
                        _lstopencover.Remove(this._ip + "," + dicCoverDescr[sKey]);
                        if (OnCoverClosed != null)
                            OnCoverClosed(this, new CoverEventArgs(dicCoverDescr[sKey], false));
                    }
                }
                else
                {
                    liCoverStateOIDs.Add(sOID);
                }

            }
            else return false;
            return true;
        }

        /// <summary>
        /// function to evaluate the paper dimension description
        /// </summary>
        private void EvaluatePaperDim()
        {
            Dictionary<string, int> dic = new Dictionary<string, int>(dicPaperDimX);
            foreach (KeyValuePair<string, int> item in dic)
            {
                if (!dicPaperName.ContainsKey(item.Key)
                    && dicPaperDimY[item.Key] > 0
                    && dicPaperDimX[item.Key] > 0)
                {
                    // The longer edge is used. Any tray without a name is matched to the first
                    // format within Range (30) mm of it. For example, 300 mm lies in 267..327 and
                    // gives a4.
                    if (dicPaperDimY[item.Key] > dicPaperDimX[item.Key]) dicPaperDimX[item.Key] = dicPaperDimY[item.Key];
                    for (int i = 0; i < arFormatsInMM.Length; i++)
                    {
                        if (dicPaperDimX[item.Key] > arFormatsInMM[i] - Range && dicPaperDimX[item.Key] < arFormatsInMM[i] + Range)
                        {
                            dicPaperName.Add(item.Key, arFormats[i]);
                            break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// function to evaluate the paper level description
        /// </summary>
        private void EvaluatePaperLevel()
        {
            _dicpaperlevel.Clear();
            _dicpaperlevelsum.Clear();
            foreach (KeyValuePair<string, string> item in dicPaperName)
            {
                // Tray keys are numbered in enumeration order, for example "1-a4". The sums add up
                // only the levels of 0 or above, and a format whose first tray is negative is
                // stored as null.
                _dicpaperlevel.Add((_dicpaperlevel.Count + 1).ToString() + "-" + item.Value,
                    dicPaperLevel[item.Key].ToString());

                if (_dicpaperlevelsum.ContainsKey(item.Value))
                {
                    if (dicPaperLevel[item.Key] >= 0)
                        _dicpaperlevelsum[item.Value] = (Convert.ToInt32(_dicpaperlevelsum[item.Value])
                            + (dicPaperLevel[item.Key])).ToString();
                }
                else
                {
                    if (dicPaperLevel[item.Key] >= 0)
                        _dicpaperlevelsum.Add(item.Value, dicPaperLevel[item.Key].ToString());
                    else _dicpaperlevelsum.Add(item.Value, null);
                }
            }
        }

        /// <summary>
        /// function to evaluate the suppplies levels, description and max-capacity
        /// </summary>
        private void EvaluateSupplies()
        {
            Dictionary<string, Dictionary<string, string>> dic = new Dictionary<string, Dictionary<string, string>>();
            dic.Add(arDefType[0], _dictonerlevel);
            dic.Add(arDefType[1], _dicdrumlevel);
            dic.Add(arDefType[2], _dicdevellevel);

            foreach (string type in arDefType)
            {
                foreach (KeyValuePair<string, string> item in dicSupplDescr)
                {
                    if (item.Value.Contains(type) && !item.Value.Contains("waste"))
                    {
                        // A percentage is built only when both max capacity and level are 0 or
                        // above. For example, a max of 2000 and a level of 500 give 25. Otherwise
                        // the value is null.
                        if (dicSupplMaxCap[item.Key] >= 0 && dicSupplLevel[item.Key] >= 0)
                        {
                            try
                            { dic[type].Add(item.Value, Math.Round((100 / ((double)dicSupplMaxCap[item.Key])) * dicSupplLevel[item.Key]).ToString()); }
                            catch
                            { dic[type][item.Value] = Math.Round((100 / ((double)dicSupplMaxCap[item.Key])) * dicSupplLevel[item.Key]).ToString(); }
                        }
                        else
                        {
                            try { dic[type].Add(item.Value, null); }
                            catch { dic[type][item.Value] = null; }
                        }
                    }
                }
            }
        }

        private Dictionary<string, string> dicCounterOIDName = new Dictionary<string, string>();
        private Dictionary<string, string> dicCounterOIDValue = new Dictionary<string, string>();
        private Dictionary<string, string> dicCounterNameValue = new Dictionary<string, string>();
        private List<string> liCounterOIDs = new List<string>();
        public Dictionary<string, string> CounterNameValue { get { return dicCounterNameValue; } }

        /// <summary>
        /// function to evaluate the counter OID values
        /// </summary>
        private void EvaluateCounter()
        {
            Dictionary<string, int> dicOIDLastNameSumValue = new Dictionary<string, int>();
            foreach (KeyValuePair<string, string> item in dicCounterOIDValue)
            {
                // Counter values are summed per configured name. The first sum for a name is
                // created when the += in the try throws on the missing key.
                string name = dicCounterOIDName[item.Key];
                try
                {
                    dicOIDLastNameSumValue[name] += Convert.ToInt32(item.Value);
                }
                catch
                {
                    dicOIDLastNameSumValue.Add(name, Convert.ToInt32(item.Value));
                }
            }

            int iTotal = 0;
            int iColor = 0;
            int iPrTotal = 0;//to refine the internal calculations that are done
            dicCounterNameValue.Clear();
            try { iTotal = dicOIDLastNameSumValue[_CNT_TOTAL]; }
            catch { iTotal = -1; }
            try { iColor = dicOIDLastNameSumValue[_CNT_CP_FCL]; }
            catch { iColor = -1; }
            try { iPrTotal = dicOIDLastNameSumValue[_CNT_PRT_FCL]; }
            catch { iPrTotal = -1; }
            // Colour is copy colour plus print colour. If the copy colour counter is missing, the
            // print colour value is used alone, and -1 means not present.
            if (iColor >= 0 && iPrTotal >= 0) iColor += iPrTotal;
            else if (iColor < 0) iColor = iPrTotal;
            if (iTotal >= 0 && iColor >= 0)
            {
                dicCounterNameValue.Add(_TOTAL,iTotal.ToString());
                // Black-and-white is Total minus colour. For example, Total 1000 and colour 300
                // give SW 700.
                dicCounterNameValue.Add(_SW, (iTotal - iColor).ToString());
                dicCounterNameValue.Add(_FARBE, (iColor).ToString());
            }
            else
            {
                // When only Total is known, it is reported as SW and Farbe is left empty.
                if (iTotal > 0) {                    
                    dicCounterNameValue.Add(_TOTAL, iTotal.ToString());
                    dicCounterNameValue.Add(_SW, iTotal.ToString());
                    dicCounterNameValue.Add(_FARBE, "");
                } else {
                    dicCounterNameValue.Add(_TOTAL, "");
                    dicCounterNameValue.Add(_SW, "");
                    dicCounterNameValue.Add(_FARBE, "");
                }
            }
        }

        /// <summary>
        /// checks, whether the instance revices the initial information from printer
        /// </summary>
        private bool _bInitFinished = false;//will be set in the "handler" Eventmethod at the very end of evaluation

        public InitialisationFinishedEventDelegate InitialisationFinishedDelegate;
        public event InitialisationFinishedEventDelegate OnInitialisationFinished;

        public ConsumableStatesFinishedEventDelegate ConsumableStatesFinishedDelegate;
        public event ConsumableStatesFinishedEventDelegate OnConsumableStatesFinished;

        public PrinterStatus PrinterStatusInfo = null;
    }
}

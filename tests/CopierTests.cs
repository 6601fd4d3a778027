/*
 * Checks the SNMP copier class, the second configured copier's device class and PageCounter
 * against device answers kept in files. Set and State from SnmpTests change a value, and each test
 * that changes one puts it back in finally. The shipped Clicks.ini is read once into a static
 * Copiers, and its polling is stopped after each test. The last test checks that CopierData.Clone
 * keeps a copier's settings.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Threading;
using Xunit;
using static RENSALIN.Tests.SnmpTests;

namespace RENSALIN.Tests
{
    public class CopierTests : IDisposable
    {
        /// <summary>
        /// The two OIDs that RaisedCounterIsBookedAsClicks raises and puts back.
        /// </summary>
        const string LifeCount = "1.3.6.1.2.1.43.10.2.1.4.1.1", A3 = "1.3.6.1.4.1.8072.9999.9999.1.1.0";

        [Fact]
        public void CopierIdentifiedWithItsConsumables()
        {
            // The events are hooked after construction and still arrive, so identification runs on
            // after the constructor returns.
            var c = new snmpCopier(Agent);
            bool init = false, states = false;
            c.OnInitialisationFinished += s => init = true;
            c.OnConsumableStatesFinished += s => states = true;
            Assert.True(Until(() => init));
            Assert.Equal("Test MFP 123", c.Name);
            Assert.Equal("RS1234567", c.Serial_No);
            Assert.Equal("020000000102", c.MAC_Address);
            Assert.Equal(1000, c.TotalCounter);
            Assert.True(c.IsOnline);
            Assert.True(c.IsSamsung);
            Assert.Equal("25", c.TonerLevel["black-toner"]);
            Assert.Equal("60", c.DrumLevel["black-drum"]);
            Assert.Equal("100", c.PaperLevel["2-a3"]);
            // PaperLevel is keyed by tray and size, PaperLevelSum by size alone.
            Assert.Equal("250", c.PaperLevelSum["a4"]);
            // GetState starts the consumable state read, whose end raises
            // OnConsumableStatesFinished.
            c.GetState();
            Assert.True(Until(() => states));
        }

        // A waste toner container described first, with no colour: it is neither black toner nor a level.
        [Fact]
        public void WasteTonerDescribedFirst()
        {
            const string descr = "snmp/1.3.6.1.2.1.43.11.1.1.6.1.1";
            // With the first marker supply described as a waste toner box, no black toner key is
            // made and the box gives no level; finally puts "Black Toner" back.
            Set(descr, "Waste Toner Box");
            try
            {
                var c = new snmpCopier(Agent);
                Assert.True(Until(() => c.InitFinished));
                Assert.Equal(new[] { "cyan-toner", "magenta-toner", "yellow-toner" }, c.TonerLevel.Keys);
            }
            finally { Set(descr, "Black Toner"); }
        }

        [Fact]
        public void StateTellsDeviceAndPrinterStatusApart()
        {
            var c = new snmpCopier(Agent);
            c.RequestState();
            // RequestState answers later; PrinterStatusInfo stays null until then.
            Assert.True(Until(() => c.PrinterStatusInfo != null));
            Assert.Equal(snmpCopier.SNMP_DeviceStatus.Running, c.PrinterStatusInfo.deviceStatus);
            Assert.Equal(snmpCopier.SNMP_PrinterStatus.Idle, c.PrinterStatusInfo.printerStatus);
        }

        // hrPrinterDetectedErrorState: bit 0 is the high bit of the first octet.
        [Fact]
        public void ErrorStateBitsCountFromTheFirstOctetsHighBit()
        {
            const string error = "snmp/1.3.6.1.2.1.25.3.5.1.2.1";
            var c = new snmpCopier(Agent);
            try
            {
                // Bit n is bit 7 - n % 8 of octet n / 8: "08" sets bit 4 (doorOpen), "80" bit 0
                // (lowPaper), and "04 00" bit 5 (jammed) in the first octet.
                foreach (var t in new[] { Tuple.Create("08", snmpCopier.SNMP_PrinterDetectedErrorState.doorOpen),
                    Tuple.Create("80", snmpCopier.SNMP_PrinterDetectedErrorState.lowPaper), Tuple.Create("04 00", snmpCopier.SNMP_PrinterDetectedErrorState.jammed) })
                {
                    Set(error, t.Item1);
                    // State is requested again on every check until the new error state shows; the
                    // octet string is the failure message.
                    Assert.True(Until(() => { c.RequestState(); return c.PrinterStatusInfo?.printerDetectedErrorState == t.Item2; }), t.Item1);
                }
            }
            finally { Set(error, "00"); }
        }

        [Fact]
        public void CoversOpenedAndClosedWhileRunning()
        {
            const string front = "snmp/1.3.6.1.2.1.43.6.1.1.3.1.1", right = "snmp/1.3.6.1.2.1.43.6.1.1.3.1.2";
            // Cover status 3 reads as open and 4 as closed, as the events below show.
            Set(front, 3);
            try
            {
                var c = new snmpCopier(Agent);
                var events = new List<string>();
                c.OnCoverOpened += (s, e) => events.Add("+" + e.CoverName);
                c.OnCoverClosed += (s, e) => events.Add("-" + e.CoverName);
                Assert.True(Until(() => c.InitFinished));
                // The front cover is already open at the first refresh, so that refresh raises one
                // opened event.
                c.RefreshCoverStates();
                Assert.True(Until(() => events.Count == 1));
                Set(right, 3);
                c.RefreshCoverStates();
                Assert.True(Until(() => events.Count == 2));
                // lstOpenCover holds the copier's address and the cover name, joined by a comma,
                // in the order opened.
                Assert.Equal(new[] { "127.0.0.2,Front Cover", "127.0.0.2,Right Door" }, c.lstOpenCover);
                Set(front, 4);
                c.RefreshCoverStates();
                Assert.True(Until(() => events.Count == 3));
                Assert.Equal(new[] { "+Front Cover", "+Right Door", "-Front Cover" }, events);
                // Closing the front cover raises a closed event and drops only its entry.
                Assert.Equal(new[] { "127.0.0.2,Right Door" }, c.lstOpenCover);
            }
            finally { Set(front, 4); Set(right, 4); }
        }

        static Copiers ini;
        // The shipped Clicks.ini, read as the programs read it: [1] an SNMP copier, [2] a Canon.
        static Copiers Ini { get { return ini ?? (ini = new Copiers(Path.GetDirectoryName(typeof(CopierTests).Assembly.Location) + "\\Clicks.ini")); } }

        // Once read, the poll of its ClicksBox (cbIP of [1]) is stopped after each test.
        public void Dispose() { if (ini != null) Stop(ini); }

        [Fact]
        public void RaisedCounterIsBookedAsClicks()
        {
            // CopArr[0] and CopierList[0] are the same copier, paired by index.
            CopierData cop = Ini.CopArr[0];
            snmpCopier c = Ini.CopierList[0];
            c.CntDblClk = cop.CntDblClk;
            c.CntSepA3 = cop.CntSepA3;
            // A token that gives no OID ("kaputt") is skipped; the other counters go on.
            c.SetCounterConfig("CNT-TOTAL=" + cop.CntTotal, "CNT-A3=" + cop.CntA3, "CNT-CP-1CL=" + cop.CntCP_1CL, "CNT-CP-FCL=" + cop.CntCP_FCL,
                "CNT-PRT-SW=" + cop.CntPrt_SW, "CNT-PRT-FCL=" + cop.CntPrt_FCL, "CNT-SCN=" + cop.CntScn, "CNT-FAX=" + cop.CntFax + ",kaputt");
            c.CounterInterval = (int)Ini.Interval;
            bool changed = false;
            c.OnCounterChanged += (s, e) => changed = true;
            // Gives the first polls time to read the starting values, so the raise below is
            // measured from 1000 and 100.
            Thread.Sleep(1500);
            try
            {
                // 12 clicks with the A3 counter up by 2: with double clicks the 2 A3 sheets take 4
                // clicks, leaving 8 A4 sheets, 10 pages in all.
                Set("snmp/" + A3, 102);
                Set("snmp/" + LifeCount, 1012);
                Assert.True(Until(() => changed));
            }
            finally
            {
                c.CounterInterval = 0;
                Set("snmp/" + A3, 100);
                Set("snmp/" + LifeCount, 1000);
            }
            // CNT-DBLCLK: an A3 sheet is two of the 12 clicks; CNT-SEP-A3: A3 booked apart.
            Assert.Equal(2u, c.PageCounters.Copies.A3_sw);
            Assert.Equal(8u, c.PageCounters.Copies.A4_sw);
            Assert.Equal(10u, c.PageCounters.TotalPages);
        }

        [Fact]
        public void CanonCountersAndLockOverSnmp()
        {
            CopierData cd = Ini.CopArr[1];
            var canon = new Canon(cd.IP, cd, Ini.CanonPopUpMessage);
            CanonEventArgs got = null;
            canon.OnCounterAnswer += (s, e) => got = e;
            // Both the SNMP lock and SNMP counter reading must have been found usable before the
            // request.
            Assert.True(Until(() => canon.FastLockSNMP && canon.snmpCounterRequests));
            canon.DoRequestSNMP(cd);
            Assert.True(Until(() => got != null));
            Assert.Equal(5000, got.Data[101]);
            Assert.Equal(777, got.Data[301]);
            // Five counters in all come back for the configured counter list.
            Assert.Equal(5, got.Data.Count);
            // Counter 101 also read from column 4 ("101.4"): one value for the id.
            CopierData twice = cd.Clone();
            // Cloned, so the shared configuration copier keeps its counter list for the other
            // tests.
            twice.CntTotal += ";101.4,1,0,0";
            got = null;
            canon.DoRequestSNMP(twice);
            Assert.True(Until(() => got != null));
            Assert.Equal(5000, got.Data[101]);
            var s = new snmpSocket();
            // With SetEnable false the copier is locked: lock reads 3 and the second message line
            // shows the prompt. After SetEnable the lock reads 1 and the message is cleared.
            Assert.True(canon.EnableCopier(s, 7));
            Assert.True(Until(() => File.ReadAllText(State("canon/mes2")).Trim() == "Bitte Karte einstecken"));
            Assert.Equal("3", File.ReadAllText(State("canon/lock")).Trim());
            canon.SetEnable = true;
            canon.EnableCopier(s, 8);
            Assert.True(Until(() => File.ReadAllText(State("canon/mes2")).Trim() == ""));
            Assert.Equal("1", File.ReadAllText(State("canon/lock")).Trim());
        }

        [Fact]
        public void CanonCountersAndLockOverHttp()
        {
            CopierData cd = Ini.CopArr[1];
            var canon = new Canon(cd.IP, cd, Ini.CanonPopUpMessage);
            CanonEventArgs got = null;
            canon.OnCounterAnswer += (s, e) => got = e;
            try
            {
                canon.EnableCopierHttp(cd);
                Assert.Equal("3", File.ReadAllText(State("canon/lock")).Trim());
                Thread.Sleep(2000);
                cd.cbRelOn = true;
                // DoRequest answers before it returns here: got is read at once, without Until.
                canon.DoRequest(cd);
                Assert.Equal(5000, got.Data[101]);
                Assert.Equal(777, got.Data[301]);
                // cbRelOn, set before the request, is cleared while the copier is locked, and is
                // set again once EnableCopierHttp runs with SetEnable.
                Assert.False(cd.cbRelOn);
                canon.SetEnable = true;
                canon.EnableCopierHttp(cd);
                Assert.True(cd.cbRelOn);
                Assert.Equal("1", File.ReadAllText(State("canon/lock")).Trim());
            }
            finally { Set("canon/lock", 1); Set("canon/mes1", ""); }
        }

        // No web page answers on any port (80, 8080, 8000): the poll gives up without an answer.
        [Fact]
        public void CanonHttpPollEndsWithoutAnswer()
        {
            var cd = new CopierData();
            var canon = new Canon(IPAddress.Parse("127.0.0.9"), cd, new string[0]);
            bool answered = false;
            canon.OnCounterAnswer += (s, e) => answered = true;
            Thread.Sleep(2000);
            // Run on a background thread and joined for at most 10 s, so a poll that never ends
            // fails the test without keeping the process alive.
            var t = new Thread(() => canon.DoRequest(cd)) { IsBackground = true };
            t.Start();
            Assert.True(t.Join(10000));
            Assert.False(answered);
        }

        [Fact]
        public void SamsungCountersFromCountersJson()
        {
            var p = new PageCounter(IPAddress.Parse("127.0.0.5"));
            Counters diff = null;
            p.OnCountersChanged += (s, ip) => diff = p.CounterDiffs;
            // Waits for the first counter read; it raises no change, so diff stays null.
            Assert.True(Until(() => p.LastCounterRefresh.Ticks != 0));
            Assert.Equal(PageCounter.ManufacturerOID.Samsung, p.Manufacturer);
            // A4_sw reads 120 while the simplex count is 110, so it takes in more than that count;
            // raising the count to 117 shows as a diff of 7.
            Assert.Equal(120u, p.Counters.Copies.A4_sw);
            Assert.Equal(5u, p.Counters.Copies.A3_sw);
            Assert.Null(diff);
            try
            {
                Set("samsung/GXI_BILLING_SIMPLEX_BW_COPY_CNT", 117);
                // Refresh is called on every check until the change event has set diff.
                Assert.True(Until(() => { p.Refresh(); return diff != null; }));
                Assert.Equal(7u, diff.Copies.A4_sw);
            }
            finally { Set("samsung/GXI_BILLING_SIMPLEX_BW_COPY_CNT", 110); }
        }

        // The fax option read from the "options" block, where it is the last entry before '}'.
        [Fact]
        public void SamsungFaxFromTheOptionsBlock()
        {
            // The install option says false, yet the unquoted FAX entry of the options block makes
            // FaxPossible true.
            Set("samsung/GXI_INSTALL_OPTION_FAX", "false");
            File.WriteAllText(State("samsung/options"), "{ COPY: true, FAX: true }");
            try
            {
                var p = new PageCounter(IPAddress.Parse("127.0.0.5"));
                Assert.True(Until(() => p.LastCounterRefresh.Ticks != 0));
                Assert.True(p.FaxPossible);
                Assert.Equal(6u, p.Counters.Faxes);
            }
            finally { File.Delete(State("samsung/options")); Set("samsung/GXI_INSTALL_OPTION_FAX", "true"); }
        }

        // Two counters on one socket: the one whose device does not answer takes no maker from the other's reply.
        [Fact]
        public void SharedSocketMakerFromOwnDevice()
        {
            var s = new snmpSocket();
            var none = new PageCounter(s, IPAddress.Parse("127.0.0.9"));
            var p = new PageCounter(s, IPAddress.Parse("127.0.0.5"));
            Assert.True(Until(() => p.Manufacturer == PageCounter.ManufacturerOID.Samsung));
            Assert.Equal(PageCounter.ManufacturerOID.Unknown, none.Manufacturer);
        }

        // A copier made in code (no CNT-A3) shows its A3 counter and keeps its settings when cloned.
        [Fact]
        public void CopierDataClonedWithItsSettings()
        {
            var cd = new CopierData { DeviceType = CopierData.DeviceTypes.Canon, UsePricelist2 = true, cbRelOnCredit = true, cbInputs = 2, CntSepA3 = true };
            CopierData c = cd.Clone();
            // ShowA3Counter is true with no CNT-A3 given, with CntSepA3 set.
            Assert.True(c.ShowA3Counter);
            Assert.Equal(CopierData.DeviceTypes.Canon, c.DeviceType);
            Assert.True(c.UsePricelist2 && c.cbRelOnCredit);
            Assert.Equal(2, c.cbInputs);
        }
    }
}

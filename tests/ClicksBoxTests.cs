/*
 * Runs a UDP session against one configured box and checks device identity, card reads and value
 * changes, card error info and card return. It also checks the insert, value and removal events of
 * the card poll, with the card written through SnmpTests.Set. The last two tests check a dongle
 * answer, the licence refusal without a key file, and that Copiers on a missing Clicks.ini is
 * empty.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Net;
using System.Threading;
using Xunit;

namespace RENSALIN.Tests
{
    /// <summary>L11 ClicksBox session and card operations, L14 dongle check, against the stand-ins.</summary>
    public class ClicksBoxTests : IDisposable
    {
        static readonly IPAddress Box = IPAddress.Parse("10.77.0.3");
        Device device;

        // The stand-in's inserted card ("TYPE NO VALUE [SITECODE]", empty: none); replaced whole.
        static void Card(string card) { SnmpTests.Set(Path.Combine("clicksbox-10.77.0.3", "card"), card); }

        Device Session()
        {
            Device d = device = new Device(Box, new udpSocket(60928, 61183));
            // Waits at most 100 * 50 ms = 5 s and returns the device either way; the tests then
            // assert InitFinished themselves.
            for (int i = 0; i < 100 && !d.InitFinished; i++) Thread.Sleep(50);
            return d;
        }

        // Each test stops the card poll of the session that it made.
        public void Dispose() { if (device != null) SnmpTests.Stop(new[] { device }); }

        [Fact]
        public void SessionInitialisesAndCardOperationsChangeTheCard()
        {
            // Type 1 reads back as TypeID "S-" and "20.000" as a value of 20.
            Card("1 4711 20.000");
            Device d = Session();
            Assert.True(d.InitFinished);
            Assert.True(d.IsAuthenticated);
            Assert.Equal(new object[] { (ushort)4711, (ushort)3, "ClicksBox", "0050C2000003", "2.10" },
                new object[] { d.SiteCode, d.DeviceNo, d.DeviceName, d.MAC, d.SoftwareVersion });
            udpCommunication.CardInfo ci = d.GetCardInfo();
            Assert.Equal(4711u, ci.No);
            Assert.Equal("S-", ci.TypeID);
            Assert.Equal(20m, ci.Value);
            // Each operation returns the new card info: 20 - 2.5 = 17.5, then + 1 = 18.5, then set
            // to 5.
            Assert.Equal(17.5m, (ci = d.SubCardValue(ci, 2.5m)).Value);
            Assert.Equal(18.5m, (ci = d.AddCardValue(ci, 1m)).Value);
            Assert.Equal(5m, d.SetCardValue(ci, 5m).Value);
            Assert.Equal(0u, d.GetCardErrorInfo().Code);
            Assert.True(d.ReturnCard());
            Assert.Null(d.GetCardInfo());
        }

        [Fact]
        public void CardOfOtherSiteCodeIsRefusedWithItsErrorInfo()
        {
            // Site code 1234 differs from the session's 4711, so the card reads as none and the
            // error info gives code 3.
            Card("1 4711 20.000 1234");
            Device d = Session();
            Assert.Null(d.GetCardInfo());
            udpCommunication.CardErrorInfo e = d.GetCardErrorInfo();
            Assert.Equal(3u, e.Code);
            Assert.Equal("Wrong site code", e.Text);
        }

        [Fact]
        public void PollingReportsInsertValueChangeAndRemoval()
        {
            Card("");
            Device d = Session();
            var seen = new BlockingCollection<string>();
            d.OnCardInserted += c => seen.Add("in " + c.No + " " + c.ValueAsInt32);
            // A handler that fails does not stop the poll.
            d.OnCardInserted += c => { throw new InvalidOperationException(); };
            d.OnCardValueChanged += c => seen.Add("value " + c.ValueAsInt32);
            d.OnCardRemoved += () => seen.Add("out");
            // Waits up to 8 s per event and gives "none" on timeout, so a missing event shows in
            // the failed assert.
            Func<string> next = () => { string s; return seen.TryTake(out s, 8000) ? s : "none"; };
            Card("11 513 10.000");
            // ValueAsInt32 gives the value in thousandths: 10.000 is 10000.
            Assert.Equal("in 513 10000", next());
            Card("11 513 12.500");
            Assert.Equal("value 12500", next());
            Card("");
            Assert.Equal("out", next());
        }

        [Fact]
        public void CopiersWithoutConfigurationHaveNone()
        {
            Assert.Empty(new Copiers(Path.Combine(Path.GetTempPath(), "missing", "Clicks.ini")));
        }

        [Fact]
        public void DongleAnswersButTheLicenceCheckRefusesWithoutKeyFile()
        {
            IPAddress dongle = IPAddress.Parse("10.77.0.4");
            Assert.Equal("0050C2000004", new Licence { IPofDongle = dongle }.CheckDongle());
            string result = null;
            Assert.False(DongleLicense.GetString(ref result, new udpSocket(60928, 61183), dongle, "Clicks_Manager"));
            Assert.Equal("Lizenz-Datei nicht gefunden (Licence.Key)", result);
        }
    }
}

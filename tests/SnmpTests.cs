using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Threading;
using Xunit;

namespace RENSALIN.Tests
{
    public class SnmpTests
    {
        // The copier SNMP agent of stubs/private-net.sh, and the folder its changeable values are read from.
        internal static readonly IPAddress Agent = IPAddress.Parse("127.0.0.2");
        internal static string State(string f) { return Path.Combine(Environment.GetEnvironmentVariable("RENSALIN_STUBS_STATE"), f); }
        // Replaces a state file whole, so that a stand-in never reads it half written.
        internal static void Set(string f, object v) { File.WriteAllText(State(f) + ".new", v + "\n"); File.Replace(State(f) + ".new", State(f), null); }

        internal static bool Until(Func<bool> done, int ms = 5000)
        {
            for (DateTime end = DateTime.Now.AddMilliseconds(ms); !done(); Thread.Sleep(50))
                if (DateTime.Now > end) return false;
            return true;
        }

        // Stops the polls that a test started: each Device's card poll and each copier's counter
        // timer. A poll that is running starts its timer again as it ends, so all are stopped once
        // more after it.
        internal static void Stop(IEnumerable<Device> devices, params snmpCopier[] copiers)
        {
            for (int pass = 0; pass < 2; pass++)
            {
                foreach (Device d in devices) d.PollInterval = 0;
                foreach (snmpCopier c in copiers) c.CounterInterval = 0;
                if (pass == 0) Thread.Sleep(200);
            }
        }

        internal static void Stop(Copiers c) { Stop(c.DeviceCollection.Items, c.CopierList.ToArray()); }

        [Fact]
        public void MessageBuiltAndParsedBack()
        {
            // OID text, a binding in hex, and a bare OID in hex (a CNT-* value), which gets a NULL value.
            var m = new SNMPMessage(ASN_PDU.SNMP_SetRequest, "1.3.6.1.4.1.1602.1.11.1.3.1.4.101", "3010060C2B060102012B0A02010401010500", "060C2B060102012B0A0201040101");
            m.RequestId = 665048167;
            m.CommunityString = "canon_admin";
            m.Values[0].Value = new ASN1Value(ASN_PDU.OCTET_STRING, "Bitte Karte einstecken");
            var p = new SNMPMessage(m.Binary);
            Assert.Equal(665048167, p.RequestId);
            Assert.Equal(ASN_PDU.SNMP_SetRequest, p.Command);
            Assert.Equal("canon_admin", p.CommunityString);
            Assert.Equal("OID: 1.3.6.1.4.1.1602.1.11.1.3.1.4.101", p.Values[0].OID.Text);
            Assert.Equal("Bitte Karte einstecken", p.Values[0].Value.Text);
            Assert.Equal("OID: 1.3.6.1.2.1.43.10.2.1.4.1.1", p.Values[1].OID.Text);
            Assert.Equal(ASN_PDU.NULL, p.Values[1].Value.Type);
            Assert.Equal(p.Values[1].OID.Text, p.Values[2].OID.Text);
            Assert.Equal(ASN_PDU.NULL, p.Values[2].Value.Type);
        }

        // An answer to the asked OID itself counts; one to a sibling sharing its text does not.
        [Fact]
        public void AnswerToTheOidItselfNotToASibling()
        {
            Assert.True(new SNMPValue("1.3.6.1.2.1.43.10.2.1.4").IsAnswer("1.3.6.1.2.1.43.10.2.1.4"));
            Assert.False(new SNMPValue("1.3.6.1.2.1.43.10.2.1.40.1").IsAnswer("1.3.6.1.2.1.43.10.2.1.4"));
        }

        [Fact]
        public void OidTextToBytesAndBack()
        {
            byte[] b = ASN1Value.String2OID("1.3.6.1.4.1.1602.127.128");
            Assert.Equal(new byte[] { 0x2B, 6, 1, 4, 1, 0x8C, 0x42, 0x7F, 0x81, 0x00 }, b);
            Assert.Equal("1.3.6.1.4.1.1602.127.128", ASN1Value.OID2String(b));
        }

        // Own integers (request ids) come back through Text; the agent's (a leading zero byte where
        // the top bit is set) through ToInteger.
        [Theory, InlineData(127, "7F"), InlineData(128, "0080"), InlineData(255, "00FF"), InlineData(256, "0100"), InlineData(65536, "010000")]
        public void IntegersAcrossByteBoundaries(int n, string agent)
        {
            Assert.Equal(n.ToString(), new ASN1Value(ASN_PDU.INTEGER, n).Text);
            Assert.Equal(n, new ASN1Value(ASN_PDU.Counter, Tools.ConvertToByteArray(agent)).ToInteger());
        }

        // Own integers keep their sign for the agent: 128 is not -128, -129 is not 127.
        [Fact]
        public void OwnIntegersKeepTheirSign()
        {
            foreach (int n in new[] { 128, 55555, -1, -129, -70000 })
                Assert.Equal(n, new ASN1Value(ASN_PDU.INTEGER, n).ToInteger());
        }

        [Fact]
        public void SocketSendsAndRaisesTheAgentsReply()
        {
            var s = new snmpSocket();
            SNMPMessage reply = null;
            IPAddress from = null;
            s.OnReceive += (o, e) => { from = e.ip; reply = new SNMPMessage(e.Data); };
            var m = new SNMPMessage(ASN_PDU.SNMP_GetRequest, "1.3.6.1.2.1.43.5.1.1.16.1") { RequestId = 4711 };
            Assert.True(s.SendPacket(Agent, m.Binary));
            Assert.True(Until(() => reply != null));
            Assert.Equal(Agent, from);
            Assert.Equal(ASN_PDU.SNMP_GetResponse, reply.Command);
            Assert.Equal(4711, reply.RequestId);
            Assert.Equal("Test MFP 123", reply.Values[0].Value.Text);
        }

        // M2; the third request asks two OIDs with the same next OID; the fourth goes to an address
        // where no agent answers: it ends after the timeout.
        [Fact]
        public void RequestOidsGetGetNextAndTimeout()
        {
            var c = new Clicks_Manager.SNMP_Communication();
            var get = new Dictionary<string, string> { { "1.3.6.1.2.1.43.5.1.1.17.1", null } };
            Assert.True(c.RequestOIDs(Agent, get, false));
            Assert.Equal("RS1234567", get["1.3.6.1.2.1.43.5.1.1.17.1"]);
            var next = new Dictionary<string, string> { { "1.3.6.1.2.1.43.5.1.1.16", null } };
            c.RequestOIDs(Agent, next, true);
            Assert.Equal("Test MFP 123", next["1.3.6.1.2.1.43.5.1.1.16.1"]);
            var twice = new Dictionary<string, string> { { "1.3.6.1.2.1.43.5.1.1.16", null }, { "1.3.6.1.2.1.43.5.1.1.16.0", null } };
            var none = new Dictionary<string, string> { { "1.3.6.1.2.1.1.1.0", null } };
            var t = new Thread(() => { c.RequestOIDs(Agent, twice, true); c.RequestOIDs(IPAddress.Parse("127.0.0.9"), none, false); }) { IsBackground = true };
            t.Start();
            Assert.True(t.Join(3000));
            Assert.Equal("Test MFP 123", twice["1.3.6.1.2.1.43.5.1.1.16.1"]);
            Assert.Null(none["1.3.6.1.2.1.1.1.0"]);
        }
    }
}

using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Threading;
using Xunit;

namespace RENSALIN.Tests
{
    /// <summary>L12 discovery, across the veth pair to the peer namespace of stubs/private-net.sh.</summary>
    public class DiscoveryTests
    {
        static readonly IPAddress Peer = IPAddress.Parse(Environment.GetEnvironmentVariable("RENSALIN_TEST_PEER"));

        static bool Until(Func<bool> done) { return SnmpTests.Until(done, 10000); }

        [Fact]
        public void BroadcastFindsThePeerClicksBox()
        {
            DeviceCollection devices = new DeviceCollection();
            devices.SearchOnlineDevices(1000);
            SnmpTests.Stop(devices);
            Assert.Contains(devices, d => d.IP.Equals(Peer) && d.FoundHere == "Broadcast");
        }

        [Fact]
        public void DeviceSearcherFindsPeerAndReportsTheClicksBoxGone()
        {
            DeviceSearcher s = new DeviceSearcher();
            Assert.True(Until(() => s.udpDevices.Any(d => Peer.Equals(d.IP)) && s.Copiers.ContainsKey(Peer)));
            Assert.True(SnmpTests.Until(() => s.DetectionFinished, 30000));
            // The searcher drops the peer's Device below; its poll is stopped with the others.
            Device[] found = s.udpDevices.ToArray();
            var removed = new BlockingCollection<string>();
            s.OnDeviceRemoved += (ip, type) => removed.Add(ip + " " + type);
            // The peer goes away: a blackhole route inside the private namespace.
            Process.Start("ip", "route add blackhole " + Peer).WaitForExit();
            try
            {
                s.StartNewSearch();
                Assert.False(s.DetectionFinished);
                Assert.True(Until(() => removed.Contains(Peer + " udpDevice")));
                Assert.DoesNotContain(s.udpDevices, d => Peer.Equals(d.IP));
            }
            finally
            {
                Process.Start("ip", "route del blackhole " + Peer).WaitForExit();
                SnmpTests.Stop(found.Union(s.udpDevices.ToArray()), s.Copiers.Values.ToArray());
            }
        }

        [Fact]
        public void SearchDevicesNamesThePeerClicksBoxByItsMac()
        {
            Networking.SearchDevices.IP_Info peer = new Networking.SearchDevices().DoSearch().Single(i => i.IP.Equals(Peer));
            Assert.Equal("0050C2000002", peer.MAC);
            Assert.Equal(Networking.SearchDevices.DeviceClass.RENSALIN, peer.deviceclass);
            Assert.Equal("ClicksBox", peer.Name);
            Assert.Equal('!', peer.FoundStatus);
        }

        [Fact]
        public void FloodPingAnswersFromTheSubnetsHosts()
        {
            string[] subnet = Environment.GetEnvironmentVariable("RENSALIN_TEST_SUBNET").Split('/');
            // On a busy machine a reply can come after FloodPing's receive timeout, and the sweep is
            // made again, as a user searches again.
            IPAddress[] hosts = null;
            Assert.True(Until(() => (hosts = Networking.FloodPing(IPAddress.Parse(subnet[0]), ushort.Parse(subnet[1]))).Contains(Peer)));
            Assert.DoesNotContain(IPAddress.Parse(Environment.GetEnvironmentVariable("RENSALIN_TEST_LOCAL")), hosts);
        }
    }
}

using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using System.Windows.Forms;
using Xunit;

namespace RENSALIN.Tests
{
    /// <summary>
    /// Lizenz_Manager as started, in the stand-ins' network: the licence request (Z1) and the check
    /// of a licence file (Z2).
    /// </summary>
    public class LizenzManagerTests
    {
        static readonly string Request = Path.Combine(Global.ConfigDirectory, "LicenseRequest.txt");

        // Runs Lizenz_Manager's Main; returns the text of the box it shows, if any.
        static string Run(params string[] args)
        {
            string shown = null;
            var timer = new System.Windows.Forms.Timer { Interval = 100 };
            timer.Tick += (s, e) =>
            {
                foreach (MsgBox._MsgBox box in Application.OpenForms.OfType<MsgBox._MsgBox>().ToList())
                {
                    shown = string.Join(" ", box.MessageText);
                    box.Close();
                }
            };
            timer.Start();
            File.Delete(Request);
            Environment.SetEnvironmentVariable("RENSALIN_OUTBOX", Path.Combine(Path.GetTempPath(), "rensalin-outbox"));
            try
            {
                System.Reflection.Assembly.Load("Lizenz_Manager").EntryPoint.Invoke(null, new object[] { args });
            }
            finally
            {
                Environment.SetEnvironmentVariable("RENSALIN_OUTBOX", null);
                timer.Dispose();
            }
            return shown;
        }

        static bool Until(Func<bool> done) { return SnmpTests.Until(done, 10000); }

        [Fact]
        public void LicenceRequestListsTheCopierAndTheClicksBox()
        {
            Run();
            string[] request = File.ReadAllLines(Request);

            // The same request codes for the peer's SNMP agent and the ClicksBox at 10.77.0.3 alone.
            IPAddress peer = IPAddress.Parse(Environment.GetEnvironmentVariable("RENSALIN_TEST_PEER"));
            var copiers = new snmpCopierCollection();
            copiers.Add(peer);
            var devices = new DeviceCollection();
            devices.AddDevice(IPAddress.Parse("10.77.0.3"), "Online");
            Assert.True(Until(() => copiers[peer].InitFinished && devices.First().InitFinished));
            string[] codes = Licenses.GetLicenseRequest(new Licenses.LicenseData(), copiers, devices, null).TakeWhile(l => l.Length > 0).ToArray();
            SnmpTests.Stop(devices, copiers.Values.ToArray());

            Assert.Equal(6, codes.Length);
            Assert.Subset(request.ToHashSet(), codes.ToHashSet());
            Assert.Equal(new[] { "", "Program: Clicks", "Version: 0.0.0", "Licenses: 1" }, request.SkipWhile(l => l.Length > 0));
        }

        [Fact]
        public void LicenceFileForOtherDevicesIsRefused()
        {
            string file = Path.Combine(Path.GetTempPath(), "Clicks.lic");
            // Codes of a request, not of a licence for the devices found.
            File.WriteAllLines(file, new[] { "Serial=4711", "Licence=Type2", "nBiwgnChEDzanneJMJMrvHYvYt2zyEgg17PGSzyafD4=" });
            Assert.Equal(Global.lng["InvalidLicense"], Run(Licenses.pNameClicks, "1.0", "1", file));
        }
    }
}

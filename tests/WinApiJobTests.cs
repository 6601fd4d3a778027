/*
 * Exercises the jobs done through Windows DLL calls. These are reading and writing Clicks.ini
 * through Copiers and IniClass, looking up the adapter of a local IPv4 address, writing a mail
 * with an attachment into an outbox folder, and showing a message box and reading back the pressed
 * button. File tests each get a fresh temp folder from NewDir.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Windows.Forms;
using Xunit;

namespace RENSALIN.Tests
{
    /// <summary>
    /// The jobs that rest on the Windows DLL calls, which stubs/winapi stands in for under Mono:
    /// Clicks.ini (L1), the adapter list (L12), mail (L15) and MsgBox icons (L18).
    /// </summary>
    public class WinApiJobTests
    {
        static string NewDir()
        {
            // GetRandomFileName gives each test its own folder name.
            string dir = Path.Combine(Path.GetTempPath(), "rensalin-" + Path.GetRandomFileName());
            Directory.CreateDirectory(dir);
            return dir;
        }

        [Fact]
        public void CopiersLoadsClicksSettingsAndCopierSections()
        {
            string dir = NewDir();
            // The space around '=' in the Interval line and the quotes around the Model value must
            // not reach the parsed values.
            File.WriteAllText(Path.Combine(dir, "Clicks.ini"), "[Clicks]\r\nCopiersPerPage=4\r\nInterval = 1000\r\nuseDatabase=1\r\n" +
                "[1]\r\nInfo=Kopierer 1\r\nModel=\"MX 2600\"\r\nIP=127.0.0.2\r\nSNMP=0\r\n\r\n[7]\r\nInfo=Kopierer 7\r\n");
            // The path as ConfigDir.GetPath joins it.
            Copiers copiers = new Copiers(dir + "\\Clicks.ini");
            Assert.Equal(4u, copiers.MaxCopiersPerPage);
            Assert.Equal(1000u, copiers.Interval);
            Assert.True(copiers.UseDataBase);
            // Sections [1] and [7] become copiers in file order; [Clicks] holds settings and is
            // not a copier.
            Assert.Equal(new ushort[] { 1, 7 }, copiers.CopArr.Select(c => c.No));
            Assert.Equal("MX 2600", copiers.CopArr[0].Model);
            Assert.Equal(IPAddress.Parse("127.0.0.2"), copiers.CopArr[0].IP);
            // SNMP=0 reads as false.
            Assert.False(copiers.CopArr[0].SNMP);
            Assert.Equal("Kopierer 7", copiers.CopArr[1].Info);
        }

        [Fact]
        public void IniClassWritesValueAndReadsItBack()
        {
            string path = Path.Combine(NewDir(), "Clicks.ini");
            File.WriteAllText(path, "[Clicks]\r\nInterval=300\r\n");
            IniClass ini = new IniClass(path);
            // Section and key names match regardless of case, so this updates [Clicks] instead of
            // adding a section, as the count of 2 shows.
            Assert.True(ini.WriteIniValue("clicks", "INTERVAL", "600"));
            Assert.True(ini.WriteIniValue("2", "Info", "Kopierer 2"));
            string[] sections = null;
            Assert.Equal(2, ini.GetSections(ref sections));
            Assert.Equal(new[] { "Clicks", "2" }, sections);
            Assert.Equal("600", ini.GetIniValue("Clicks", "Interval"));
            Assert.Equal("Kopierer 2", ini.GetIniValue("2", "info"));
        }

        [Fact]
        public void NetworkAdapterInfoListsInterfaceWithAddressAndMask()
        {
            // The first IPv4 address on an Ethernet interface; First throws on a machine without
            // one.
            UnicastIPAddressInformation expected = NetworkInterface.GetAllNetworkInterfaces()
                .Where(n => n.NetworkInterfaceType == NetworkInterfaceType.Ethernet)
                .SelectMany(n => n.GetIPProperties().UnicastAddresses)
                .First(u => u.Address.AddressFamily == AddressFamily.InterNetwork);
            // The adapter list is indexed by IP address.
            Networking.NetworkAdapterInfo.NetworkAdapter adapter = Networking.NetworkAdapterInfo.GetInterfaces()[expected.Address];
            Assert.Equal(expected.Address, adapter.IP);
            Assert.Equal(expected.IPv4Mask, adapter.SubnetMask);
        }

        [Fact]
        public void MapiMailPutsMessageWithAttachmentIntoOutbox()
        {
            string dir = NewDir(), outbox = Path.Combine(dir, "outbox"), file = Path.Combine(dir, "Anfrage.txt");
            File.WriteAllText(file, "Lizenzanfrage");
            // Points the mail job at a folder, and the finally block clears it again so later
            // tests do not see it.
            Environment.SetEnvironmentVariable("RENSALIN_OUTBOX", outbox);
            try
            {
                MapiMail.SendMail(new[] { "lizenz@example.com" }, null, null, "Lizenz", "Bitte um Lizenz", new[] { file });
            }
            finally
            {
                Environment.SetEnvironmentVariable("RENSALIN_OUTBOX", null);
            }
            string mail = Directory.GetDirectories(outbox).Single();
            // Recipient, subject and attachment name come before the blank line, and the body
            // follows it.
            Assert.Equal("To: lizenz@example.com\nSubject: Lizenz\nAttachment: Anfrage.txt\n\nBitte um Lizenz\n",
                File.ReadAllText(Path.Combine(mail, "message.txt")));
            Assert.Equal("Lizenzanfrage", File.ReadAllText(Path.Combine(mail, "Anfrage.txt")));
        }

        [Fact]
        public void MsgBoxShowsTextWithIconAndReturnsPressedButton()
        {
            string[] text = null;
            Image icon = null;
            // Presses "No" once the box is up; the box has no other way to close.
            Timer timer = new Timer { Interval = 100 };
            timer.Tick += (s, e) =>
            {
                // ToList copies the open forms, because clicking closes the box and changes
                // OpenForms during the loop.
                foreach (MsgBox._MsgBox box in Application.OpenForms.OfType<MsgBox._MsgBox>().ToList())
                {
                    text = box.MessageText;
                    icon = box.Controls.OfType<PictureBox>().Single().Image;
                    box.Controls.OfType<Button>().Single(b => b.DialogResult == DialogResult.No).PerformClick();
                }
            };
            timer.Start();
            DialogResult result = MsgBox.Show("Frage", SystemIcons.Question, MessageBoxButtons.YesNo, "Weiter?");
            // Dispose also stops the timer, so it no longer ticks in later tests.
            timer.Dispose();
            Assert.Equal(DialogResult.No, result);
            Assert.Equal(new[] { "Weiter?" }, text);
            Assert.NotNull(icon);
        }
    }
}

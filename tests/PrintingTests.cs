using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using Xunit;

namespace RENSALIN.Tests
{
    /// <summary>L13 printing RAW and LPR against the printer stand-ins.</summary>
    public class PrintingTests
    {
        static readonly string Jobs = Environment.GetEnvironmentVariable("RENSALIN_PRINTER_JOBS");

        // Runs print, expects "" and returns the text of the new job file ending in suffix.
        static string Job(string suffix, Func<string> print)
        {
            string[] before = Directory.GetFiles(Jobs);
            Assert.Equal("", print());
            for (int i = 0; i < 100; i++, Thread.Sleep(20))
                foreach (string f in Directory.GetFiles(Jobs).Except(before))
                    if (f.EndsWith(suffix) && Path.GetFileName(f).StartsWith("job")) return File.ReadAllText(f);
            return null;
        }

        [Fact]
        public void RawFileAndLprJobsReachThePrinter()
        {
            IPAddress printer = IPAddress.Parse("127.0.0.6");
            string file = Path.GetTempFileName();
            File.WriteAllText(file, "Seite 2");
            Assert.Equal("Seite 1", Job(".raw", () => Printing.PrintTextRaw(printer, "Seite 1")));
            Assert.Equal("Seite 2", Job(".raw", () => Printing.PrintFileRaw(printer, file)));
            Assert.Equal("Seite 3", Job("-print.lpd", () => Printing.PrintTextLpr(printer, "Seite 3")));
            Assert.Equal("HClicks-Scanner\nPclicks\nfdName-ClicksData\nUdName-ClicksData\nNTest-Print\n",
                Job("-print.lpd.ctl", () => Printing.PrintTextLpr(printer, "Seite 4")));
            // A file held open without sharing cannot be read: an error, not success.
            using (new FileStream(file, FileMode.Open, FileAccess.Write, FileShare.None))
                Assert.Equal("Can't print file", Printing.PrintFileRaw(printer, file));
            File.Delete(file);
        }

        [Fact]
        public void PrintTextFallsBackToLprWhenRawIsRefused()
        {
            // 127.0.0.7: a printer with LPD only.
            Assert.Equal("Seite 5", Job("-print.lpd", () => Printing.PrintText(IPAddress.Parse("127.0.0.7"), "Seite 5")));
            // No printer at all: the error text, as on the RAW path.
            Assert.Equal("Can't connect", Printing.PrintText(IPAddress.Parse("127.0.0.9"), "Seite 6"));
        }
    }
}

/*
 * Sets up a throwaway Clicks data folder, starts the Clicks_Report program in a domain of its own,
 * and checks its form by reflection. ReportData is the class fixture: its constructor copies the
 * shipped Clicks.ini and writes one counter database and two monthly transaction databases, and
 * Dispose removes what it created. Each ReportTests check passes its steps to Run. Run stores the
 * steps in the new domain, lets Arm start a timer there, and then executes the program. The steps
 * run on the open form, and any exception comes back as text and is rethrown in the test domain.
 * ClickDatabaseTests works on temp files and needs no fixture.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Clicks_Report;
using Xunit;

namespace RENSALIN.Tests
{
    // The report finds Clicks.ini through ConfigDir.GetPath: beside the runner is not ours to write,
    // so the shipped one goes to GetPath's second place, CommonApplicationData/RENSALIN/Clicks, made
    // here and removed after. The data goes in as the suite writes it: DB_Counters, DB_Transactions.
    public sealed class ReportData : IDisposable
    {
        /// <summary>
        /// The test assembly's folder, where the shipped Clicks.ini and de.lng are expected.
        /// </summary>
        public static readonly string Bin = Path.GetDirectoryName(typeof(ReportData).Assembly.Location);
        public static readonly string Dir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "RENSALIN", "Clicks");
        /// <summary>
        /// The topmost folder the constructor created. It is Dir when RENSALIN already existed, and
        /// otherwise the RENSALIN folder, which Dispose deletes only if it is empty.
        /// </summary>
        readonly string made;

        public ReportData()
        {
            // Refuses an existing folder, so Dispose never deletes data this fixture did not
            // create.
            if (Directory.Exists(Dir)) throw new InvalidOperationException(Dir + " exists: left untouched");
            made = Directory.Exists(Path.GetDirectoryName(Dir)) ? Dir : Path.GetDirectoryName(Dir);
            Directory.CreateDirectory(Dir);
            // Throws if Clicks.ini is missing beside the tests, and that fails the fixture before
            // any test runs.
            File.Copy(Path.Combine(Bin, "Clicks.ini"), Path.Combine(Dir, "Clicks.ini"));
            DB_Counters db = new DB_Counters(Dir + "\\Clicks.cdb");
            // Counts above 127, which an int8 column holds as 64-bit values.
            db.IncrementCounters(1, new Counters { Copies = { A4_sw = 500 }, Scans = 2 });
            // The repeated increment sums copier 1 to 1000 black-and-white A4 copies and 4 scans,
            // the values the counters view is checked against.
            db.IncrementCounters(1, new Counters { Copies = { A4_sw = 500 }, Scans = 2 });
            // Copier 2 gets only colour prints, read back from its Total row as 3.
            db.IncrementCounters(2, new Counters { Prints = { A4_Color = 3 } });
            PriceListObject p = new PriceListObject("Test");
            // Price 0.10 per black-and-white A4 copy, which gives the sum row's price.
            p.Prices[0].copy_sw_a4 = 0.10M;
            // Each month's file gets one transaction (SaveTransaction stamps today's date).
            for (int m = -1; m <= 0; m++)
            {
                Customer c = new Customer { Pricelist = p };
                // With m = -1 there are 164 copies, and with m = 0 there are 169, so both months
                // together hold 333.
                c.Add(new Counters { Copies = { A4_sw = (uint)(169 + 5 * m) } });
                // Copier 2 + m is 1 in last month's file and 2 in this month's. Each file is named
                // by the yyMM of now shifted by m.
                new DB_Transactions(Dir + "\\Clicks-" + DateTime.Now.AddMonths(m).ToString("yyMM") + ".cdb").SaveTransaction(2 + m, c);
            }
        }

        public void Dispose()
        {
            // Recursive, so it also removes export.csv written by the CSV test.
            Directory.Delete(Dir, true);
            // The parent goes only if the constructor made it and nothing else has been put there
            // since.
            if (made != Dir && !Directory.EnumerateFileSystemEntries(made).Any()) Directory.Delete(made);
        }
    }

    /// <summary>
    /// xUnit builds one ReportData before the first test of this class and disposes it after the
    /// last, so all tests share the same data.
    /// </summary>
    public class ReportTests : IClassFixture<ReportData>
    {
        // The program as it starts, in a domain of its own with Clicks_Report as entry assembly: Main
        // shows the report, the steps run on it once it is up, then it closes.
        static void Run(Action<ClicksReport> steps)
        {
            // Reuses the current setup information, so the new domain resolves assemblies from the
            // same base folder.
            AppDomain d = AppDomain.CreateDomain("Clicks_Report", null, AppDomain.CurrentDomain.SetupInformation);
            try
            {
                d.SetData("steps", steps);
                // Arm runs inside the new domain, so Global.lng and the timer belong to the
                // program's domain, not the test's.
                d.DoCallBack(Arm);
                // This blocks until Main returns, which happens once the tick handler has closed
                // the form.
                d.ExecuteAssembly(typeof(ClicksReport).Assembly.Location);
                // Failures cross the domain boundary as text; rethrowing here makes the test fail
                // with the original message and stack.
                if (d.GetData("err") is string err) throw new Xunit.Sdk.XunitException(err);
            }
            finally { AppDomain.Unload(d); }
        }

        static void Arm()
        {
            // Language() looks beside the runner; the shipped de.lng is beside the tests.
            Global.lng = new Language(ReportData.Bin, "de.lng");
            // This is a Windows Forms timer, so it first ticks when the program's message loop is
            // running, after the form is shown.
            Timer t = new Timer { Interval = 100 };
            t.Tick += (s, e) =>
            {
                // Stopped first so the handler runs once, even when the steps run a modal dialog
                // that keeps pumping ticks.
                t.Stop();
                ClicksReport f = Application.OpenForms.OfType<ClicksReport>().Single();
                try { ((Action<ClicksReport>)AppDomain.CurrentDomain.GetData("steps"))(f); }
                catch (Exception ex) { AppDomain.CurrentDomain.SetData("err", ex.ToString()); }
                // The report's copiers (Global.CopData), and the poll of the ClicksBox that they name.
                SnmpTests.Stop(Global.CopData);
                // Closing the only report form ends the program's message loop, so ExecuteAssembly
                // can return.
                f.Close();
            };
            t.Start();
        }

        /// <summary>
        /// Looks up a private field by its designer name, such as "comboBox1"; GetField returns
        /// null for a name that does not exist.
        /// </summary>
        static T Get<T>(Form f, string name) =>
            (T)typeof(ClicksReport).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(f);

        /// <summary>
        /// Convert.ToString gives an empty string for a null cell, so the row filters never throw
        /// on empty cells.
        /// </summary>
        static string Cell(DataGridViewRow r, string col) => Convert.ToString(r.Cells[col].Value);

        /// <summary>
        /// Calls a protected handler that takes EventArgs, such as OnDropDown, as the control would
        /// on user input.
        /// </summary>
        static void Raise(Control c, string on) =>
            c.GetType().GetMethod(on, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(c, new object[] { EventArgs.Empty });

        [Fact]
        public void FormTextsComeFromTheLanguageFile()
        {
            Run(f =>
            {
                Assert.Equal("Zähler", Get<ComboBox>(f, "comboBox1").Items[0]);
                Assert.Equal("Exportieren...", Get<Button>(f, "button1").Text);
                Assert.StartsWith("RENSALIN® Clicks_Report (Version", f.Text);
                // A key that de.lng lacks comes back wrapped in '#'.
                Assert.Equal("#NoSuchKey#", f.lng["NoSuchKey"]);
            });
        }

        [Fact]
        public void CountersViewShowsSummedCountsPerCopierAndType()
        {
            Run(f =>
            {
                DataGridView g = Get<DataGridView>(f, "dataGridView1");
                // Back from the other view: the grid is bound already when the counters come in.
                Get<ComboBox>(f, "comboBox1").SelectedIndex = 1;
                Get<ComboBox>(f, "comboBox1").SelectedIndex = 0;
                Assert.Equal(17, g.Columns.Count);
                Assert.Equal(4, g.Rows.Count);
                DataGridViewRow p1 = g.Rows.Cast<DataGridViewRow>().Single(r => Cell(r, "Kopierer") == "1" && Cell(r, "Zählertyp") == "Periode");
                // 1000 is the fixture's two increments of 500.
                Assert.Equal("1000", Cell(p1, "A4-Kopien s/w"));
                // 4 is the fixture's 2 + 2 scans.
                Assert.Equal("4", Cell(p1, "Scans"));
                DataGridViewRow t2 = g.Rows.Cast<DataGridViewRow>().Single(r => Cell(r, "Kopierer") == "2" && Cell(r, "Zählertyp") == "Total");
                Assert.Equal("3", Cell(t2, "A4-Drucke Farbe"));
            });
        }

        [Fact]
        public void TransactionsViewOverTwoMonthsEndsWithSumRow()
        {
            Run(f =>
            {
                DataGridView g = Get<DataGridView>(f, "dataGridView1");
                // Moves From back a month so that both monthly files are read.
                Get<DateTimePicker>(f, "dateTimePicker1").Value = DateTime.Now.AddMonths(-1);
                Get<ComboBox>(f, "comboBox1").SelectedIndex = 1;
                // Two transactions plus the sum row.
                Assert.Equal(3, g.Rows.Count);
                DataGridViewRow sum = g.Rows[2];
                Assert.Equal("Summe", Cell(sum, "id"));
                // 164 + 169 copies from the two months.
                Assert.Equal("333", Cell(sum, "copy_a4_sw"));
                // 333 × 0.10, formatted as currency in the current culture, so the check holds on
                // any locale the form also uses.
                Assert.Equal(33.3.ToString("C"), Cell(sum, "price"));
                Assert.Equal(Color.LightPink, sum.DefaultCellStyle.BackColor);
            });
        }

        [Fact]
        public void FromUntilStaysOrderedAndRefillsTheGrid()
        {
            Run(f =>
            {
                DataGridView g = Get<DataGridView>(f, "dataGridView1");
                DateTimePicker from = Get<DateTimePicker>(f, "dateTimePicker1"), until = Get<DateTimePicker>(f, "dateTimePicker2");
                Get<ComboBox>(f, "comboBox1").SelectedIndex = 1;
                // The default range covers only this month's transaction, plus the sum row.
                Assert.Equal(2, g.Rows.Count);
                until.Value = from.Value.AddDays(-3);
                // Until set before From is moved up to From, so the range stays ordered.
                Assert.Equal(from.Value, until.Value);
                // Opens and closes the drop-down around the change, as a user picking a date does.
                // Afterwards last month's row is shown too, making 3 rows.
                Raise(from, "OnDropDown");
                from.Value = from.Value.AddMonths(-1);
                Raise(from, "OnCloseUp");
                Assert.Equal(3, g.Rows.Count);
            });
        }

        [Fact]
        public void CsvExportWritesHeaderAndQuotesText()
        {
            // Inside the fixture's folder, so Dispose deletes it.
            string csv = Path.Combine(ReportData.Dir, "export.csv");
            Run(f =>
            {
                using (Timer t = new Timer { Interval = 100 })
                {
                    // The SaveFileDialog is modal: the file name is typed into it while it runs.
                    t.Tick += (s, e) =>
                    {
                        // Any open form other than the report is taken as the save dialog. Until
                        // it appears, the tick returns and the timer keeps polling.
                        Form d = Application.OpenForms.Cast<Form>().FirstOrDefault(x => x != f);
                        if (d == null) return;
                        t.Stop();
                        // The dialog's editable combo box is where the file name is entered.
                        d.Controls.OfType<ComboBox>().Single(c => c.DropDownStyle == ComboBoxStyle.DropDown).Text = Path.Combine(ReportData.Dir, "export.csv");
                        d.AcceptButton.PerformClick();
                    };
                    t.Start();
                    // PerformClick does not return while the modal dialog is open; the timer's
                    // ticks fill it in and accept it.
                    Get<Button>(f, "button1").PerformClick();
                }
            });
            // Read only after Run returns, when the form has closed and the export is written.
            string[] lines = File.ReadAllLines(csv);
            Assert.StartsWith("\"ID\",\"Kopierer\",\"Zählertyp\",\"Infotext\",\"Datum\",\"A4-Kopien_s/w\"", lines[0]);
            // The header plus the four rows of the counters view.
            Assert.Equal(5, lines.Length);
            // Text fields are quoted and numbers are bare: copier 1, Periode, an empty Infotext
            // and a quoted date, ending in 1000 copies and 4 scans.
            Assert.Contains(lines, l => l.Contains(",1,\"Periode\",,\"") && l.EndsWith(",1000,0,0,0,0,0,0,0,0,0,4,0"));
        }
    }

    public class ClickDatabaseTests
    {
        [Fact]
        public void CountersPerTypeAndTransactionsRoundTrip()
        {
            // A GUID in the name keeps concurrent runs in separate folders.
            string dir = Path.Combine(Path.GetTempPath(), "RENSALIN-L4-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            try
            {
                DB_Counters db = new DB_Counters(Path.Combine(dir, "Clicks.cdb"));
                db.IncrementCounters(1, new Counters { Copies = { A4_sw = 500 } });
                Assert.True(db.IncrementCounters(1, new Counters { Copies = { A4_sw = 500 }, Faxes = 1 }));
                DateTime d = DateTime.Now;
                // Each type is checked for 1000 after the previous type was reset, so a reset must
                // clear only its own counter type.
                foreach (DB_Counters.CounterTypes t in new[] { DB_Counters.CounterTypes.Day, DB_Counters.CounterTypes.Week, DB_Counters.CounterTypes.Periode, DB_Counters.CounterTypes.Total })
                {
                    // d is passed by ref, so GetCounter may change it.
                    Counters c = db.GetCounter(1, t, ref d);
                    Assert.Equal(1000u, c.Copies.A4_sw);
                    Assert.Equal(1u, c.Faxes);
                    Assert.True(db.ResetCounter(1, t));
                    Assert.Equal(0u, db.GetCounter(1, t, ref d).Copies.A4_sw);
                }
                // A copier that was never incremented reads as 0.
                Assert.Equal(0u, db.GetCounter(2, DB_Counters.CounterTypes.Total, ref d).Copies.A4_sw);

                DB_Transactions tr = new DB_Transactions(Path.Combine(dir, "Clicks-" + d.ToString("yyMM") + ".cdb"));
                Customer cst = new Customer();
                cst.Add(new Counters { Prints = { A4_sw = 169 } });
                Assert.True(tr.SaveTransaction(3, cst));
                // A range from d to d holds today's single saved transaction.
                System.Data.DataRow row = tr.GetTransactions(d, d).Rows.Cast<System.Data.DataRow>().Single();
                // Integer columns come back as long.
                Assert.Equal(169L, row["print_a4_sw"]);
                Assert.Equal(3L, row["copier"]);
                // A range starting tomorrow returns no rows.
                Assert.Empty(tr.GetTransactions(d.AddDays(1), d.AddDays(2)).Rows);
            }
            finally { Directory.Delete(dir, true); }
        }

        [Fact]
        public void DoubleColumnAndValueWithEqualsSignRoundTrip()
        {
            string file = Path.Combine(Path.GetTempPath(), "RENSALIN-L4-" + Guid.NewGuid().ToString("N") + ".cdb");
            try
            {
                ClicksDataBase db = new ClicksDataBase(ClicksDataBase.DataBaseType.SQLite, file, "", "", "");
                Assert.True(db.CheckTable("t", new[] { "id INTEGER PRIMARY KEY AUTOINCREMENT", "rate double", "note varchar(32)" }));
                // The note value contains '=' itself, so the pair must reach the insert with its
                // value intact.
                Assert.True(db.SQL_DoCommand(ClicksDataBase.GetInsertString("t", new System.Collections.Generic.List<string> { "rate=2.5", "note='a=b'" })));
                System.Data.DataRow row = db.SQL_GetData("SELECT * FROM t;").Rows[0];
                Assert.Equal(2.5, row["rate"]);
                Assert.Equal("a=b", row["note"]);
            }
            finally { File.Delete(file); }
        }

        [Fact]
        public void CostCentreCachesCompareByNumber()
        {
            KST_Cache a = new KST_Cache(), b = new KST_Cache();
            a.SetKST(new KST_Data { No = 5 });
            b.SetKST(new KST_Data { No = 5 });
            // The two caches are separate objects holding the same cost centre number 5, and they
            // compare as 0.
            Assert.Equal(0, a.Compare(b));
        }
    }
}

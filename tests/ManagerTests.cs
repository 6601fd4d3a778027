/*
 * Drives the Clicks_Manager price dialog DlgEditPrices through its controls. Each test gets a new
 * temporary config folder with an INI file and two saved price lists. Global.lng and
 * Global.CopData are swapped for the test and restored in Dispose. Get and Call reach private
 * fields and handlers by reflection, so renaming them breaks these tests. OnModal arms a timer
 * before a click that opens a modal dialog, because PerformClick does not return until that dialog
 * closes. Typed input is sent to WndProc as WM_CHAR (0x102) messages.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Clicks_Manager;
using Xunit;

namespace RENSALIN.Tests
{
    // Clicks_Manager's price dialog, driven through its controls under Xvfb (M1, L2, L20).
    public class ManagerTests : IDisposable
    {
        /// <summary>
        /// The globals are saved here so Dispose can restore them for the other test classes.
        /// </summary>
        readonly Language lng = Global.lng;
        readonly Copiers copData = Global.CopData;
        /// <summary>
        /// A GUID gives each test instance its own folder, so instances never share files.
        /// </summary>
        readonly string dir = Path.Combine(Path.GetTempPath(), "i8-" + Guid.NewGuid().ToString("N"));
        readonly DlgEditPrices dlg;

        // A config folder as the program finds it: Clicks.ini and a Clicks.xml that the project writes.
        public ManagerTests()
        {
            Directory.CreateDirectory(dir);
            File.WriteAllText(Path.Combine(dir, "Clicks.ini"), "[Clicks]\n");
            PriceListsCollection pl = new PriceListsCollection();
            pl.PriceLists.Add(new PriceListObject("Default"));
            pl.PriceLists.Add(new PriceListObject("Service"));
            // Default's first step costs 0.10 for A4 and 0.20 for A3, the base of the billing sums
            // checked below.
            pl["Default"].Prices[0].copy_sw_a4 = 0.10M;
            pl["Default"].Prices[0].copy_sw_a3 = 0.20M;
            pl.SaveToFile(Path.Combine(dir, "Clicks.xml"));
            // The German texts are asserted, so de.lng is loaded from the folder of the test
            // assembly.
            Global.lng = new Language(Path.GetDirectoryName(typeof(ManagerTests).Assembly.Location), "de.lng");
            Global.CopData = new Copiers(Path.Combine(dir, "Clicks.ini"));
            dlg = new DlgEditPrices();
            // Show rather than ShowDialog, so the test keeps running on the same thread while the
            // dialog is open.
            dlg.Show();
        }

        public void Dispose()
        {
            dlg.Dispose();
            Global.lng = lng;
            Global.CopData = copData;
            Directory.Delete(dir, true);
        }

        /// <summary>
        /// Reads a private instance field of the dialog by name; it throws if the name no longer
        /// exists.
        /// </summary>
        T Get<T>(string name) { return (T)typeof(DlgEditPrices).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(dlg); }
        void Call(string handler, object sender, EventArgs e) { typeof(DlgEditPrices).GetMethod(handler, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(dlg, new[] { sender, e }); }

        // A text without its key in de.lng shows as "#key#".
        static string Texts(Control c) { string s = c.Text; foreach (Control k in c.Controls) s += "|" + Texts(k); return s; }

        // Runs the action on the modal form (DlgRename, MessageBox) once it is open.
        static void OnModal(Action<Form> act)
        {
            // A Windows Forms timer ticks on the UI thread, so it still fires inside the modal
            // dialog's message loop.
            Timer t = new Timer { Interval = 100 };
            t.Tick += (s, e) => {
                // The last open form is the newest one; while it is still the price dialog, the
                // modal has not opened yet and the tick waits.
                Form f = Application.OpenForms[Application.OpenForms.Count - 1];
                if (f is DlgEditPrices) return;
                // The timer stops before the action, so the action runs only once.
                t.Stop();
                act(f);
            };
            t.Start();
        }

        [Fact]
        public void ListsLoadedStepAddedDerivedSavedAndBilled()
        {
            ComboBox lists = Get<ComboBox>("comPricelists");
            Assert.Equal(new object[] { "Default", "Service" }, new object[] { lists.Items[0], lists.Items[1] });
            Assert.Equal("Preislisten", dlg.Text);
            DataGridView dgv = Get<DataGridView>("dgv");
            // No '#' anywhere means every control text found its key in de.lng.
            Assert.DoesNotContain("#", Texts(dlg));
            foreach (DataGridViewColumn col in dgv.Columns) Assert.DoesNotContain("#", col.HeaderText);
            foreach (ToolStripItem it in Get<ContextMenuStrip>("contextMenuStrip1").Items) Assert.DoesNotContain("#", it.Text);
            Get<Button>("btAddDiscountStep").PerformClick();
            Assert.Equal(2, dgv.Rows.Count);
            // The new step starts at quantity 101 with A4 at 0,05; A3 is left for the context menu
            // to derive.
            dgv.Rows[1].Cells["TabAnz"].Value = "101";
            dgv.Rows[1].Cells["TabA4"].Value = "0,05";
            // Right click on the step, then "recalculate discounts" in the context menu (Mono's
            // ToolStripItem.PerformClick does not raise the strip's ItemClicked).
            Call("dataGridView1_CellMouseDown", dgv, new DataGridViewCellMouseEventArgs(1, 1, 0, 0, new MouseEventArgs(MouseButtons.Right, 1, 0, 0, 0)));
            ContextMenuStrip menu = Get<ContextMenuStrip>("contextMenuStrip1");
            Call("contextMenuStrip1_ItemClicked", menu, new ToolStripItemClickedEventArgs(menu.Items["rabatteNeuBerechnen"]));
            Assert.Equal("0,10 €", dgv.Rows[1].Cells["TabA3"].Value);
            // The dialog's own Save button sets the result that the following lines check.
            Get<Button>("btSave").PerformClick();
            // What Program.Main does when the dialog closes.
            if (dlg.DialogResult == DialogResult.OK && dlg.PricesChanged)
                Global.CopData.prices.SaveToFile(Global.CopData.ConfigDir + "Clicks.xml");
            // A new Copiers object reads the lists back from disk, so the check covers what was
            // saved and not the objects in memory.
            PriceListsCollection back = new Copiers(Path.Combine(dir, "Clicks.ini")).prices;
            Assert.Equal(new[] { "Default", "Service" }, back.Names);
            Counters c = new Counters();
            c.Copies.A4_sw = 150;
            c.Copies.A3_sw = 101;
            // 100 A4 at 0,10 + 50 at 0,05; 100 A3 at 0,20 + 1 at the derived 0,10.
            Assert.Equal(12.50M + 20.10M, back["Default"].CalcSum(c));
        }

        [Fact]
        public void ListsAddedCopiedRenamedAndDeleted()
        {
            ComboBox lists = Get<ComboBox>("comPricelists");
            // The copy of Default takes the default name, and the next new list gets "1" appended
            // because that name is taken.
            Get<Button>("btAddCopy").PerformClick();
            Get<Button>("btAdd").PerformClick();
            Assert.Equal(new[] { "Default", "Service", "Neue Preisliste", "Neue Preisliste1" }, Global.CopData.prices.Names);
            Assert.Equal(0.10M, Global.CopData.prices["Neue Preisliste"].Prices[0].copy_sw_a4);
            Assert.Equal("Neue Preisliste1", lists.Text);
            bool refused = false;
            string texts = null;
            // Armed before btRename is clicked, since that click blocks until the rename dialog
            // closes.
            OnModal(f => {
                DlgRename r = (DlgRename)f;
                texts = Texts(r);
                // "service" differs from "Service" only in case and is still refused: the dialog
                // stays visible.
                r.tbName.Text = "service";
                r.AcceptButton.PerformClick();
                refused = r.Visible;
                r.tbName.Text = "Extra";
                r.AcceptButton.PerformClick();
            });
            Get<Button>("btRename").PerformClick();
            Assert.True(refused);
            Assert.Equal("Umbenennen|Name der Preisliste:|Neue Preisliste1|OK|Abbrechen", texts);
            Assert.Equal("Extra", lists.Text);
            Assert.Equal(new[] { "Default", "Service", "Neue Preisliste", "Extra" }, Global.CopData.prices.Names);
            // Three deletes leave one list; the fourth delete, on the last list, must show an
            // error box titled "Fehler" and keep Default.
            for (int i = 0; i < 3; i++)
                Get<Button>("btDelete").PerformClick();
            string shown = null;
            OnModal(f => { shown = f.Text; f.Close(); });
            Get<Button>("btDelete").PerformClick();
            Assert.Equal("Fehler", shown);
            Assert.Equal(new[] { "Default" }, Global.CopData.prices.Names);
        }

        // A key that picks another list, then leaving the box (in Windows' order: the key before
        // the type-ahead), and Return in the box, then leaving it: each list keeps its name, its
        // entry and its prices, the grid's edits included.
        [Fact]
        public void ListBoxKeysKeepEachListsNameAndPrices()
        {
            ComboBox lists = Get<ComboBox>("comPricelists");
            DataGridView dgv = Get<DataGridView>("dgv");
            dgv.Rows[0].Cells["TabA4"].Value = "0,12";
            // 'S' first, then the selection change, as the type-ahead would pick Service after the
            // key.
            Call("comPricelists_KeyPress", lists, new KeyPressEventArgs('S'));
            lists.SelectedIndex = 1;
            Call("comPricelists_Leave", lists, EventArgs.Empty);
            lists.SelectedIndex = 0;
            dgv.Rows[0].Cells["TabA4"].Value = "0,15";
            MethodInfo wndProc = typeof(Control).GetMethod("WndProc", BindingFlags.NonPublic | BindingFlags.Instance);
            // WM_CHAR with 13 is Return typed in the box; leaving the box afterwards must keep the
            // grid edit 0,15 on Default.
            wndProc.Invoke(lists, new object[] { Message.Create(lists.Handle, 0x102, (IntPtr)13, IntPtr.Zero) });
            Call("comPricelists_Leave", lists, EventArgs.Empty);
            // Only the box shows the new order; the price lists keep their stored order and their
            // own prices.
            Assert.Equal(new object[] { "Service", "Default" }, lists.Items.Cast<object>());
            Assert.Equal(new[] { "Default", "Service" }, Global.CopData.prices.Names);
            Assert.Equal(0.15M, Global.CopData.prices["Default"].Prices[0].copy_sw_a4);
            Assert.Equal(0M, Global.CopData.prices["Service"].Prices[0].copy_sw_a4);
        }

        [Fact]
        public void GridCellsTakeTypedValues()
        {
            DataGridView dgv = Get<DataGridView>("dgv");
            Get<Button>("btAddDiscountStep").PerformClick();
            Get<Button>("btAddDiscountStep").PerformClick();
            MethodInfo wndProc = typeof(Control).GetMethod("WndProc", BindingFlags.NonPublic | BindingFlags.Instance);
            foreach (string[] typed in new[] { new[] { "TabAnz", "250" }, new[] { "TabA4", "0,04" } })
            {
                // Each typed value goes through a real editing control, not through the cell's
                // Value.
                dgv.CurrentCell = dgv.Rows[1].Cells[typed[0]];
                dgv.BeginEdit(true);
                Control ed = dgv.EditingControl;
                foreach (char c in typed[1])
                    wndProc.Invoke(ed, new object[] { Message.Create(ed.Handle, 0x102, (IntPtr)c, IntPtr.Zero) });
                dgv.EndEdit();
            }
            // Pumping messages lets the re-sort run after both edits, so the row with quantity 250
            // and A4 0,04 moves to index 2 as one row.
            Application.DoEvents();
            // The typed quantity is sorted in after its edit: steps 1, 2, 250.
            Assert.Equal(250UL, dgv.Rows[2].Cells["TabAnz"].Value);
            Assert.Equal("0,04 €", dgv.Rows[2].Cells["TabA4"].Value);
        }
    }
}

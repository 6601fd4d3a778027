/*
 * Edits the named price lists in Global.CopData.prices. A combo box picks the list, the option
 * controls hold settings for the whole list, and the grid holds one row per discount step, keyed
 * by the count in TabAnz, with a price and an article number per kind of job. LoadPriceList copies
 * the list named by the combo text into the controls, and SavePriceList writes the controls back
 * under a given name, creating the list if that name is missing. Switching, adding, copying,
 * deleting or renaming a list first saves the grid into the list it came from; lstIndex records
 * that list and is set to -1 whenever the grid no longer belongs to that entry. PricesChanged
 * tells the caller that something was edited or saved.
 */
using System;
using System.Windows.Forms;
using System.ComponentModel;
using System.Drawing;
using System.Collections.Generic;
using RENSALIN;

namespace Clicks_Manager {
    public partial class DlgEditPrices : Form {
        /// <summary>
        /// Fills the combo with every list name and selects "Default", or the first entry if
        /// "Default" is missing; the selection change already loads the grid through
        /// comPricelists_SelectedIndexChanged.
        /// </summary>
        public DlgEditPrices() {
            InitializeComponent();
            lng.ChangeControlTexts(Controls);
            lng.ChangeControlTexts((Control)contextMenuStrip1);   //(Control) damit Language das nicht als Controls-Collection erkennt

            comPricelists.Items.Clear();
            if (Global.CopData.prices.PriceLists.Count > 0) {
                foreach (PriceListObject p in Global.CopData.prices.PriceLists) {
                    comPricelists.Items.Add(p.name);
                }
                // IndexOf gives -1 for a missing name, which is clamped to 0 here; the same clamp
                // catches "Default" when it is already the first entry.
                int i = comPricelists.Items.IndexOf("Default"); if (i <= 0) i = 0;
                comPricelists.SelectedItem = comPricelists.Items[i];
                if (comPricelists.SelectedItem == null) comPricelists.SelectedItem = comPricelists.Items[0];
            }

            // With no lists at all the combo text is empty and LoadPriceList only clears the grid.
            LoadPriceList();
            // Loading sets the check boxes, whose CheckedChanged handlers set PricesChanged, so
            // the flag is cleared last to start the dialog unchanged.
            PricesChanged = false;
        }

        private Language lng = Global.lng;
        /// <summary>
        /// The getter returns the combo text. The setter selects the entry with the given name; for
        /// an unknown name IndexOf gives -1, the indexer throws, and the catch leaves the selection
        /// as it was.
        /// </summary>
        public string SelectedPriceList {
            get {
                return comPricelists.Text;
            }
            set {
                try {
                    comPricelists.SelectedItem = comPricelists.Items[comPricelists.Items.IndexOf(value)];
                }
                catch { }
            }
        }
        /// <summary>
        /// Set by every edit handler and by SavePriceList, and never cleared after construction.
        /// </summary>
        public bool PricesChanged;
        /// <summary>
        /// Reset to 0 after each context menu command, and -1 after a right-click on a column
        /// header.
        /// </summary>
        private int MenuRowIndex; // ist tatsächlich die Zeile, in der der letzte Rechtsklick stattfand!
        /// <summary>
        /// Rows are removed before any option control is set, so column visibility handlers that
        /// fire during loading act on an empty grid.
        /// </summary>
        private void LoadPriceList() {
            while (dgv.Rows.Count > 0) {
                dgv.Rows.RemoveAt(0); //nötig, um alle Rows zu löschen!
            }
            // Nothing more is loaded when the indexer yields no list for the combo text.
            PriceListObject pl = Global.CopData.prices[comPricelists.Text];
            if (pl == null) return;

            cbSepPrintPrice.Checked = pl.sep_print;
            cbTenth.Checked = pl.tenth;
            cbBackDiscounts.Checked = pl.backward;
            // Two options are stored inverted: the check box means separate A3 prices while the
            // list stores a3_double, and cbFlatAdding is the negation of FlatAdding; SavePriceList
            // inverts both back.
            cbSepA3Price.Checked = !pl.a3_double;
            cbSepA3Discount.Checked = pl.a3_sep_discount;
            cbIntelligentDiscount.Checked = pl.IntelligentDiscount;
            cbPrintPlusCopy.Checked = pl.PrintPricesAddCopies;
            pbPrintCharge.Value = pl.PrintCharge;
            pbScanCharge.Value = pl.ScanCharge;

            cbFlatAdding.Checked = !pl.FlatAdding;
            pbBasePrice.Value = pl.UsageStartCharge;
            nbBaseTime.Value = pl.UsageStartPeriode;
            pbAddPrice.Value = pl.UsagePeriodeCharge;
            nbAddTime.Value = pl.UsagePeriode;

            rbSingleColorSW.Checked = false;
            rbSingleColorFC.Checked = false;
            rbSingleColorSep.Checked = false;
            // Three radio buttons encode two flags: sw_1col selects rbSingleColorSW, else sep_1col
            // selects rbSingleColorFC, else rbSingleColorSep. If both flags are set, SW wins, and
            // the next save clears sep_1col.
            if (pl.sw_1col) {
                rbSingleColorSW.Checked = true;
            }
            else if (pl.sep_1col) {
                rbSingleColorFC.Checked = true;
            }
            else {
                rbSingleColorSep.Checked = true;
            }
            // A list without steps gets a step for count 1 here, so the grid always has a first
            // row to serve as the base for CalcDiscounts; this changes the stored list even if it
            // is never saved.
            if (pl.Prices.Count == 0) {
                pl.Add(1);
            }
            for (int i = 0; i < pl.Prices.Count; ++i) {
                int ind = dgv.Rows.Add();
                dgv.Rows[ind].Cells["TabAnz"].Value = pl.Prices[i].no;
                dgv.Rows[ind].Cells["TabA4"].Value = pl.Prices[i].copy_sw_a4;
                dgv.Rows[ind].Cells["TabArtA4"].Value = pl.Prices[i].art_copy_sw_a4;
                dgv.Rows[ind].Cells["TabA3"].Value = pl.Prices[i].copy_sw_a3;
                dgv.Rows[ind].Cells["TabArtA3"].Value = pl.Prices[i].art_copy_sw_a3;
                dgv.Rows[ind].Cells["Tab1FA4"].Value = pl.Prices[i].copy_1c_a4;
                dgv.Rows[ind].Cells["TabArt1FA4"].Value = pl.Prices[i].art_copy_1c_a4;
                dgv.Rows[ind].Cells["Tab1FA3"].Value = pl.Prices[i].copy_1c_a3;
                dgv.Rows[ind].Cells["TabArt1FA3"].Value = pl.Prices[i].art_copy_1c_a3;
                dgv.Rows[ind].Cells["TabFA4"].Value = pl.Prices[i].copy_c_a4;
                dgv.Rows[ind].Cells["TabArtFA4"].Value = pl.Prices[i].art_copy_c_a4;
                dgv.Rows[ind].Cells["TabFA3"].Value = pl.Prices[i].copy_c_a3;
                dgv.Rows[ind].Cells["TabArtFA3"].Value = pl.Prices[i].art_copy_c_a3;
                dgv.Rows[ind].Cells["TabPA4"].Value = pl.Prices[i].print_sw_a4;
                dgv.Rows[ind].Cells["TabArtPA4"].Value = pl.Prices[i].art_print_sw_a4;
                dgv.Rows[ind].Cells["TabPA3"].Value = pl.Prices[i].print_sw_a3;
                dgv.Rows[ind].Cells["TabArtPA3"].Value = pl.Prices[i].art_print_sw_a3;
                dgv.Rows[ind].Cells["TabPFA4"].Value = pl.Prices[i].print_c_a4;
                dgv.Rows[ind].Cells["TabArtPFA4"].Value = pl.Prices[i].art_print_c_a4;
                dgv.Rows[ind].Cells["TabPFA3"].Value = pl.Prices[i].print_c_a3;
                dgv.Rows[ind].Cells["TabArtPFA3"].Value = pl.Prices[i].art_print_c_a3;
                dgv.Rows[ind].Cells["TabScan"].Value = pl.Prices[i].scan_a4;
                dgv.Rows[ind].Cells["TabArtScan"].Value = pl.Prices[i].art_scan_a4;
            }
            // Sorting by count keeps row 0 as the lowest step. RemoveRow, the context menu and
            // CalcDiscounts all treat row 0 as the base row.
            dgv.Sort(dgv.Columns["TabAnz"], ListSortDirection.Ascending);

            (dgv.Columns["TabAnz"] as DataGridViewNumberBoxColumn).RowNullFixed = true;
            EnableTenth(cbTenth.Checked);
            ColumnViewChanged();
        }
        /// <summary>
        /// Writes the grid and options into the list called name, and appends a new PriceListObject
        /// when no list has that name. Buttons btAddCopy_Click uses this to clone the grid under a
        /// new name.
        /// </summary>
        private void SavePriceList(string name) {
            PriceListObject pl = Global.CopData.prices[name];
            if (pl == null) {
                pl = new PriceListObject(name);
                Global.CopData.prices.PriceLists.Add(pl);
            }
            PricesChanged = true;

            pl.sep_print = cbSepPrintPrice.Checked;
            pl.tenth = cbTenth.Checked;
            pl.backward = cbBackDiscounts.Checked;
            pl.a3_double = !cbSepA3Price.Checked;
            pl.a3_sep_discount = cbSepA3Discount.Checked;
            pl.IntelligentDiscount = cbIntelligentDiscount.Checked;
            pl.PrintPricesAddCopies = cbPrintPlusCopy.Checked;

            pl.PrintCharge = pbPrintCharge.Value;
            pl.ScanCharge = pbScanCharge.Value;

            pl.FlatAdding = !cbFlatAdding.Checked;
            pl.UsageStartCharge = pbBasePrice.Value;
            pl.UsageStartPeriode = (ushort)nbBaseTime.Value;
            pl.UsagePeriodeCharge = pbAddPrice.Value;
            pl.UsagePeriode = (ushort)nbAddTime.Value;

            pl.sw_1col = rbSingleColorSW.Checked;
            pl.sep_1col = rbSingleColorFC.Checked;

            // The old steps are dropped and rebuilt from the grid rows, so steps removed in the
            // grid disappear from the list.
            while (pl.Prices.Count > 0) {
                pl.Prices.RemoveAt(0);
            }
            foreach (DataGridViewRow row in dgv.Rows) {
                // Convert.ToUInt32 turns an empty (null) cell into 0, so empty count and
                // article-number cells are saved as 0; each row's entry is then reached through
                // pl[anz] by its count.
                uint anz = Convert.ToUInt32(row.Cells["TabAnz"].Value);
                pl.Add(anz);
                pl[anz].copy_sw_a4 = PriceToValue(row.Cells["TabA4"].Value as string);
                pl[anz].art_copy_sw_a4 = Convert.ToUInt32(row.Cells["TabArtA4"].Value);
                pl[anz].copy_sw_a3 = PriceToValue(row.Cells["TabA3"].Value as string);
                pl[anz].art_copy_sw_a3 = Convert.ToUInt32(row.Cells["TabArtA3"].Value);
                pl[anz].copy_1c_a4 = PriceToValue(row.Cells["Tab1FA4"].Value as string);
                pl[anz].art_copy_1c_a4 = Convert.ToUInt32(row.Cells["TabArt1FA4"].Value);
                pl[anz].copy_1c_a3 = PriceToValue(row.Cells["Tab1FA3"].Value as string);
                pl[anz].art_copy_1c_a3 = Convert.ToUInt32(row.Cells["TabArt1FA3"].Value);
                pl[anz].copy_c_a4 = PriceToValue(row.Cells["TabFA4"].Value as string);
                pl[anz].art_copy_c_a4 = Convert.ToUInt32(row.Cells["TabArtFA4"].Value);
                pl[anz].copy_c_a3 = PriceToValue(row.Cells["TabFA3"].Value as string);
                pl[anz].art_copy_c_a3 = Convert.ToUInt32(row.Cells["TabArtFA3"].Value);
                pl[anz].print_sw_a4 = PriceToValue(row.Cells["TabPA4"].Value as string);
                pl[anz].art_print_sw_a4 = Convert.ToUInt32(row.Cells["TabArtPA4"].Value);
                pl[anz].print_sw_a3 = PriceToValue(row.Cells["TabPA3"].Value as string);
                pl[anz].art_print_sw_a3 = Convert.ToUInt32(row.Cells["TabArtPA3"].Value);
                pl[anz].print_c_a4 = PriceToValue(row.Cells["TabPFA4"].Value as string);
                pl[anz].art_print_c_a4 = Convert.ToUInt32(row.Cells["TabArtPFA4"].Value);
                pl[anz].print_c_a3 = PriceToValue(row.Cells["TabPFA3"].Value as string);
                pl[anz].art_print_c_a3 = Convert.ToUInt32(row.Cells["TabArtPFA3"].Value);
                pl[anz].scan_a4 = PriceToValue(row.Cells["TabScan"].Value as string);
                pl[anz].art_scan_a4 = Convert.ToUInt32(row.Cells["TabArtScan"].Value);
                // The grid has no A3 scan column, so both A3 scan fields are always written as 0.
                pl[anz].scan_a3 = 0;
                pl[anz].art_scan_a3 = 0;
            }
        }
        /// <summary>
        /// TabAnz, TabA4, TabFA4 and TabScan are never hidden. A3 columns need cbSepA3Price,
        /// single-colour columns need rbSingleColorSep, print columns need cbSepPrintPrice, and
        /// every article column also needs cbArtNo. Example: with article numbers and separate
        /// print prices on but no separate A3 prices, TabPA4, TabArtPA4, TabPFA4 and TabArtPFA4
        /// show and TabPA3 stays hidden.
        /// </summary>
        private void ColumnViewChanged() {
            dgv.Columns["TabArtA4"].Visible   =  cbArtNo.Checked;
            dgv.Columns["TabA3"].Visible      =  cbSepA3Price.Checked;
            dgv.Columns["TabArtA3"].Visible   =  cbArtNo.Checked  &&  cbSepA3Price.Checked;
            dgv.Columns["Tab1FA4"].Visible    =  rbSingleColorSep.Checked;
            dgv.Columns["TabArt1FA4"].Visible =  cbArtNo.Checked  && rbSingleColorSep.Checked;
            dgv.Columns["Tab1FA3"].Visible    =  rbSingleColorSep.Checked  &&  cbSepA3Price.Checked;
            dgv.Columns["TabArt1FA3"].Visible =  cbArtNo.Checked  &&  rbSingleColorSep.Checked  &&  cbSepA3Price.Checked;
            dgv.Columns["TabArtFA4"].Visible  =  cbArtNo.Checked;
            dgv.Columns["TabFA3"].Visible     =  cbSepA3Price.Checked;
            dgv.Columns["TabArtFA3"].Visible  =  cbArtNo.Checked  &&  cbSepA3Price.Checked;
            dgv.Columns["TabPA4"].Visible     =  cbSepPrintPrice.Checked;
            dgv.Columns["TabArtPA4"].Visible  =  cbArtNo.Checked  &&  cbSepPrintPrice.Checked;
            dgv.Columns["TabPA3"].Visible     =  cbSepPrintPrice.Checked  &&  cbSepA3Price.Checked;
            dgv.Columns["TabArtPA3"].Visible  =  cbArtNo.Checked  &&  cbSepPrintPrice.Checked  &&  cbSepA3Price.Checked;
            dgv.Columns["TabPFA4"].Visible    =  cbSepPrintPrice.Checked;
            dgv.Columns["TabArtPFA4"].Visible =  cbArtNo.Checked  &&  cbSepPrintPrice.Checked;
            dgv.Columns["TabPFA3"].Visible    =  cbSepPrintPrice.Checked  &&  cbSepA3Price.Checked;
            dgv.Columns["TabArtPFA3"].Visible =  cbArtNo.Checked  &&  cbSepPrintPrice.Checked  &&  cbSepA3Price.Checked;
            dgv.Columns["TabArtScan"].Visible =  cbArtNo.Checked;
            cbSepA3Discount.Enabled           =  cbSepA3Price.Checked;
        }
        /// <summary>
        /// Applies the tenth-cent setting to each price column. The loop starts at 1 because column
        /// 0 is the TabAnz count column, and the exact type test skips any subclass of
        /// DataGridViewPriceBoxColumn.
        /// </summary>
        private void EnableTenth(bool Enable) {
            for (int i = 1; i < dgv.ColumnCount; i++) {
                if (dgv.Columns[i].GetType() == typeof(DataGridViewPriceBoxColumn)) {
                    (dgv.Columns[i] as DataGridViewPriceBoxColumn).AllowTenth = Enable;
                }
            }
        }


        //*** Event-Handler ***
        private void ColumnViewChanged(object sender, EventArgs e) {
            ColumnViewChanged();
            PricesChanged = true;
        }
        private void cbTenth_CheckedChanged(object sender, EventArgs e) {
            EnableTenth(cbTenth.Checked);
            PricesChanged = true;
        }
        private void SetChangeFlag(object sender, EventArgs e) {
            PricesChanged = true;
        }
        /// <summary>
        /// The new step gets the count of the right-clicked row plus one. Prefixing "0" makes an
        /// empty cell count as 0; for example, a value of 5 becomes "05", which gives 5 and then
        /// "6". After a header right-click (index -1) the step gets "10".
        /// </summary>
        private void AddDiscountStep() {
            int newStep = dgv.Rows.Add();
            if (MenuRowIndex >= 0)
                dgv.Rows[newStep].Cells["TabAnz"].Value = Convert.ToString(Convert.ToInt32("0" + dgv.Rows[MenuRowIndex].Cells["TabAnz"].Value) + 1);
            else
                dgv.Rows[newStep].Cells["TabAnz"].Value = "10";
            dgv.Sort(dgv.Columns["TabAnz"], ListSortDirection.Ascending);

        }
        /// <summary>
        /// Menu items are told apart by their Name.
        /// </summary>
        private void contextMenuStrip1_ItemClicked(object sender, ToolStripItemClickedEventArgs e) {
            switch (e.ClickedItem.Name) {
                case "AddRow": AddDiscountStep(); break;
                // Row 0 is the base step and is never removed.
                case "RemoveRow": if (MenuRowIndex>0) dgv.Rows.Remove(dgv.Rows[MenuRowIndex]); break;
                case "rabatteNeuBerechnen":
                    // With fewer than two selected cells only the right-clicked row is
                    // recalculated; otherwise each selected cell's row is recalculated, and a row
                    // with several selected cells is simply done again with the same result.
                    if (dgv.SelectedCells.Count < 2)
                        CalcDiscounts(MenuRowIndex, true);
                    else
                        foreach (DataGridViewCell cell in dgv.SelectedCells)
                            CalcDiscounts(cell.RowIndex, true);
                    break;
            }
            // Reset so that btAddDiscountStep later adds after row 0's count rather than after a
            // stale right-click row.
            MenuRowIndex = 0;
        }
        /// <summary>
        /// The menu is shown here by hand on right mouse down rather than attached to the grid.
        /// Remove and recalculate are hidden for row 0, because both are no-ops there.
        /// </summary>
        private void dataGridView1_CellMouseDown(object sender, DataGridViewCellMouseEventArgs e) {
            if (e.Button == MouseButtons.Right) {
                MenuRowIndex = e.RowIndex;
                if (e.RowIndex == 0) {
                    contextMenuStrip1.Items["RemoveRow"].Visible = false;
                    contextMenuStrip1.Items["rabatteNeuBerechnen"].Visible = false;
                }
                else {
                    contextMenuStrip1.Items["RemoveRow"].Visible = true;
                    contextMenuStrip1.Items["rabatteNeuBerechnen"].Visible = true;
                }
                contextMenuStrip1.Show(Control.MousePosition);
            }
        }
        /// <summary>
        /// Derives a row's prices from row 0, scaled by the ratio of its TabA4 price to row 0's.
        /// Example: row 0 with TabA4 0,10 and TabFA4 0,50, and this row with TabA4 0,08, gives
        /// TabFA4 = 0,08 × 0,50 / 0,10 = 0,40. Row 0 and negative indexes are ignored.
        /// </summary>
        private void CalcDiscounts(int RowIndex, bool OverWrite) {
            if (RowIndex > 0) {
                try {
                    decimal PriceRow1 = PriceToValue((dgv.Rows[0].Cells["TabA4"] as DataGridViewPriceBoxCell).Value as string);
                    decimal PriceActRow = PriceToValue((dgv.Rows[RowIndex].Cells["TabA4"] as DataGridViewPriceBoxCell).Value as string);

                    // A zero TabA4 price in either row gives no ratio, so the row is left
                    // unchanged.
                    if (PriceRow1 > 0 && PriceActRow > 0) {
                        decimal tmpPrice;
                        string colName;
                        string[] cols = new string[] { "TabA3", "Tab1FA4", "Tab1FA3", "TabFA4", "TabFA3", "TabPA4", "TabPA3", "TabPFA4", "TabPFA3", "TabScan" };
                        foreach (var c in cols) {
                            colName = c;
                            tmpPrice = PriceToValue((dgv.Rows[RowIndex].Cells[colName] as DataGridViewPriceBoxCell).Value as string);
                            // Without OverWrite only empty or zero cells are filled, so prices
                            // that were typed in are kept. Any parse or cast exception is
                            // swallowed by the catch below.
                            if ((tmpPrice == 0) || OverWrite) {
                                tmpPrice = PriceToValue((dgv.Rows[0].Cells[colName] as DataGridViewPriceBoxCell).Value as string);
                                (dgv.Rows[RowIndex].Cells[colName] as DataGridViewPriceBoxCell).Value = PriceActRow * tmpPrice / PriceRow1;
                            }
                        }
                    }
                }
                catch { }
            }
        }
        /// <summary>
        /// Typing a TabA4 price in a row other than the first fills that row's zero price cells by
        /// CalcDiscounts without overwriting the others.
        /// </summary>
        private void dataGridView1_CellEndEdit(object sender, DataGridViewCellEventArgs e) {
            if (e.ColumnIndex == dgv.Columns["TabA4"].Index && e.RowIndex > 0) {
                CalcDiscounts(e.RowIndex, false);
            }
        }
        /// <summary>
        /// Keeps only digits and commas, so "1.000,50 €" becomes "1000,50" and a minus sign is
        /// dropped; the result is parsed by Convert.ToDecimal with the current culture. Null gives
        /// 0, while text left with no digits throws a FormatException, which CalcDiscounts catches.
        /// </summary>
        private decimal PriceToValue(string Price) {
            if (Price == null) return 0;
            // The loop runs backwards, so removing a character does not shift the indexes still to
            // be checked.
            for (int i = Price.Length - 1; i >= 0; i--)
                if (!(char.IsDigit(Price[i]) || (Price[i] == ','))) Price = Price.Remove(i, 1);
            Price.Replace(',', '.');
            return Convert.ToDecimal(Price);
        }
        /// <summary>
        /// Any cell change marks the prices changed, including the values set while LoadPriceList
        /// fills the grid; a changed count re-sorts the rows so row 0 stays the lowest step.
        /// </summary>
        private void dataGridView1_CellValueChanged(object sender, DataGridViewCellEventArgs e) {
            if (dgv != null && dgv.Columns.Count > 0) {
                PricesChanged = true;
                if (e.ColumnIndex == dgv.Columns.IndexOf(dgv.Columns["TabAnz"])) {
                    DataGridViewColumn c = dgv.Columns["TabAnz"];
                    if (c != null) {
                        // Mono's Sort first ends the edit, which commits this value again, without end: a
                        // typed value is sorted once its edit is over.
                        if (dgv.IsCurrentCellInEditMode) BeginInvoke((MethodInvoker)delegate { dgv.Sort(c, ListSortDirection.Ascending); });
                        else dgv.Sort(c, ListSortDirection.Ascending);
                    }
                }
            }
        }





        //*** PriceList Select ***
        private void btAdd_Click(object sender, EventArgs e) {
            // The grid is saved into the current list before a new empty list replaces it.
            PricesChanged = true;
            SavePriceList(comPricelists.Text);
            // The rows are cleared below before the selection changes, and with lstIndex still set
            // the selection handler would save that empty grid into the old list.
            lstIndex = -1;

            string newName = "Neue Preisliste";
            // Picks the first free name from the base name and the base name with suffixes 1 to
            // 99; for example, if the base and suffix 1 are taken, suffix 2 is used. If all are
            // taken, n ends at 100 and no list is added.
            int n = 0;
            if (Global.CopData.prices[newName] != null) {
                n = 1;
                while (n <= 99) {
                    if (Global.CopData.prices[newName + n.ToString()] == null) {
                        newName += n.ToString();
                        break;
                    }
                    n++;
                }
            }
            // The list object is added before the combo entry, so the selection change can already
            // find it by name.
            if (n <= 99) {
                while (dgv.Rows.Count > 0) {
                    dgv.Rows.RemoveAt(0); //nötig, um alle Rows zu löschen!
                }
                Global.CopData.prices.PriceLists.Add(new PriceListObject(newName));
                comPricelists.SelectedIndex = comPricelists.Items.Add(newName);
                LoadPriceList();
                comPricelists.Focus();
            }

        }
        /// <summary>
        /// At least one list must remain. The list object is removed only after the combo selection
        /// has moved away from it, and the grid is then loaded from the newly selected list.
        /// </summary>
        private void btDelete_Click(object sender, EventArgs e) {
            PricesChanged = true;
            PriceListObject ToRemove = Global.CopData.prices[comPricelists.Text];
            if (ToRemove != null) {
                if (Global.CopData.prices.PriceLists.Count <= 1) {
                    MessageBox.Show("Letzte Preisliste kann nicht gelöscht werden", "Fehler", MessageBoxButtons.OK);
                    return;
                }
                int i = comPricelists.Items.IndexOf(comPricelists.Text);
                // Keeps the index changes below from saving the deleted list's grid into the list
                // that moves into its place.
                lstIndex = -1;
                if (i < 0) comPricelists.SelectedItem = comPricelists.Items[0];
                else {
                    comPricelists.Items.RemoveAt(i);
                    // Selects the entry that took the deleted one's place, or the new last entry;
                    // for example, deleting index 2 of 3 leaves 2 entries and selects index 1.
                    i = Math.Min(i, comPricelists.Items.Count - 1);
                    comPricelists.SelectedItem = comPricelists.Items[i];
                }

                Global.CopData.prices.PriceLists.Remove(ToRemove);
                LoadPriceList();
            }
        }
        /// <summary>
        /// Copies through the grid, not the object: the current list is saved under its own name
        /// and the same grid is saved again under the free name, which SavePriceList creates.
        /// </summary>
        private void btAddCopy_Click(object sender, EventArgs e) {
            PricesChanged = true;
            PriceListObject ToCopy = Global.CopData.prices[comPricelists.Text];
            if (ToCopy != null) {
                string newName = "Neue Preisliste";
                int n = 0;
                if (Global.CopData.prices[newName] != null) {
                    n = 1;
                    while (n <= 99) {
                        if (Global.CopData.prices[newName + n.ToString()] == null) {
                            newName += n.ToString();
                            break;
                        }
                        n++;
                    }
                }
                if (n <= 99) {
                    // Both saves happen before the selection changes, so the index change does not
                    // need to save and lstIndex is cleared.
                    SavePriceList(comPricelists.Text);
                    SavePriceList(newName);
                    lstIndex = -1;
                    comPricelists.SelectedItem = comPricelists.Items[comPricelists.Items.Add(newName)];
                    comPricelists.Focus();
                    LoadPriceList();
                }
            }
        }
        /// <summary>
        /// btSave also closes the dialog with DialogResult.OK; this click first saves the list on
        /// screen. Lists saved while switching, adding, copying or renaming are already written to
        /// Global.CopData, and btCancel has no handler of its own.
        /// </summary>
        private void btSave_Click(object sender, EventArgs e) {
            SavePriceList(comPricelists.Text);
        }
        /// <summary>
        /// Before each key is handled, records the selected entry's name as the list a Return or
        /// focus loss would rename.
        /// </summary>
        private void comPricelists_KeyPress(object sender, KeyPressEventArgs e) {
            if (comPricelists.SelectedItem != null) {
                lstItem = comPricelists.SelectedItem.ToString();
            }
            switch (e.KeyChar) {
                case (char)13: //Return
                    // Renames the list that was selected before typing, then swaps its combo box
                    // entry for the new text. The grid is saved into that list first and lstIndex
                    // reset, so the index changes save it into no other list; the name is kept
                    // before removing the entry empties the box's text.
                    string name = comPricelists.Text;
                    SavePriceList(lstItem);
                    lstIndex = -1;
                    Global.CopData.prices[lstItem].name = name;
                    comPricelists.Items.RemoveAt(comPricelists.Items.IndexOf(lstItem));
                    comPricelists.SelectedItem = comPricelists.Items[comPricelists.Items.Add(name)];
                    lstItem = null;
                    break;
                // ESC selects the entry recorded at this key press and drops the pending rename.
                case (char)27: //ESC
                    comPricelists.SelectedItem = comPricelists.Items[comPricelists.Items.IndexOf(lstItem)];
                    lstItem = null;
                    break;
            }
        }
        /// <summary>
        /// A rename is pending only while lstItem is set: after a key press that neither changed
        /// the selection (which clears it) nor was Return or ESC.
        /// </summary>
        private void comPricelists_Leave(object sender, EventArgs e) {
            if (lstItem != null) {
                PricesChanged = true;
                // As on Return.
                string name = comPricelists.Text;
                SavePriceList(lstItem);
                lstIndex = -1;
                Global.CopData.prices[lstItem].name = name;
                comPricelists.Items.RemoveAt(comPricelists.Items.IndexOf(lstItem));
                comPricelists.SelectedItem = comPricelists.Items[comPricelists.Items.Add(name)];
                lstItem = null;
            }
        }
        /// <summary>
        /// Index of the combo entry whose list the grid shows, which
        /// comPricelists_SelectedIndexChanged saves into before loading another one; -1 means save
        /// nowhere.
        /// </summary>
        private int lstIndex = -1;
        private void comPricelists_Enter(object sender, EventArgs e) {
            // Focusing the combo records the entry being edited, which CheckDoubleName also uses
            // to skip the list's own name.
            lstIndex = comPricelists.SelectedIndex;
        }
        /// <summary>
        /// Name of the list to rename from the combo text; null when no rename is pending.
        /// </summary>
        string lstItem;
        /// <summary>
        /// Saves the previously selected list before the grid is reloaded with the newly selected
        /// one, so switching lists keeps edits. A key that picked another list (type-ahead) names
        /// no list to rename.
        /// </summary>
        private void comPricelists_SelectedIndexChanged(object sender, EventArgs e) {
            // Besides -1, the range check skips an index left beyond the entries after some were
            // removed.
            if (lstIndex >= 0 && lstIndex < comPricelists.Items.Count) {
                SavePriceList(comPricelists.Items[lstIndex] as string);
            }
            lstItem = null;
            lstIndex = comPricelists.SelectedIndex;
            LoadPriceList();
            CheckDoubleName();
        }
        private void comPricelists_TextChanged(object sender, EventArgs e) {
            CheckDoubleName();
        }
        /// <summary>
        /// Colours the combo red when its text equals, ignoring case under the invariant culture,
        /// any entry other than the one at lstIndex. Example: entries "A" and "b", lstIndex 0 and
        /// text "B" match entry 1 and turn it red. With no other entry the loop body never runs and
        /// the colour is left unchanged.
        /// </summary>
        private void CheckDoubleName() {
            for (int i = 0; i < comPricelists.Items.Count; i++) {
                // The colour is reset for each non-matching entry until the first match breaks the
                // loop, so a single match anywhere leaves it red.
                if (i != lstIndex) {
                    if (comPricelists.Text.Equals(comPricelists.Items[i].ToString(), StringComparison.InvariantCultureIgnoreCase)) {
                        comPricelists.BackColor = Color.Red;
                        break;
                    }
                    else
                        comPricelists.BackColor = SystemColors.Window;
                }
            }
        }
        /// <summary>
        /// Shows DlgRename with the current name and every other entry's name, then renames the
        /// list object and its combo entry in place.
        /// </summary>
        private void btRename_Click(object sender, EventArgs e) {
            DlgRename dlg = new DlgRename();
            dlg.tbName.Text = comPricelists.Text;
            List<string> namen = new List<string>();
            for (int i = 0; i < comPricelists.Items.Count; i++) {
                if (i != comPricelists.SelectedIndex) {
                    namen.Add(comPricelists.Items[i].ToString());
                }
            }
            dlg.Names = namen.ToArray();
            // Only a changed name is applied; DlgRename receives the other names and refuses
            // them.
            if (dlg.ShowDialog() == DialogResult.OK && !(dlg.tbName.Text.Equals(comPricelists.Text))) {
                // The Insert and RemoveAt below can change the selected index; with lstIndex at -1
                // those changes save the grid into no list.
                lstIndex = -1;
                Global.CopData.prices[comPricelists.Text].name = dlg.tbName.Text;

                int i = comPricelists.Items.IndexOf(comPricelists.Text);
                // The new name is inserted at the old position before the old entry is removed, so
                // the list order stays the same; the old entry is the one after it (the box's text may
                // already show the inserted one, as on Mono).
                comPricelists.Items.Insert(i, dlg.tbName.Text);
                comPricelists.Items.RemoveAt(i + 1);
                comPricelists.Text = dlg.tbName.Text;                
                Global.CopData.prices[comPricelists.Text].name = dlg.tbName.Text;
            }
        }

        /// <summary>
        /// MenuRowIndex is 0 unless a right-click menu was closed without a command, so the step
        /// normally goes after row 0's count; for example, a first row of 1 gives "2".
        /// </summary>
        private void btAddDiscountStep_Click(object sender, EventArgs e) {
            AddDiscountStep();
        }
    }
}

/*
 * Shows click counters or monthly transaction records for copiers in a read-only grid, filtered by
 * a From/Until date pair, and exports the grid to a CSV file. The constructor checks the config,
 * moves the designer's combo box, date pickers and export button into the tool strip, and
 * selecting the first view makes the first load. FillTable is the single entry point for loading:
 * it picks FillCounterData or FillTransactionData by the combo index, and both replace the shared
 * field dt, which is the grid's data source and the export's input. The picker handlers share the
 * PickerOpen and PickerChanged flags so a reload happens once, when the user leaves a picker, not
 * on every value change.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Reflection;
using System.IO;
using System.Threading;
using RENSALIN;
using System.Drawing;
using System.Data;
using System.Globalization;
using System.Transactions;


namespace Clicks_Report
{
    public partial class ClicksReport : Form
    {
        /// <summary>
        /// Translation lookup taken from Global.lng; every caption and column header goes through
        /// its indexer, and callers treat an empty result as "no translation".
        /// </summary>
        public Language lng = Global.lng;	// shortcut to translation

        /// <summary>
        /// Base name of the counter database in the config directory; monthly transaction files
        /// insert "-yyMM" before the dot, e.g. "Clicks-2402.cdb" for February 2024.
        /// </summary>
        public const string DB_Filename = "Clicks.cdb";
        /// <summary>
        /// Entries are "name type" pairs joined by commas; readers split on ',' and then keep the
        /// text before the first space, which works because no type contains a comma.
        /// </summary>
        public const string COUNTER_COLUMNS = "id INTEGER PRIMARY KEY AUTOINCREMENT,copier int,cnt_type VARCHAR(8),cop_info VARCHAR(64),date date,copy_a4_sw int8,copy_a3_sw int8,copy_a4_singlecolor int8,copy_a3_singlecolor int8,copy_a4_color int8,copy_a3_color int8,print_a4_sw int8,print_a3_sw int8,print_a4_color int8,print_a3_color int8,scan int8,fax int8";

        /// <summary>
        /// The four hosts wrap the designer controls so they can sit as items inside toolStrip1.
        /// </summary>
        ToolStripControlHost viewSelectorHost;
        ToolStripControlHost fromPickerHost;
        ToolStripControlHost untilPickerHost;
        ToolStripControlHost exportButtonHost;
        /// <summary>
        /// Table currently bound to dataGridView1; each fill method replaces or clears it, and the
        /// export writes its rows.
        /// </summary>
        DataTable dt;



        public ClicksReport()
        {
            InitializeComponent();

            // Runs after InitializeComponent, since the controls must exist before their texts can
            // be translated.
            lng.ChangeControlTexts(Controls);										// translate the names of every control

            Tools.SetIcon(this, "ClicksIcon");										// Icon

            // Window title is built from the executing assembly's name and version.
            Text = "RENSALIN® " + Assembly.GetExecutingAssembly().GetName().Name;	// Titel setzen
            Text += " (Version " + Assembly.GetExecutingAssembly().GetName().Version + ")";

            string CopierConfigFile = ConfigDir.GetPath("Clicks.ini", "Clicks", Application.ExecutablePath);

            // check if config file exists
            if (!File.Exists(CopierConfigFile))
            {
                // GetName().ToString() returns "Name, Version=..., ..."; splitting on ',' keeps
                // only the simple name, so for an assembly X the message ends with "(X.ini)".
                MessageBox.Show( lng["ConfNotFound"]
                    + " (" + Assembly.GetExecutingAssembly().GetName().ToString().Split(',')[0].ToString() + ".ini)"
                    , lng["Error"], MessageBoxButtons.OK);
                // Return skips the rest of the setup, so no tool strip or data load is prepared
                // when the config is missing.
                Close();
                return;
            }

            // init global copier data object
            Global.CopData = new Copiers(CopierConfigFile);			// main copier config
            // The report reads only from the database, so it stops when the config turns database
            // use off.
            if (!Global.CopData.UseDataBase)
            {
                MessageBox.Show(lng["DatabaseOff"],
                                lng["Error"], MessageBoxButtons.OK);
                Close();
                return;
            }


            Counters counter = new Counters();
            counter.Copies.A4_sw = 1;

            DB_Counters db = new DB_Counters(Global.CopData.ConfigDir + DB_Filename);

            List<string> dtInfo = new List<string>();





            // Hosting moves the combo box into the tool strip; plain strings added between the
            // hosts appear as text items acting as labels.
            viewSelectorHost = new ToolStripControlHost(comboBox1);
            toolStrip1.Items.Add(viewSelectorHost);


            this.toolStrip1.Items.Add("   " + lng["From"] + ": ");
            fromPickerHost = new ToolStripControlHost(dateTimePicker1);
            this.toolStrip1.Items.Add(fromPickerHost);

            this.toolStrip1.Items.Add("   " + lng["Until"] + ": ");
            untilPickerHost = new ToolStripControlHost(dateTimePicker2);
            this.toolStrip1.Items.Add(untilPickerHost);


            this.toolStrip1.Items.Add("  ");

            exportButtonHost = new ToolStripControlHost(button1);
            this.toolStrip1.Items.Add(exportButtonHost);


            // The top panel is fixed, so sizing it to the tool strip height leaves the rest of the
            // window to the grid.
            splitContainer1.SplitterDistance = toolStrip1.Height;
            // Setting the index raises SelectedIndexChanged, which loads the counter view for the
            // first time.
            comboBox1.SelectedIndex = 0;
        }


        /// <summary>
        /// Set by DropDown and cleared by CloseUp, so ValueChanged can tell calendar clicks from
        /// keyboard edits.
        /// </summary>
        private bool PickerOpen;		// flag is true if a date picker drop-down is open, to check if the datepicker has changed
        /// <summary>
        /// Cleared by FillTable; set while a drop-down is open and a value changes, so CloseUp
        /// reloads only when something changed.
        /// </summary>
        private bool PickerChanged;		// flag is true if during open pickers value is changed


        // 2 cases are checked with the picker.  The first for datafields that have changed while the picker was active and 
        // a second catch to refil the grid view if the picker was left with the keyboard.  I was having a problem with the filling
        // the grid view when leaving the picker because it doesn't fire a closeup event if it's left with the keyboard.
        private void dateTimePicker_CloseUp(object sender, EventArgs e)
        {
            // Keeps From no later than Until by moving the picker just closed onto the other one;
            // e.g. From set to 10.05 while Until is 05.05 makes From 05.05.
            if (dateTimePicker1.Value > dateTimePicker2.Value)
            {
                if ((sender as DateTimePicker) == dateTimePicker1)
                {
                    dateTimePicker1.Value = dateTimePicker2.Value;
                }
                else
                {
                    dateTimePicker2.Value = dateTimePicker1.Value;
                }
            }

            // Reload happens here, once per drop-down, instead of on each intermediate
            // ValueChanged.
            PickerOpen = false;
            if (PickerChanged)
            {
                FillTable();
            }
        }


        private void dateTimePicker_DropDown(object sender, EventArgs e)
        {
            // Tells ValueChanged to defer work until CloseUp.
            PickerOpen = true;
        }


        private void dateTimePicker_ValueChanged(object sender, EventArgs e)
        {
            // With no drop-down open the ordering is enforced at once; assigning Value raises
            // ValueChanged again, but the pair is then in order and the recursion stops. Keyboard
            // edits reload only through PreviewKeyDown.
            if (!PickerOpen)
            {
                if (dateTimePicker1.Value > dateTimePicker2.Value)
                {
                    if ((sender as DateTimePicker) == dateTimePicker1)
                    {
                        dateTimePicker1.Value = dateTimePicker2.Value;
                    }
                    else
                    {
                        dateTimePicker2.Value = dateTimePicker1.Value;
                    }
                }
            }
            else
            {
                PickerChanged = true;
            }
        }

        // if tab or return key is pressed, fill the grid with the new data
        private void dateTimePicker_PreviewKeyDown(object sender, PreviewKeyDownEventArgs e)
        {
            // Tab or Return reloads even if the value did not change, because leaving by keyboard
            // raises no CloseUp.
            switch (e.KeyCode)
            {
                case Keys.Tab:
                case Keys.Return:
                    FillTable();
                    break;
            }
        }


        // new table selcted
        private void comboBox1_SelectedIndexChanged(object sender, EventArgs e)
        {
            // The old table is dropped so the next fill builds one with the new view's columns.
            if (dt != null)
            {
                dt.Clear();
                dt.Dispose();
                dt = null;
            }

            FillTable();
        }


        // fill the DataGridView with the selected table (counter or transaction)
        private void FillTable()
        {
            // Reset first, so a later CloseUp without changes does not reload again.
            PickerChanged = false;
            // Index 0 is "Counters" and 1 is "Transactions", following the order of the designer's
            // combo items.
            if (comboBox1.SelectedIndex == 0)   // counters
            {
                FillCounterData();
            }
            else    // transactions
            {
                FillTransactionData();
            }
        }

        // fill the DataGridView with transactions
        private void FillTransactionData()
        {
            // Transactions are rebuilt from scratch each time, merging one database file per
            // month.
            if (dt != null)
            {
                dt.Clear();
                dt.Dispose();
                dt = null;
            }

            // Steps one calendar month at a time: back to the 1st, forward 31 days into the next
            // month, back to the 1st. E.g. From 15.01.2024, Until 10.03.2024 visits January,
            // February and March; the step to 01.04 exceeds Until and ends the loop.
            for (DateTime tResult = dateTimePicker1.Value; tResult <= dateTimePicker2.Value; 
                tResult -= TimeSpan.FromDays(tResult.Day - 1), tResult += TimeSpan.FromDays(31), tResult -= TimeSpan.FromDays(tResult.Day - 1))
            {
                // Ends as the last day of tResult's month, capped at Until; e.g. 15.02.2024 goes
                // to 01.02, then 03.03, then minus 3 days to 29.02.
                DateTime headend = tResult - TimeSpan.FromDays((double)(tResult.Day - 1)); //You go back to first of the month
                headend += TimeSpan.FromDays(31); //31 days forward into the next month
                headend -= TimeSpan.FromDays((double)headend.Day); //go back to the last day of the month
                if (headend > dateTimePicker2.Value)
                {
                    headend = dateTimePicker2.Value;
                }

                // Replace inserts the month into the file name; e.g. tResult in February 2024
                // opens "Clicks-2402.cdb" in the config directory.
                DB_Transactions transactDB = new DB_Transactions(Global.CopData.ConfigDir + DB_Filename.Replace(".", "-" + tResult.ToString("yyMM") + "."));
                // Each month file is queried with the full picker range.
                DataTable month = transactDB.GetTransactions(dateTimePicker1.Value, dateTimePicker2.Value);


                // The price column's type can be changed only while the table has no rows, which
                // holds right after Clone; as a string column it can hold the currency text of the
                // sum row.
                if (dt == null)
                {
                    // An empty copy of the first month's table becomes dt and the grid's source. Every
                    // month imports its rows into it, so the column layout comes from the first file.
                    dt = month.Clone();
                    dataGridView1.DataSource = dt;

                    // change data type of columns
                    dt.Columns["price"].DataType = typeof(string);
                }
                // ImportRow copies each row's values into dt, converting price into the string
                // column.
                foreach (DataRow r in month.Rows)
                {
                    dt.ImportRow(r);
                }
            }


            // Headers are translated by column name; "id" falls back to "ID", and a column with no
            // translation keeps its data name.
            foreach (DataGridViewColumn dataGridViewColumn in dataGridView1.Columns)
            {
                string headerText = lng[DB_Counters.GetColumnHeaderText(dataGridViewColumn.Name)];
                if (headerText.Length == 0)
                {
                    switch (dataGridViewColumn.Name)
                    {
                        case "id":
                            headerText = "ID";
                            break;
                    }
                }

                if(headerText.Length>0)
                    dataGridViewColumn.HeaderText = headerText;

                dataGridViewColumn.AutoSizeMode = DataGridViewAutoSizeColumnMode.AllCells;
                dataGridViewColumn.Resizable = DataGridViewTriState.True;
                dataGridViewColumn.Frozen = false;

                // Only ID, copier, time and date can be sorted by clicking the header; all others
                // are fixed.
                if (dataGridViewColumn.HeaderText.Equals("ID")
                    || dataGridViewColumn.HeaderText.Equals(lng[DB_Counters.GetColumnHeaderText("copier")])
                    || dataGridViewColumn.HeaderText.Equals(lng[DB_Counters.GetColumnHeaderText("time")])
                    || dataGridViewColumn.HeaderText.Equals(lng[DB_Counters.GetColumnHeaderText("date")])
                    )
                    dataGridViewColumn.SortMode = DataGridViewColumnSortMode.Automatic;
                else
                    dataGridViewColumn.SortMode = DataGridViewColumnSortMode.NotSortable;
            }

            // Running totals for the sum row: sumPrice for the price column, sum for the twelve
            // counter columns.
            double sumPrice = 0;
            Counters sum = new Counters();

            foreach (DataRow dataRow in dt.Rows)
            {
                // The text before the first space of each price is parsed as a number under the
                // current culture, so any trailing unit is dropped.
                sumPrice += Convert.ToDouble(Convert.ToString(dataRow["price"]).Split(' ')[0]);

                string columns = "copy_a4_sw int8,copy_a3_sw int8,copy_a4_singlecolor int8,copy_a3_singlecolor int8,copy_a4_color int8,copy_a3_color int8,print_a4_sw int8,print_a3_sw int8,print_a4_color int8,print_a3_color int8,scan int8,fax int8";
                // Each of the twelve counter values is parsed as a non-negative integer, put into
                // an empty Counters by SetCount and added to sum with the + operator.
                foreach (string column in columns.Split(','))
                {
                    string c = column.Split(' ')[0];
                    uint i = Convert.ToUInt32(dataRow[c].ToString());
                    Counters sumCnt = new Counters();
                    DB_Counters.SetCount(sumCnt, c, i);
                    sum = sum + sumCnt;
                }
            }
            // The sum row is added after the data rows, so with the grid unsorted it is the last
            // row.
            DataRow row = dt.NewRow();

            // "C" formats the total as currency in the current culture, which is why price was
            // made a string column.
            row["price"] = sumPrice.ToString("C");     // give back the sum price
            row["date"] = DateTime.Now.ToShortDateString();
            row["time"] = DateTime.Now.ToLongTimeString();
            // DataTable column lookup falls back to a case-insensitive match, so "ID" reaches the
            // "id" column; the "Summe" marker is what HighLightSumRow looks for.
            row["ID"] = "Summe";

            string sumColumns = "copy_a4_sw int8,copy_a3_sw int8,copy_a4_singlecolor int8,copy_a3_singlecolor int8,copy_a4_color int8,copy_a3_color int8,print_a4_sw int8,print_a3_sw int8,print_a4_color int8,print_a3_color int8,scan int8,fax int8";
            // Writes each of the twelve totals back into its counter column.
            foreach (string column in sumColumns.Split(','))
            {
                string c = column.Split(' ')[0];
                row[c] = DB_Counters.GetCount(sum, c);
            }
            dt.Rows.Add(row);
            HighLightSumRow(); 
        }

        private void dataGridView1_ColumnHeaderMouseClick(object sender, DataGridViewCellMouseEventArgs e)
        {
            // A header click can reorder the rows, so the sum row is searched for and colored
            // again.
            HighLightSumRow();
        }

        // make the last row with the sum red
        private void HighLightSumRow()
        {
            // The first row whose ID cell reads "Summe" is colored light pink; any exception, such
            // as a cell without a value, ends the search silently and leaves the row uncolored.
            try
            {
                foreach (DataGridViewRow row in dataGridView1.Rows)
                {
                    if (row.Cells["ID"].Value.ToString() == "Summe")
                    {
                        row.DefaultCellStyle.BackColor = Color.LightPink;
                        break;
                    }
                }
            }
            catch { }
        }


        // fill DataGridView with counters
        private void FillCounterData()
        {
            // Counter view reads the base database file, not the monthly ones.
            DB_Counters db = new DB_Counters(Global.CopData.ConfigDir + DB_Filename);
            DateTime day;
            // Reads copier 1's day counter for today; its result is not kept, so a failure only
            // shows a message and loading continues.
            try
            {
                day = DateTime.Now;
                Counters currCnt = db.GetCounter(1, DB_Counters.CounterTypes.Day, ref day);
            }
            catch 
            {
                MessageBox.Show("Zugriff auf Datenbank fehlgeschlagen");
            }

            if (dt != null)
            {
                dt.Rows.Clear();
            }


            db.CheckTable();


            // Builds the SELECT list: the first five columns are aliased with their translated
            // headers, so grid columns are named by header text.
            string columns_str = "";
            string columns = "id INTEGER PRIMARY KEY AUTOINCREMENT,copier int,cnt_type VARCHAR(8),cop_info VARCHAR(64),date date";
            foreach (string column in columns.Split(','))
            {
                string c = column.Split(' ')[0];
                if (columns_str.Length > 0)
                {
                    columns_str += ", ";
                }
                if (c.Equals("cnt_type"))
                {
                    // Maps the stored type strings to the words Day, Week, Periode and Total; {0}
                    // is the column, {1} its alias, then value/word pairs.
                    columns_str += string.Format("CASE WHEN {0}='{2}' THEN '{3}' WHEN {0}='{4}' THEN '{5}' WHEN {0}='{6}' THEN '{7}' WHEN {0}='{8}' THEN '{9}' END AS '{1}'", c, lng[DB_Counters.GetColumnHeaderText(c)], DB_Counters.GetCounterTypesString(DB_Counters.CounterTypes.Day), "Day", DB_Counters.GetCounterTypesString(DB_Counters.CounterTypes.Week), "Week", DB_Counters.GetCounterTypesString(DB_Counters.CounterTypes.Periode), "Periode", DB_Counters.GetCounterTypesString(DB_Counters.CounterTypes.Total), "Total");
                }
                else if (c.Equals("date"))
                {
                    columns_str += string.Format("{0} AS '{1}'", c, lng[DB_Counters.GetColumnHeaderText(c)]);
                }
                else
                {
                    columns_str += string.Format("{0} AS '{1}'", c, lng[DB_Counters.GetColumnHeaderText(c)]);
                }
            }


            // add the sums of the counter columns
            columns = "copy_a4_sw int8,copy_a3_sw int8,copy_a4_singlecolor int8,copy_a3_singlecolor int8,copy_a4_color int8,copy_a3_color int8,print_a4_sw int8,print_a3_sw int8,print_a4_color int8,print_a3_color int8,scan int8,fax int8";
            // Each of the twelve counter columns becomes SUM(column) under its translated header.
            foreach (string column in columns.Split(','))
            {
                if (columns_str.Length > 0)
                {
                    columns_str += ", ";
                }
                columns_str += string.Format("SUM({0}) AS '{1}'", column.Split(' ')[0], lng[DB_Counters.GetColumnHeaderText(column.Split(' ')[0])]);
            }


            int copiersCnt = Global.CopData.CopArr.Count;
            // create new datatable which should hold the data of all copiers
            dt = new DataTable();
            try
            {
                dt.Rows.Clear();
                dt.Columns.Clear();
            }
            catch (Exception ex) { }

            // The break ends the loop after the first pass, so the query runs once; GROUP BY
            // copier,cnt_type already returns one row per copier and counter type. With no copiers
            // configured, dt stays empty.
            for (int i = 0; i < Global.CopData.CopArr.Count; i++)
            {
                DateTime start = dateTimePicker1.Value;
                // Only rows whose cnt_type is the Periode or Total string are summed.
                string sql_str = string.Format("SELECT {0} FROM '{1}' WHERE {2}='{3}' OR {2}='{4}' GROUP BY {5};", columns_str, "counters", "cnt_type"
                , DB_Counters.GetCounterTypesString(DB_Counters.CounterTypes.Periode), DB_Counters.GetCounterTypesString(DB_Counters.CounterTypes.Total), "copier,cnt_type");
                // load data from database
                DataTable counterSums = db.GetSQLData(sql_str);

                // merge it into our existing table
                dt.Merge(counterSums, false);
                break;
            }
            dataGridView1.DataSource = dt;

            try
            {
                // The date column is reached by its header text "Datum"; if no column has that
                // name the exception is ignored and dates show unformatted.
                dataGridView1.Columns["Datum"].DefaultCellStyle.Format = "ddd, dd.MM.yyyy";
                dt.Columns["Datum"].DataType.ToString();
                dataGridView1.Columns["Datum"].CellType.ToString();
            }
            catch { }

            try
            {
                // The id column is hidden if a column of that name exists; otherwise the exception
                // is ignored.
                dataGridView1.Columns["id"].Visible = false;
            }
            catch { }
            dataGridView1.Refresh();

            int x = dt.Rows.Count;
        }

        /// <summary>
        /// Adds one row for a Counters value to dt, first creating dt with one column per
        /// translated COUNTER_COLUMNS entry (entries without a translation get no column) and
        /// binding it to the grid.
        /// </summary>
        private void Counter2DataTable(int CopierNo, Counters cnt, DB_Counters.CounterTypes CntType, DateTime datetime)
        {
            if (dt == null)
            {
                dt = new DataTable();

                foreach (string column in COUNTER_COLUMNS.Split(','))
                {
                    string c = column.Split(' ')[0];
                    string h = lng[DB_Counters.GetColumnHeaderText(c)];
                    if (h.Length > 0)
                        dt.Columns.Add(h);
                }
                dataGridView1.DataSource = dt;

                foreach (DataGridViewColumn dataGridViewColumn in dataGridView1.Columns)
                {
                    dataGridViewColumn.AutoSizeMode = DataGridViewAutoSizeColumnMode.AllCells;
                    dataGridViewColumn.Resizable = DataGridViewTriState.True;
                    dataGridViewColumn.Frozen = false;

                    // Copier, counter type and date are the only sortable columns; columns are
                    // named by translated header text.
                    if (dataGridViewColumn.Name.Equals(lng[DB_Counters.GetColumnHeaderText("copier")])
                        || dataGridViewColumn.Name.Equals(lng[DB_Counters.GetColumnHeaderText("cnt_type")])
                        || dataGridViewColumn.Name.Equals(lng[DB_Counters.GetColumnHeaderText("date")])
                        )
                        dataGridViewColumn.SortMode = DataGridViewColumnSortMode.Automatic;
                    else
                        dataGridViewColumn.SortMode = DataGridViewColumnSortMode.NotSortable;
                }
            }


            DataRow row = dt.NewRow();

            // fill the counter columns
            foreach (string column in COUNTER_COLUMNS.Split(','))
            {
                string c = column.Split(' ')[0];
                string h = lng[DB_Counters.GetColumnHeaderText(c)];
                // uint.MaxValue as text marks "no value yet"; if GetCount also yields it, the
                // switch below supplies the value.
                string counter = uint.MaxValue.ToString();
                if (h.Length > 0)
                {
                    counter = DB_Counters.GetCount(cnt, c).ToString();     // give back count of SK
                }

                if (counter == uint.MaxValue.ToString())
                {
                    switch (c)
                    {
                        case "copier":
                            counter = CopierNo.ToString();      // give back the number of the clicks-box
                            break;
                        case "date":
                            // Counter types other than Week show the plain date, e.g. "Mon,
                            // 5.3.2024" in an English culture.
                            if (CntType != DB_Counters.CounterTypes.Week)
                            {
                                counter = datetime.ToString("ddd, d.M.yyyy");
                                break;
                            }

                            // Monday to Wednesday are shifted three days before GetWeekOfYear, so
                            // a week crossing the new year counts where its Thursday falls; e.g.
                            // Monday 31.12.2018 becomes 03.01.2019, week 1, giving "KW 1,
                            // 31.12.2018".
                            int week = CultureInfo.CurrentCulture.Calendar.GetWeekOfYear
                                    (datetime.DayOfWeek >= DayOfWeek.Monday && datetime.DayOfWeek <= DayOfWeek.Wednesday ? datetime.Add(new TimeSpan(3, 0, 0, 0)) : datetime, CalendarWeekRule.FirstFourDayWeek, DayOfWeek.Monday);
                            counter = "KW " + week.ToString() + ", " + datetime.ToString("d.M.yyyy");
                            break;
                        case "time":
                            counter = datetime.ToShortTimeString();     // give back the time asociated with the counter
                            break;
                        case "cnt_type":
                            counter = DB_Counters.GetCounterTypesString(CntType);     // give back the counter type
                            break;
                    }
                }

                // Only found values are written; a failing assignment, such as one to a column
                // that was never added, is ignored.
                if (counter != uint.MaxValue.ToString())
                {
                    try
                    {
                        row[h] = counter;
                    }
                    catch { }
                }
            }
            dt.Rows.Add(row);
        }


        // export the shown table to a csv file chosen by the user
        private void button1_Click(object sender, EventArgs e)
        {

            // Writes a CSV with a header line from the grid columns, hidden ones included, and one
            // line per row of dt, in the table's order rather than the grid's sort order.
            SaveFileDialog saveFileDialog = new SaveFileDialog();
            saveFileDialog.AddExtension = true;
            saveFileDialog.Filter = "csv files (*.csv)|*.csv";
            if (saveFileDialog.ShowDialog() == DialogResult.OK)
            {
                List<string> columns = new List<string>();
                if (dt != null)
                {
                    string header = "";
                    foreach (DataGridViewColumn dataGridViewColumn in dataGridView1.Columns)
                    {
                        if (header.Length > 0)
                            header += ",";

                        // Each header is quoted, with spaces turned into underscores.
                        header += "\"" + dataGridViewColumn.HeaderText.Replace(' ', '_') + "\"";

                    }
                    columns.Add(header);

                    foreach (DataRow dataRow in dt.Rows)
                    {
                        string[] columnValues = new string[dataRow.ItemArray.Length];
                        for (int i = 0; i < dataRow.ItemArray.Length; i++)
                        {
                            columnValues[i] = System.Convert.ToString(dataRow[i]);
                        }

                        // A value is quoted as soon as it holds any character other than a digit
                        // or '.'; e.g. 12.5 stays bare, "3,50 €" and dates are quoted, an empty
                        // value stays empty.
                        for (int x = 0; x < columnValues.Length; x++)
                        {
                            string n = columnValues[x];
                            for (int y = 0; y < n.Length; y++)
                            {
                                char c = n[y];
                                if (Char.IsDigit(c) || c == '.')
                                    continue;

                                columnValues[x] = "\"" + columnValues[x] + "\"";
                                break;
                            }
                        }


                        columns.Add(string.Join(",", columnValues));
                    }
                }


                // The chosen file is overwritten; with no table loaded it is written with no
                // lines.
                File.WriteAllLines(saveFileDialog.FileName, columns.ToArray());

            }
        }


        #region Thread-Tools

        /// <summary>
        /// delegate declaration for calling a routine from another thread
        /// </summary>
        private delegate void ChangeProgressCallback(int max, int val);
        /// <summary>
        /// Invoke runs the same method on the UI thread and blocks the caller until it finishes;
        /// Maximum is set before Value so Value stays within range.
        /// </summary>
        private void ChangeProgress(int max, int val)
        {
            // InvokeRequired required compares the thread ID of the
            // calling thread to the thread ID of the creating thread.
            // If these threads are different, it returns true.
            if (this.InvokeRequired)
            {
                ChangeProgressCallback d = new ChangeProgressCallback(ChangeProgress);
                this.Invoke(d, new object[] { max, val });
            }
            else
            {
                ToolStripProgressBar b = toolStripProgressBar1;
                b.Maximum = max;
                b.Minimum = 0;
                b.Value = val;
                b.Invalidate();
            }
        }

        /// <summary>
        /// delegate declaration for calling a routine from another thread
        /// </summary>
        private delegate void dgvAddItemsCallback(DataTable dt);
        /// <summary>
        /// Invoke reruns the method on the UI thread, which then repaints the grid.
        /// </summary>
        private void dgvAddItems(DataTable dt)
        {
            // InvokeRequired required compares the thread ID of the
            // calling thread to the thread ID of the creating thread.
            // If these threads are different, it returns true.
            if (this.InvokeRequired)
            {
                dgvAddItemsCallback d = new dgvAddItemsCallback(dgvAddItems);
                this.Invoke(d, new object[] { dt });
            }
            else
            {
                DataGridView g = dataGridView1;
                foreach (DataRow row in dt.Rows)
                {
                }
                g.Invalidate();
            }
        }
        #endregion
    }
}

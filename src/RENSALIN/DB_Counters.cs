/*
 * Stores per-copier usage counters through ClicksDataBase in an SQLite table named counters, with
 * rows keyed by copier and counter type. Day rows are further matched by date, and Week rows by
 * the Monday-to-Sunday span. IncrementCounters adds a Counters delta to the Day, Week, Periode and
 * Total rows in turn. IncCounter finds the newest matching row and either updates it in place or
 * inserts a new one; ResetCounter reuses it with no delta to write zeros. GetCounter reads a row
 * back into a Counters object, GetCount and SetCount map column names to Counters fields, and
 * CheckTable runs before each read or write.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Windows.Forms;

namespace RENSALIN
{
    public class DB_Counters : IDisposable
    {
        #region Konstanten

        public const string TableName = "counters";

        #region Spaltennamen

        public const string COPIER = "copier";
        public const string CNTTYPE = "cnt_type";
        public const string COPINFO = "cop_info";
        public const string COPY_A4SW = "copy_a4_sw";
        public const string COPY_A3SW = "copy_a3_sw";
        public const string COPY_A41C = "copy_a4_singlecolor";
        public const string COPY_A31C = "copy_a3_singlecolor";
        public const string COPY_A4FC = "copy_a4_color";
        public const string COPY_A3FC = "copy_a3_color";
        public const string PRINT_A4SW = "print_a4_sw";
        public const string PRINT_A3SW = "print_a3_sw";
        public const string PRINT_A4FC = "print_a4_color";
        public const string PRINT_A3FC = "print_a3_color";
        public const string SCAN = "scan";
        public const string FAX = "fax";
        public const string PRICE = "price";
        public const string DATE = "date";
        public const string TIME = "time";
        public const string CNTCOLTYPE = "int8";

        #endregion

        /// <summary>
        /// Each comma-separated entry is "column type". The first word is both the column name and
        /// the key used by GetCount and SetCount, so a counter added here needs matching cases
        /// there.
        /// </summary>
        public const string TableDef_Formats = "copy_a4_sw int8,copy_a3_sw int8,copy_a4_singlecolor int8,copy_a3_singlecolor int8,copy_a4_color int8,copy_a3_color int8,print_a4_sw int8,print_a3_sw int8,print_a4_color int8,print_a3_color int8,scan int8,fax int8";
        /// <summary>
        /// Fixed columns; id auto-increments, and IncCounter relies on this to pick the newest row.
        /// </summary>
        public const string TableColumns = "id INTEGER PRIMARY KEY AUTOINCREMENT,copier int,cnt_type VARCHAR(8),cop_info VARCHAR(64),date date";
        #endregion

        #region Auflistungen

        /// <summary>
        /// The lower-case names from GetCounterTypesString are what cnt_type holds; All is also
        /// what an unknown name maps back to.
        /// </summary>
        public enum CounterTypes
        { All = 0, Total = 1, Periode = 2, Week = 3, Day = 4 }
        #endregion

        #region Properties

        /// <summary>
        /// Owned by this object and released by Dispose(true).
        /// </summary>
        ClicksDataBase _db;
        #endregion

        #region SQL Command Methods

        /// <summary>
        /// Returns the four stored type names in the order day, week, periode, total.
        /// </summary>
        public string[] GetAllCounterTypesStrings() {
            return new string[] { GetCounterTypesString(CounterTypes.Day),
            GetCounterTypesString(CounterTypes.Week),
            GetCounterTypesString(CounterTypes.Periode),
            GetCounterTypesString(CounterTypes.Total)};
        }

        /// <summary>
        /// Takes the first word of a definition such as "scan int8" and returns its German display
        /// label. An unrecognised name returns the whole input unchanged, type included.
        /// </summary>
        public static string GetColumnHeaderText(string columndef)
        {
            string ColumnName = columndef.Split(' ')[0];
            switch (ColumnName)
            {
                case COPY_A4SW:
                    return "A4-Kopien s/w";
                case COPY_A3SW:
                    return "A3-Kopien s/w";
                case COPY_A41C:
                    return "A4-Kopien 1 Farbe";
                case COPY_A31C:
                    return "A3-Kopien 1 Farbe";
                case COPY_A4FC:
                    return "A4-Kopien Vollfarbe";
                case COPY_A3FC:
                    return "A3-Kopien Vollfarbe";
                case PRINT_A4SW:
                    return "A4-Drucke s/w";
                case PRINT_A3SW:
                    return "A3-Drucke s/w";
                case PRINT_A4FC:
                    return "A4-Drucke Farbe";
                case PRINT_A3FC:
                    return "A3-Drucke Farbe";
                case SCAN:
                    return "Scans";
                case FAX:
                    return "Faxe";
                case COPIER:
                    return "Kopierer";
                case CNTTYPE:
                    return "Zählertyp";
                case COPINFO:
                    return "Infotext";
                case DATE:
                    return "Datum";
                case TIME:
                    return "Uhrzeit";
                case PRICE:
                    return "Preis";
                default:
                    return columndef;
            }
        }

        #region Methoden zu Datenkonvertierung

        #region Serverinformations-Strings

        /// <summary>
        /// Case-sensitive inverse of the overload below; anything other than the four lower-case
        /// names, including "all", maps to All.
        /// </summary>
        public static CounterTypes GetCounterTypesString(string Type)
        {
            switch (Type)
            {
                case "total":
                    return CounterTypes.Total;
                case "periode":
                    return CounterTypes.Periode;
                case "week":
                    return CounterTypes.Week;
                case "day":
                    return CounterTypes.Day;
            }
            return CounterTypes.All;
        }
        /// <summary>
        /// An enum value outside the five named ones gives "NoName".
        /// </summary>
        public static string GetCounterTypesString(CounterTypes Type)
        {
            switch (Type)
            {
                case CounterTypes.All:
                    return "all";
                case CounterTypes.Total:
                    return "total";
                case CounterTypes.Periode:
                    return "periode";
                case CounterTypes.Week:
                    return "week";
                case CounterTypes.Day:
                    return "day";
            }
            return "NoName";
        }

        public string GetCounterTypeConditions(CounterTypes type) {
            return GetCounterTypeConditions(type, DateTime.Now);
        }

        /// <summary>
        /// Builds an SQL WHERE fragment: always the cnt_type test, plus the exact given date for
        /// Day and a Monday-to-Sunday range for Week. Periode and Total have no date filter, so
        /// they match rows of that type whatever their date.
        /// </summary>
        public string GetCounterTypeConditions(CounterTypes type, DateTime date) {
            List<string> condition = new List<string>();
            condition.Add("cnt_type='" + GetCounterTypesString(type) + "'");
            if (type == CounterTypes.Day) {
                condition.Add("date='" + date.ToString("yyyy-MM-dd") + "'");
            }
            if (type == CounterTypes.Week) {
                // DayOfWeek counts Sunday as 0, and mapping it to 7 makes weeks run Monday to
                // Sunday. A Wednesday has delta 3, so Monday is 2 days back and Sunday 4 ahead. A
                // Sunday gives delta 7, so Monday is 6 days back and Sunday is the day itself.
                int delta = (int)date.DayOfWeek;
                if (delta == 0) {
                    delta = 7;
                }
                DateTime Monday = date - TimeSpan.FromDays(delta - 1);
                DateTime Sunday = date + TimeSpan.FromDays(7 - delta);
                // BETWEEN includes both ends, so Monday and Sunday rows both match.
                condition.Add("date BETWEEN '" + Monday.ToString("yyyy-MM-dd") + "' AND '" + Sunday.ToString("yyyy-MM-dd") + "'");
            }
            return string.Join(" AND ", condition.ToArray());
        }

        #endregion


        #endregion

        #endregion



        /// <summary>
        /// On the finalizer path, Dispose(false) leaves _db alone, because other managed objects
        /// must not be touched from a finalizer.
        /// </summary>
        ~DB_Counters()
        {
            Dispose(false);
        }

        #region Dispose

        bool disposed = false;

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// A second call does nothing more: _db is disposed once and then set to null.
        /// </summary>
        private void Dispose(bool disposing)
        {
            if (!disposed)
            {
                if (disposing)
                {
                    if (_db != null)
                    {
                        _db.Dispose();
                        _db = null;
                    }
                }
            }
            disposed = true;
        }

        #endregion

        #region Konstruktor

        /// <summary>
        /// Creates an SQLite ClicksDataBase for the given server value; the other three arguments
        /// are passed empty.
        /// </summary>
        public DB_Counters(string server)
        {
            _db = new ClicksDataBase(ClicksDataBase.DataBaseType.SQLite, server, "", "", "");
        }

        #endregion


        #region first stepOn SQL Methoden

        /// <summary>
        /// Passes ClicksDataBase the fixed and counter columns as one list, with one "name type"
        /// entry per element.
        /// </summary>
        public void CheckTable() {
            _db.CheckDatabase();
            _db.CheckTable(TableName, (TableColumns + "," + TableDef_Formats).Split(','));
        }

        /// <summary>
        /// An unknown name returns uint.MaxValue rather than 0; IncCounter only asks for names
        /// taken from TableDef_Formats.
        /// </summary>
        public static uint GetCount(Counters cnt, string countername) {
            switch (countername) {
                case COPY_A4SW:
                    return cnt.Copies.A4_sw;
                case COPY_A3SW:
                    return cnt.Copies.A3_sw;
                case COPY_A41C:
                    return cnt.Copies.A4_1C;
                case COPY_A31C:
                    return cnt.Copies.A3_1C;
                case COPY_A4FC:
                    return cnt.Copies.A4_Color;
                case COPY_A3FC:
                    return cnt.Copies.A3_Color;
                case PRINT_A4SW:
                    return cnt.Prints.A4_sw;
                case PRINT_A3SW:
                    return cnt.Prints.A3_sw;
                case PRINT_A4FC:
                    return cnt.Prints.A4_Color;
                case PRINT_A3FC:
                    return cnt.Prints.A3_Color;
                case SCAN:
                    return cnt.Scans;
                case FAX:
                    return cnt.Faxes;
            }
            return uint.MaxValue;
        }
        /// <summary>
        /// An unknown name is ignored and leaves cnt unchanged.
        /// </summary>
        public static void SetCount(Counters cnt, string countername, uint value) {
            switch (countername)
            {
                case COPY_A4SW:
                    cnt.Copies.A4_sw = value;
                    break;
                case COPY_A3SW:
                    cnt.Copies.A3_sw = value;
                    break;
                case COPY_A41C:
                    cnt.Copies.A4_1C = value;
                    break;
                case COPY_A31C:
                    cnt.Copies.A3_1C = value;
                    break;
                case COPY_A4FC:
                    cnt.Copies.A4_Color = value;
                    break;
                case COPY_A3FC:
                    cnt.Copies.A3_Color = value;
                    break;
                case PRINT_A4SW:
                    cnt.Prints.A4_sw = value;
                    break;
                case PRINT_A3SW:
                    cnt.Prints.A3_sw = value;
                    break;
                case PRINT_A4FC:
                    cnt.Prints.A4_Color = value;
                    break;
                case PRINT_A3FC:
                    cnt.Prints.A3_Color = value;
                    break;
                case SCAN:
                    cnt.Scans = value;
                    break;
                case FAX:
                    cnt.Faxes = value;
                    break;
            }
        }

        /// <summary>
        /// &amp;= evaluates every call, so all four rows are attempted even after a failure. The
        /// result is true only when all four succeed.
        /// </summary>
        public bool IncrementCounters(int CopierNo, Counters IncrementCounter) {
            bool ret = true;
            ret &= IncCounter(CopierNo, IncrementCounter, CounterTypes.Day);
            ret &= IncCounter(CopierNo, IncrementCounter, CounterTypes.Week);
            ret &= IncCounter(CopierNo, IncrementCounter, CounterTypes.Periode);
            ret &= IncCounter(CopierNo, IncrementCounter, CounterTypes.Total);
            return ret;
        }

        /// <summary>
        /// Adds inc_counter to the newest row matching the copier and type (and, for Day and Week,
        /// the current date window), or writes its values as a new row when no such row exists.
        /// With a null inc_counter every counter column is set to 0.
        /// </summary>
        private bool IncCounter(int CopierNo, Counters inc_counter, CounterTypes Type) {
            CheckTable();

            bool newrow = true;
            long cid = 0;
            DataTable dt;
            // Only the newest row by id is fetched; the loop below still checks cnt_type before
            // reusing its id.
            dt = _db.SQL_GetData("SELECT * FROM 'counters' WHERE copier=" + CopierNo.ToString() + " AND " + GetCounterTypeConditions(Type) + "ORDER BY id DESC LIMIT 1;");
            if (dt != null) {
                foreach (DataRow dr in dt.Rows) {
                    if (dr[CNTTYPE].Equals(GetCounterTypesString(Type))) {
                        newrow = false;
                        cid = Convert.ToInt64(dr["id"]);
                        break;
                    }
                }
            }
            if (dt != null) {
                dt.Clear();
                dt.Dispose();
                dt = null;
            }

            List<string> Values = new List<string>();
            foreach (string columndef in TableDef_Formats.Split(',')) {
                uint val = 0;
                if (inc_counter != null) {
                    val = GetCount(inc_counter, columndef.Split(' ')[0]);
                }
                // New rows and resets write plain values, so a reset sets every counter column to
                // 0.
                if (newrow || inc_counter == null) {
                    Values.Add(columndef.Split(' ')[0] + "=" + val.ToString());
                } else {
                    // Existing rows are increased inside SQL: a delta of 3 gives
                    // "copy_a4_sw=copy_a4_sw+3". Zero deltas are left out of the statement.
                    if (val > 0) {
                        Values.Add(columndef.Split(' ')[0] + "=" + columndef.Split(' ')[0] + "+" + val.ToString());
                    }
                }
            }
            // date always moves to today, so Periode and Total rows, which have no date filter,
            // carry the day of their last change.
            Values.Add("date='" + DateTime.Now.ToString("yyyy-MM-dd") + "'");

            if (newrow) {
                //neuer Datensatz
                //Die Werte, die nicht gesetzt werden müssen noch angehängt werden
                foreach (string columndef in TableColumns.Split(',')) {
                    string ColumnName = columndef.Split(' ')[0];
                    switch (ColumnName) {
                        case COPIER:
                            Values.Add(columndef.Split(' ')[0] + "=" + CopierNo.ToString());
                            break;
                        case CNTTYPE:
                            Values.Add(columndef.Split(' ')[0] + "='" + GetCounterTypesString(Type) + "'");
                            break;
                        case DATE:
                            Values.Add(columndef.Split(' ')[0] + "='" + DateTime.Now.ToString("yyyy-MM-dd") + "'");
                            break;
                    }
                }
                return _db.SQL_DoCommand(ClicksDataBase.GetInsertString(TableName, Values));
            } else {
                // The update is limited to the row found above by adding its id to the same
                // conditions.
                return _db.SQL_DoCommand(ClicksDataBase.GetUpdateString(TableName, "copier=" + CopierNo.ToString() + " AND " + GetCounterTypeConditions(Type) + " AND id=" + cid.ToString(), Values));
            }
        }

        /// <summary>
        /// If no matching row exists, a row of zeros is inserted instead.
        /// </summary>
        public bool ResetCounter(int CopierNo, CounterTypes Type) {
            return IncCounter(CopierNo, null, Type);
        }

        public DataTable GetSQLData(string sqlcommand) {
            // Trailing spaces and semicolons are trimmed and exactly one semicolon is added, so
            // "SELECT 1 ; " becomes "SELECT 1;".
            return _db.SQL_GetData(sqlcommand.TrimEnd(new char[] { ' ', ';' }) + ";");
        }

        /// <summary>
        /// date is only read here, to build the Day or Week condition, and is not updated.
        /// </summary>
        public DataTable GetSQLData(int CopierNo, CounterTypes Type, ref DateTime date) {
            return _db.SQL_GetData("SELECT * FROM 'counters' WHERE copier=" + CopierNo.ToString() + " AND " + GetCounterTypeConditions(Type, date) + ";");
        }

        /// <summary>
        /// Reads the first returned row into a fresh Counters and, when a row exists, sets date to
        /// that row's date. Without rows, the counters stay as the new Counters leaves them and
        /// date is unchanged.
        /// </summary>
        public Counters GetCounter(int CopierNo, CounterTypes Type, ref DateTime date) {
            CheckTable();
            DataTable dt;
            Counters cnt = new Counters();
            dt = _db.SQL_GetData("SELECT * FROM 'counters' WHERE copier=" + CopierNo.ToString() + " AND " + GetCounterTypeConditions(Type, date) + ";");
            if (dt != null && dt.Rows != null) {
                if (dt.Rows.Count > 0) {
                    foreach (string columndef in TableDef_Formats.Split(',')) {
                        uint count = 0;
                        try {
                            // A NULL or non-numeric cell makes Convert throw, and the catch leaves
                            // that counter at 0.
                            count = Convert.ToUInt32(dt.Rows[0][columndef.Split(' ')[0]]);
                        } catch { }
                        SetCount(cnt, columndef.Split(' ')[0], count);
                    }
                    try {
                        // If the date cell cannot be converted, the message goes to the console
                        // and date keeps the caller's value.
                        date = Convert.ToDateTime(dt.Rows[0][DATE]);
                    } catch (Exception ex) {
                        Console.WriteLine(ex.Message);
                    }
                }
                dt.Clear();
                dt.Dispose();
                dt = null;
            }
            return cnt;
        }
        #endregion
    }
}

/*
 * Stores and queries billing transactions in an SQLite table named transactions through a
 * ClicksDataBase opened on the given server path. Each row holds an autoincrement id, date, time,
 * copier number, price and twelve int8 counter columns. CheckTable runs at the start of both
 * SaveTransaction and GetTransactions, so the database and table are checked before every write or
 * read. Dispose releases the ClicksDataBase and sets _db to null.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Windows.Forms;

namespace RENSALIN
{
    public class DB_Transactions
    {
        public const string TableName = "transactions";
        //'id','date','time','copier','price'
        public const string TableColumns = "id INTEGER PRIMARY KEY AUTOINCREMENT," +
                                            "date date,time time,copier int,price float";

        private ClicksDataBase _db;

        #region Dispose

        ~DB_Transactions()
        {
            // Do not re-create Dispose clean-up code here.

            // Calling Dispose(false) is optimal in terms of
            // readability and maintainability.
            Dispose(false);
        }

        public void Dispose()
        {
            // Do not change this code.  Put clean-up code in Dispose(bool disposing).
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        private bool disposed = false;

        /// <summary>
        /// Releases _db only on an explicit Dispose call; from the finalizer it touches no managed
        /// objects, since they may already have been finalized. The disposed flag makes repeat
        /// calls do nothing.
        /// </summary>
        void Dispose(bool disposing)
        {
            if (!disposed)
            {
                if (disposing)
                {
                    // Dispose managed resources.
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

        public DB_Transactions(string server)
        {
            _db = new ClicksDataBase(ClicksDataBase.DataBaseType.SQLite, server, "", "", "");
        }

        public void CheckTable()
        {
            _db.CheckDatabase();
            string counter_columns = "copy_a4_sw int8,copy_a3_sw int8,copy_a4_singlecolor int8,copy_a3_singlecolor int8," +
                                     "copy_a4_color int8,copy_a3_color int8,print_a4_sw int8,print_a3_sw int8," +
                                     "print_a4_color int8,print_a3_color int8,scan int8,fax int8";
            // The counter column list is appended to TableColumns and split on commas into one
            // definition per column.
            _db.CheckTable(TableName, (TableColumns +
                "," + counter_columns).Split(','));
        }

        public bool SaveTransaction(int CopierNo, Customer cst_data)
        {
            CheckTable();
            List<string> values = new List<string>();
            // Must list the same columns as CheckTable so that each value written has a matching
            // column.
            string[] counter_columns = ("copy_a4_sw int8,copy_a3_sw int8,copy_a4_singlecolor int8,copy_a3_singlecolor int8," +
                                        "copy_a4_color int8,copy_a3_color int8,print_a4_sw int8,print_a3_sw int8," +
                                        "print_a4_color int8,print_a3_color int8,scan int8,fax int8").Split(',');
            foreach (string column in counter_columns)
            {
                uint anz = 0;
                // The first token of each definition, e.g. "scan" from "scan int8", is the key
                // looked up in the customer's counters.
                anz = DB_Counters.GetCount(cst_data.All_Counters, column.Split(' ')[0]);

                values.Add(column.Split(' ')[0] + "=" + anz);
            }

            // Only copier, price, date and time get values here; id is left to the autoincrement.
            foreach (string column in TableColumns.Split(','))
                switch (column.Split(' ')[0])
                {
                    case "copier":
                        values.Add(column.Split(' ')[0] + "=" + CopierNo);
                        break;

                    case "price":
                        // Replacing the comma keeps the number valid in SQL under a comma-decimal
                        // culture: 1,25 becomes 1.25.
                        values.Add(column.Split(' ')[0] + "=" + cst_data.All_ToPay.ToString().Replace(",", "."));
                        break;

                    case "date":
                        // Date and time are written as quoted text in yyyy-MM-dd and HH:mm:ss
                        // form.
                        values.Add(column.Split(' ')[0] + "=" + "'" + DateTime.Now.ToString("yyyy-MM-dd") + "'");
                        break;

                    case "time":
                        values.Add(column.Split(' ')[0] + "=" + "'" + DateTime.Now.ToString("HH:mm:ss") + "'");
                        break;
                }

            return _db.SQL_DoCommand(ClicksDataBase.GetInsertString(DB_Transactions.TableName, values));
        }

        public DataTable GetTransactions(DateTime datetime1, DateTime datetime2)
        {
            CheckTable();
            List<string> values = new List<string>();

            // BETWEEN on yyyy-MM-dd strings includes both end days, and the time part of both
            // arguments is ignored.
            string search = "date BETWEEN '" + datetime1.ToString("yyyy-MM-dd") + "' AND '" + datetime2.ToString("yyyy-MM-dd") + "'";
            DataTable dt = _db.SQL_GetData("SELECT * FROM '" + DB_Transactions.TableName + "' WHERE " + search + ";");
            // When the server name splits into exactly three parts on '-' and '.', the middle part
            // prefixes each id: for "a-07.db" and id 42 the row shows "07-00042".
            string[] ids = _db.Server.Split(new char[] { '-', '.' });
            if (ids.Length == 3)
            {
                foreach (DataRow row in dt.Rows)
                {
                    uint id = 0;
                    try
                    {
                        // An id that fails to convert is shown as zero, e.g. "07-00000".
                        id = Convert.ToUInt32(row["id"]);
                    }
                    catch
                    {}
                    row["id"] = ids[1] + "-" + string.Format("{0:00000}", id);
                }
            }

            return dt;
        }
    }
}

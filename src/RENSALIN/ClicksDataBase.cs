/*
 * Wraps one database's connection settings and runs SQL against it, opening a fresh connection for
 * each call and closing it before returning. The string constructor maps a type name to
 * DataBaseType, and ConstructorCommon stores the settings. GetConnectionString then builds the
 * connection text used by CheckDatabase, CheckTable, SQL_DoCommand and SQL_GetData. Only SQLite
 * and the two MSSQL types have branches in these methods, so other types make the calls return
 * false or null. Failures are mostly caught and reported through the return value, the console or
 * a message box rather than thrown. The static helpers build INSERT, UPDATE and WHERE text from
 * "column=value" strings.
 */
using System;
using System.Data.Sql;
using System.Diagnostics;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Data;
using System.Data.SQLite;
using System.Data.SqlClient;
using RENSALIN;

namespace RENSALIN
{
    public class ClicksDataBase : IDisposable
    {
        /// <summary>
        /// The string constructor accepts a name for each of the five values. The numeric values
        /// follow declaration order, from 0 for SQLite up to 4.
        /// </summary>
        public enum DataBaseType : int
        {
            SQLite,
            MySQL,
            MSSQL,
            MSSQL2008,
            PostGreSQL,
        }
        /// <summary>
        /// Starts as SQLite, but both constructors overwrite it through ConstructorCommon.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        DataBaseType _dbType = DataBaseType.SQLite;
        public DataBaseType dbType
        {
            get
            {
                return _dbType;
            }
        }
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        String _server = "";
        public String Server
        {
            get
            {
                return _server;
            }
        }
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        String _database = "";
        public String Database
        {
            get
            {
                return _database;
            }
        }
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        String _username = "";
        public String UserName
        {
            get
            {
                return _username;
            }
        }
        /// <summary>
        /// Kept as given and copied in plain text into the MSSQL connection string.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        String _password = "";
        public String PassWord
        {
            get
            {
                return _password;
            }
        }

        /// <summary>
        /// Matching ignores case and surrounding spaces, so " SQLite " selects SQLite. An unknown
        /// name shows a message box and keeps the MySQL default. A null name throws inside the try,
        /// and the empty catch swallows that, which also leaves MySQL. MySQL has no branch in the
        /// query methods, so such an instance answers every call with false or null.
        /// </summary>
        public ClicksDataBase(String databasetype, String server, String database, String username, String password)
        {
            DataBaseType dbType = DataBaseType.MySQL;
            try
            {
                switch (databasetype.ToLower().Trim())
                {

                    case "mssql":
                        dbType = DataBaseType.MSSQL;
                        break;
                    case "mssql2008":
                        dbType = DataBaseType.MSSQL2008;
                        break;
                    case "mysql":
                        dbType = DataBaseType.MySQL;
                        break;
                    case "postgresql":
                        dbType = DataBaseType.PostGreSQL;
                        break;
                    case "sqlite":
                        dbType = DataBaseType.SQLite;
                        break;
                    default:
                        MsgBox.Show("Fehler", MessageBoxButtons.OK, new String[]{"Falscher Datenbanktyp in der Konfiguration angegeben!","Erlaubte Typen: MSSQL, MYSQL, SQLITE, POSTGRESQL"});
                        break;
                }
            }
            catch
            {
            }

            // Runs after the switch whatever happened inside it, so an object is always built.
            ConstructorCommon(dbType, server, database, username, password);
            
        }

        public ClicksDataBase(DataBaseType databasetype, String server, String database, String username, String password)
        {
            ConstructorCommon(databasetype, server, database, username, password);
        }

        /// <summary>
        /// The fields must be assigned first, because the SQLite check below reads the dbType
        /// property, which returns _dbType and must already hold the new value.
        /// </summary>
        private void ConstructorCommon(DataBaseType databasetype, String server, String database, String username, String password)
        {
            _dbType = databasetype;
            _server = server;
            _database = database;
            _username = username;
            _password = password;
            String dllpath = "";
            if (dbType == DataBaseType.SQLite)
            {
                try
                {
                    // Any exception from the DLL load is swallowed, so construction still
                    // completes if the load fails.
                    Tools.LoadEmbeddedDLL(ref dllpath, "sqlite3.dll");
                }
                catch
                {
                }
            }
        }



        /// <summary>
        /// No connection is held between calls, so Dispose(bool) has nothing to release and only
        /// records that disposal happened. Both the finalizer and Dispose route there.
        /// </summary>
        ~ClicksDataBase()
        {
            Dispose(false);
        }

        public void Dispose()
        {
            Dispose(true);
            // Skips the finalizer once Dispose has run explicitly.
            GC.SuppressFinalize(this);
        }

        private bool disposed = false;

        private void Dispose(bool disposing)
        {
            if (!disposed)
            {
            }
            disposed = true;
        }

        /// <summary>
        /// Uses a 15-second timeout. The value only reaches the MSSQL connection string, where
        /// Connection Timeout is measured in seconds.
        /// </summary>
        public bool CheckDatabase()
        {
            return CheckDatabase(15);
        }

        public bool CheckDatabase(int timeout)
        {
            switch (_dbType)
            {
                case DataBaseType.SQLite:
                    SQLiteConnection cn = null;
                    try
                    {
                        // For SQLite the server field is the database file path. A missing file is
                        // created empty first. If creation fails, the message is shown and the
                        // Open below decides the result.
                        if (!System.IO.File.Exists(_server))
                        {
                            try
                            {
                                SQLiteConnection.CreateFile(_server);
                            }
                            catch (Exception ex)
                            {
                                MessageBox.Show(ex.Message);
                            }
                        }
                        cn = new SQLiteConnection(GetConnectionString());
                        cn.Open();
                        // The finally block still runs after this return, so the connection is
                        // closed. A result of true only means the connection could be opened.
                        return true;
                    }
                    catch
                    {

                    }
                    finally
                    {
                        if (cn != null)
                        {
                            cn.Close();
                            cn.Dispose();
                            cn = null;
                        }
                    }
                    break;
                case DataBaseType.MSSQL:
                case DataBaseType.MSSQL2008:
                    SqlConnection cn2 = null;
                    try
                    {
                        // With timeout 15, the text ends in ";Connection Timeout = 15", appended
                        // after the password part.
                        cn2 = new SqlConnection(GetConnectionString() + ";Connection Timeout = " + timeout);
                        cn2.Open();
                        return true;
                    }
                    catch
                    {
                    }
                    finally
                    {
                        if (cn2 != null)
                        {
                            cn2.Close();
                            cn2.Dispose();
                            cn2 = null;
                        }
                    }
                    break;
            }
            // Reached when opening failed or when the type has no branch, such as MySQL.
            return false;
        }

        /// <summary>
        /// SQLite uses only the file path: server "clicks.db" gives "data
        /// source=clicks.db;datetimeformat=ISO8601;version=3". MSSQL uses server, database, user
        /// and password. Any other type yields null.
        /// </summary>
        private String GetConnectionString()
        {
            switch (_dbType)
            {
                case DataBaseType.SQLite:
                    return "data source=" + _server + ";datetimeformat=ISO8601;version=3";
                case DataBaseType.MSSQL:
                case DataBaseType.MSSQL2008:
                    return "Data Source=" + _server + "; Initial Catalog = " + _database + "; User Id = " + _username + "; Password = " + _password;
                default:
                    return null;
            }
        }


        /// <summary>
        /// Each entry of columns is a definition of the form "name type ...", such as "hits
        /// INTEGER". The existing columns are read as "name type" pairs, and then the table is
        /// either created or extended with the missing columns. Only the SQLite branch reads
        /// columns. For other types the list stays empty, so a CREATE TABLE is always issued.
        /// </summary>
        public bool CheckTable(string tablename, string[] columns)
        {
            List<String> lstColumns = new List<String>();
            // LIMIT 0 returns no rows but still exposes the field names and declared types.
            string sql = "SELECT * from '" + tablename + "' WHERE id=99999999 LIMIT 0;";
            switch (_dbType)
            {
                case DataBaseType.SQLite:
                    SQLiteConnection cn = null;
                    SQLiteCommand cmd = null;
                    SQLiteDataReader reader = null;
                    try
                    {
                        cn = new SQLiteConnection(GetConnectionString());
                        cn.Open();

                        cmd = new SQLiteCommand(cn);
                        cmd.CommandText = sql;

                        reader = cmd.ExecuteReader();

                        for (int i = 0; i < reader.FieldCount; i++)
                        {
                            lstColumns.Add(reader.GetName(i) + " " + reader.GetDataTypeName(i));
                        }
                    }
                    catch
                    {
                    }
                    finally
                    {
                        if (reader != null)
                        {
                            reader.Close();
                            reader.Dispose();
                        }
                        if (cmd != null)
                        {
                            cmd.Dispose();
                        }
                        if (cn != null)
                        {
                            cn.Close();
                            cn.Dispose();
                        }
                    }
                    break;
            }

            String[] scolumns = lstColumns.ToArray();
            lstColumns.Clear();
            lstColumns = null;

            bool ret = true;

            // An empty list, from a missing table or from any failed read, is taken to mean there
            // is no table. Example: columns {"id INTEGER PRIMARY KEY", "hits INTEGER"} gives
            // CREATE TABLE 't' (id INTEGER PRIMARY KEY,hits INTEGER);.
            if (scolumns.Length == 0)
            {
                ret &= SQL_DoCommand("CREATE TABLE '" + tablename + "' (" + String.Join(",", columns) + ");");
            }
            else
            {
                foreach (String col in columns)
                {
                    // Empty definitions are skipped.
                    if (col.Length > 0)
                    {
                        bool found = false;
                        foreach (String col2 in scolumns)
                        {
                            // Names are compared by their first word only and case-sensitively, so
                            // "Hits" and "hits" count as different columns.
                            String name1 = col2.Split(new char[] { ' ' })[0];
                            if (name1.Equals(col.Split(new char[] { ' ' })[0]))
                            {
                                found = true;
                                String type1 = col2.Split(new char[] { ' ' })[1].ToLower();
                                // The loop stops at the first name match whether or not the
                                // declared types agree. A type difference therefore changes
                                // nothing; only whether the name exists matters.
                                if (type1.Equals(col.Split(new char[] { ' ' }, 2)[1].ToLower())||col.ToLower().Contains("autoincrement")||col.ToLower().Contains("primary key"))
                                {
                                    break;
                                }
                                else
                                {
                                    break;
                                }
                            }
                        }
                        if (!found)
                        {
                            // Only the second word becomes the column type: "hits INTEGER NOT
                            // NULL" adds column 'hits' as INTEGER.
                            ret &= SQL_DoCommand("ALTER TABLE '" + tablename + "' ADD COLUMN '" + col.Split(new char[] { ' ' })[0] + "' " + col.Split(new char[] { ' ' })[1] + ";");
                        }
                    }
                }
            }
            // ret is ANDed with each command result, so one failed CREATE or ALTER makes the whole
            // call return false.
            return ret;
        }


        /// <summary>
        /// Runs a statement that returns no rows, on its own connection. A result of true means it
        /// ran without an exception; the affected row count is ignored. Errors are written to the
        /// console and give false, as does an unsupported type.
        /// </summary>
        public bool SQL_DoCommand(string CommandString)
        {
            switch (_dbType)
            {
                case DataBaseType.SQLite:
                    SQLiteConnection cn = null;

                    SQLiteCommand comm = null;
                    try
                    {
                        cn = new SQLiteConnection(GetConnectionString());
                        cn.Open();
                        comm = new SQLiteCommand(cn);
                        comm.CommandText = CommandString;
                        comm.ExecuteNonQuery();
                        return true;
                    }
                    catch (Exception ex)
                    {
                        Console.Write(ex.Message);
                    }
                    finally
                    {
                        if (comm != null)
                        {
                            comm.Dispose();
                        }
                        if (cn != null)
                        {
                            cn.Close();
                            cn.Dispose();
                        }
                    }
                    break;
                case DataBaseType.MSSQL:
                case DataBaseType.MSSQL2008:
                    SqlConnection cn2 = null;
                    SqlCommand comm2 = null;
                    try
                    {
                        cn2 = new SqlConnection(GetConnectionString());
                        cn2.Open();
                        comm2 = new SqlCommand(CommandString, cn2);
                        comm2.ExecuteNonQuery();
                        return true;
                    }
                    catch (Exception ex)
                    {
                        Console.Write(ex.Message);
                    }
                    finally
                    {
                        if (comm2 != null)
                        {
                            comm2.Dispose();
                        }
                        if (cn2 != null)
                        {
                            cn2.Close();
                            cn2.Dispose();
                        }
                    }
                    break;
            }
            return false;
        }

        /// <summary>
        /// Returns query results as a DataTable, or null on any exception or unsupported type. For
        /// SQLite the columns and rows are built by hand from the declared types. For MSSQL,
        /// SqlDataAdapter infers them.
        /// </summary>
        public DataTable SQL_GetData(string CommandString)
        {
            switch (_dbType)
            {
                case DataBaseType.SQLite:
                    try
                    {
                        SQLiteConnection cn = new SQLiteConnection(GetConnectionString());

                        cn.Open();

                        SQLiteCommand comm = new SQLiteCommand(cn);
                        comm.CommandText = CommandString;
                        SQLiteDataReader reader = comm.ExecuteReader();

                        DataTable ret = new DataTable();


                        // Datentypen zuweisen
                        for (int i = 0; i < reader.FieldCount; i++)
                        {
                            String name = Convert.ToString(reader.GetName(i));
                            // The declared type is cut at '(' and lowercased, so "VARCHAR(50)"
                            // becomes "varchar". Integer types map to long, except a column named
                            // exactly "id", which becomes String. float, double, date and time map
                            // to matching types, and anything else maps to String.
                            switch (reader.GetDataTypeName(i).Split(new char[] { '(' })[0].ToLower())
                            {
                                case "integer":
                                case "int":
                                case "int2":
                                case "int4":
                                case "int8":
                                case "int32":
                                case "int64":
                                    if (name == "id")
                                    {
                                        ret.Columns.Add(name, typeof(String));
                                    }
                                    else
                                    {
                                        ret.Columns.Add(name, typeof(long));
                                    }
                                    break;
                                case "float": ret.Columns.Add(name, typeof(float)); break;
                                case "double": ret.Columns.Add(name, typeof(double)); break;
                                case "date":
                                case "time": ret.Columns.Add(name, typeof(DateTime)); break;
                                case "string":
                                case "varchar": ret.Columns.Add(name, typeof(String)); break;
                                default: ret.Columns.Add(name, typeof(String)); break;
                            }
                        }

                        // Each field's name and type are read again for every row. A failed read
                        // leaves an empty string.
                        while (reader.Read())
                        {
                            DataRow r = ret.NewRow();
                            String value = "";
                            String name = "";
                            String typename = "";
                            for (int i = 0; i < reader.FieldCount; i++)
                            {
                                try
                                {
                                    name = Convert.ToString(reader.GetName(i));
                                }
                                catch
                                {
                                    name = "";
                                }
                                try
                                {
                                    typename = reader.GetDataTypeName(i).Split(new char[] { '(' })[0].ToLower();
                                }
                                catch
                                {
                                    typename = "";
                                }

                                try
                                {
                                    value = typename == "int8" ? reader.GetInt64(i).ToString() : reader[i].ToString();
                                }
                                catch
                                {
                                    value = "";
                                }

                                try
                                {
                                    // Wert setzen
                                    if (typename != null)
                                    {
                                        switch (typename)
                                        {
                                            // varchar breaks out of the switch and falls through
                                            // to the plain string assignment below. The typed
                                            // cases use continue to skip that assignment.
                                            case "varchar":

                                                break;
                                            case "float":
                                                try
                                                {
                                                    r[name] = Convert.ToDouble(value);
                                                }
                                                catch (Exception ex)
                                                {
                                                    Console.WriteLine(ex.Message);
                                                    r[name] = 0;
                                                }
                                                continue;
                                            case "integer":
                                            case "int":
                                            case "int2":
                                            case "int4":
                                            case "int8":
                                                try
                                                {
                                                    r[name] = Convert.ToInt64(value);
                                                }
                                                catch
                                                {
                                                    r[name] = 0;
                                                }
                                                continue;
                                            case "double":
                                                try
                                                {
                                                    r[name] = Convert.ToDouble(value);
                                                }
                                                catch
                                                {
                                                    r[name] = 0;
                                                }

                                                continue;
                                            case "date":
                                                try
                                                {
                                                    // DateTime.Parse uses the current culture here.
                                                    r[name] = DateTime.Parse(value);
                                                }
                                                catch
                                                {
                                                    r[name] = null;
                                                }
                                                continue;
                                            case "time":
                                                try
                                                {
                                                    r[name] = DateTime.Parse(value);
                                                }
                                                catch
                                                {
                                                    r[name] = null;
                                                }
                                                continue;
                                        }
                                    }
                                    try
                                    {
                                        // Reached for varchar and for types not listed in the
                                        // switch. The string is converted to the column's type,
                                        // and if that fails an empty string is tried.
                                        r[name] = value;
                                    }
                                    catch
                                    {
                                        r[name] = "";
                                    }
                                }
                                catch (Exception ex)
                                {
                                    Console.WriteLine(ex.Message);
                                }
                            }
                           
                            // The row is added even if some fields failed, leaving those cells at
                            // their default.
                            ret.Rows.Add(r);
                        }
                        // The reader, command and connection are released in that order before the
                        // table is returned.
                        reader.Close();
                        reader.Dispose();
                        comm.Dispose();
                        cn.Close();
                        cn.Dispose();
                        return ret;
                    }
                    catch (Exception ex)
                    {
                        Console.Write(ex.Message);
                    }
                    break;
                case DataBaseType.MSSQL:
                case DataBaseType.MSSQL2008:

                    SqlConnection cn2 = null;
                    SqlCommand comm2 = null;
                    SqlDataAdapter da = null;
                    try
                    {
                        cn2 = new SqlConnection(GetConnectionString());
                        cn2.Open();
                        comm2 = new SqlCommand(CommandString, cn2);

                        DataTable temp = new DataTable();
                        da = new SqlDataAdapter(comm2);
                        // The connection is already open, so Fill leaves it open; the finally
                        // block closes it after the return.
                        da.Fill(temp);

                        return temp;

                    }
                    catch (Exception ex)
                    {
                        Console.Write(ex.Message);
                    }
                    finally
                    {
                        if (da != null)
                        {
                            da.Dispose();
                        }
                        if (comm2 != null)
                        {
                            comm2.Dispose();
                        }
                        if (cn2 != null)
                        {
                            cn2.Close();
                            cn2.Dispose();
                        }
                    }
                    break;
            }
            return null;
        }

        /// <summary>
        /// Combines the day from one column with the time of another. Both cells are parsed with
        /// DateTime.Parse under the current culture. Fractions of a second are dropped, and parse
        /// or index errors propagate to the caller.
        /// </summary>
        public static DateTime GetDateTime(DataTable table, int rowindex, String datecolumn, String timecolumn)
        {
            DateTime d = DateTime.Parse(table.Rows[rowindex][datecolumn].ToString());
            DateTime t = DateTime.Parse(table.Rows[rowindex][timecolumn].ToString());
            return new DateTime(d.Year, d.Month, d.Day, t.Hour, t.Minute, t.Second);
        }

        /// <summary>
        /// Each entry is "column=value", split at the first '='. The column is double-quoted and
        /// the value is copied raw, so string values must carry their own quotes. Entries without
        /// '=' are skipped. Example: {"name='a'", "n=5"} gives INSERT INTO "t" ("name","n") VALUES
        /// ('a',5);.
        /// </summary>
        public static String GetInsertString(String Table, List<String> Values)
        {
            String columns = "";
            String values = "";
            foreach (var value in Values)
            {
                String[] split = value.Split(new char[] { '=' }, 2);
                if (split.Length == 2)
                {
                    if (columns.Length > 0)
                    {
                        columns += ",";
                    }
                    if (values.Length > 0)
                    {
                        values += ",";
                    }
                    columns += '"' + split[0] + '"';
                    values += split[1];
                }
            }
            return "INSERT INTO \"" + Table + "\" (" + columns + ") VALUES (" + values + ");";
        }

        public static String GetUpdateString(String Table, String Conditions, List<String> Values)
        {
            String _values = "";
            // Entries are already "column=value" text. Empty entries leave ", ," gaps, which the
            // loop collapses: {"a=1", "", "b=2"} joins to "a=1, , b=2" and becomes "a=1, b=2".
            // Conditions go in raw after WHERE, so text from GetConditionsString with withoutWhere
            // set fits there.
            _values = String.Join(", ", Values.ToArray()).Trim(new Char[] { ',', ' ' });
            while(_values.Contains(", ,"))
            {
                _values = _values.Replace(", ,", ",");
            }
            return "UPDATE \"" + Table + "\" SET " + _values + " WHERE " + Conditions + ";";
        }


        /// <summary>
        /// Same as the two-argument form, with the " WHERE " prefix added.
        /// </summary>
        public static String GetConditionsString(List<String> Conditions)
        {
            return GetConditionsString(Conditions, false);
        }

        /// <summary>
        /// Joins entries with AND. For "column=value" entries, a value that starts with a quote or
        /// parses as an unsigned 32-bit number is kept as written, and any other value is wrapped
        /// in single quotes. Entries without '=' are copied raw. Example: {"id=5", "name=bob",
        /// "x&gt;3"} gives " WHERE id=5 AND name='bob' AND x&gt;3". An empty list returns "" with
        /// no WHERE.
        /// </summary>
        public static String GetConditionsString(List<String> Conditions, bool withoutWhere)
        {
            String rtn = "";
            if (Conditions.Count > 0)
            {
                foreach (var condition in Conditions)
                {
                    String[] split = condition.Split(new char[] { '=' }, 2);

                    if (split.Length == 2)
                    {
                        if (rtn.Length > 0)
                        {
                            rtn += " AND ";
                        }
                        if (split[1].Trim().StartsWith("'"))
                        {
                            rtn += condition;
                        }
                        else
                        {
                            try
                            {
                                // The result is discarded, because the call only tests whether the
                                // value is numeric. "x=-3" fails the test and becomes x='-3'.
                                Convert.ToUInt32(split[1]);
                                rtn += condition;
                            }
                            catch
                            {
                                rtn += split[0] + "='" + split[1] + "'";
                            }
                        }
                    }
                    else
                    {
                        if (rtn.Length > 0)
                        {
                            rtn += " AND ";
                        }
                        rtn += condition;
                    }
                }
                if (!withoutWhere)
                {
                    rtn = " WHERE " + rtn;
                }
            }
            return rtn;
        }

    }
}

/*
 * Maps table definitions, declared as fields on subclasses, onto SQLite or Microsoft SQL Server
 * databases: it creates tables, adds or alters columns and builds SQL text. A concrete subclass
 * holds TableDefinition fields, and each of those holds ColumnDefinition fields whose names can be
 * overridden from ini files through SetString. The DataBase constructor links those tables back to
 * the instance, and SetServer picks the backend, stores the connection data and runs CheckTables.
 * Every query goes through SQL_DoCommand or SQL_GetData, which open a fresh connection per call
 * and report failure as false or null after writing the exception message to the console. Helper
 * methods turn "column=value" strings, SqlValues and DataRows into INSERT, UPDATE and WHERE text,
 * and copy row values to and from WinForms controls.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SQLite;
using System.Data.SqlClient;
using System.IO;
using System.Windows.Forms;
using System.Net;
using System.Reflection;
using System.Diagnostics;

namespace RENSALIN
{
    /// <summary>
    /// Derived classes declare public fields whose type derives directly from TableDefinition. The
    /// constructor and CheckTables find them by reflection, so fields of any other type, or of a
    /// deeper subclass, are ignored.
    /// </summary>
    public class DataBase : IDisposable
    {
        #region Database types
        /// <summary>
        /// Backends accepted by SetServer; MSSQL and MSSQL2008 take the same branch in every switch
        /// of this class.
        /// </summary>
        public enum DataBaseType
        {
            /// <summary>
            /// For SQLite the Server value is the path of the database file, which CheckDatabase
            /// creates when it is missing.
            /// </summary>
            SQLite,
            MSSQL,
            MSSQL2008
        }

        /// <summary>
        /// Different types of columns
        /// </summary>
        public enum ColumnType
        {
            /// <summary>
            /// Auto-increment key: INTEGER PRIMARY KEY AUTOINCREMENT in SQLite, bigint NOT NULL
            /// IDENTITY in MSSQL, and Int64 in DataType.
            /// </summary>
            ID,
            /// <summary>
            /// The number matches the MSSQL width (tinyint, smallint, int, bigint), while SQLite
            /// stores all four integer kinds as int8.
            /// </summary>
            Integer1,
            Integer2,
            Integer4,
            Integer8,
            /// <summary>
            /// Float through Numeric carry Length and Decimals; in SQLite all four become
            /// float(Length,Decimals).
            /// </summary>
            Float,
            Double,
            Decimal,
            Numeric,
            /// <summary>
            /// Char and VarChar use Length as their character count; Text has no length and becomes
            /// varchar(max) on MSSQL.
            /// </summary>
            Char,
            VarChar,
            Text,
            /// <summary>
            /// Date and Time map to DateTime and never get a NOT NULL suffix, whatever NotNull
            /// says.
            /// </summary>
            Date,
            Time
        }

        /// <summary>
        /// Definition of a column of a database-table
        /// </summary>
        public class ColumnDefinition
        {
            /// <summary>
            /// Column name written into SQL and checked by IsNameValid in the constructor; through
            /// NewColumn it may come from an ini file rather than from code.
            /// </summary>
            public string Name;
            public ColumnType Type;
            /// <summary>
            /// Stays 1 unless a constructor overload taking a length sets it, and those overloads
            /// accept a length only for the fractional and character types.
            /// </summary>
            public int Length = 1;
            public int Decimals = 0;
            public bool NotNull = false;
            /// <summary>
            /// Emitted only for MSSQL, as DEFAULT '...' with the value trimmed.
            /// </summary>
            public string DefaultValue;
            public bool PrimaryKey = false;
            /// <summary>
            /// The ini key under which NewColumn looked up Name.
            /// </summary>
            public string IniKeyName;

            /// <summary>
            /// Throws before assigning anything when the name fails IsNameValid, for example "2nd"
            /// or "a-b".
            /// </summary>
            public ColumnDefinition(string iniKey, string Name, ColumnType coltype)
            {
                if (!IsNameValid(Name)) { throw new Exception("Invalid column name '" + Name + "'"); }
                IniKeyName = iniKey;
                this.Name = Name;
                this.Type = coltype;
            }
            /// <summary>
            /// The length is accepted only when Tools.IsIn matches the type against Char, Decimal,
            /// Double, Float, Numeric or VarChar; any other type throws. The Decimals and NotNull
            /// overloads chain through here and so inherit the same check.
            /// </summary>
            public ColumnDefinition(string iniKey, string Name, ColumnType coltype, int Length)
                : this(iniKey, Name, coltype)
            {
                if (!Tools.IsIn(coltype, ColumnType.Char, ColumnType.Decimal, ColumnType.Double, ColumnType.Float, ColumnType.Numeric, ColumnType.VarChar))
                {
                    throw new Exception("Length could not set for column type '" + coltype.ToString() + "'");
                }
                this.Length = Length;
            }
            /// <summary>
            /// Chains through the length check first, so decimals can only be given for types that
            /// accept a length.
            /// </summary>
            public ColumnDefinition(string iniKey, string Name, ColumnType coltype, int Length, int Decimals)
                : this(iniKey, Name, coltype, Length)
            {
                this.Decimals = Decimals;
            }
            public ColumnDefinition(string iniKey, string Name, ColumnType coltype, int Length, bool NotNull)
                : this(iniKey, Name, coltype, Length)
            {
                this.NotNull = NotNull;
            }
            /// <summary>
            /// Full form: it chains through the NotNull overload, which in turn chains through the
            /// length check.
            /// </summary>
            public ColumnDefinition(string iniKey, string Name, ColumnType coltype, int Length, bool NotNull, string DefaultValue, bool PrimaryKey)
                : this(iniKey, Name, coltype, Length, NotNull)
            {
                this.DefaultValue = DefaultValue;
                this.PrimaryKey = PrimaryKey;
            }

            /// <summary>
            /// Suffix appended by ColumnTypeString to every type except ID, Date and Time; it is
            /// empty when NotNull is false.
            /// </summary>
            public string NotNullString
            {
                get
                {
                    if (!NotNull) { return ""; }
                    return " NOT NULL";
                }
            }
            /// <summary>
            /// Produces one column clause for CREATE TABLE or ALTER TABLE. For a Decimal column
            /// named Price with Length 10, Decimals 2 and NotNull, SQLite gets "Price" float(10,2)
            /// NOT NULL and MSSQL gets [Price] decimal(10,2) NOT NULL.
            /// </summary>
            public string DefinitionString(DataBaseType dbtype)
            {
                return DataBase.Quote(dbtype, Name) + " " + this.ColumnTypeString(dbtype) + this.DefaultString(dbtype);
            }
            /// <summary>
            /// SQLite never gets a DEFAULT clause. For MSSQL a DefaultValue of " 0 " becomes
            /// DEFAULT '0', and a null DefaultValue gives an empty string.
            /// </summary>
            public string DefaultString(DataBaseType dbtype)
            {
                if (this.DefaultValue != null && this.DefaultValue.Trim().Length >= 0)
                {
                    switch (dbtype)
                    {
                        case DataBaseType.MSSQL:
                        case DataBaseType.MSSQL2008:
                            return " DEFAULT '" + this.DefaultValue.Trim() + "'";
                    }
                }
                return "";
            }
            /// <summary>
            /// Translates the abstract type for each backend and returns null only for a backend or
            /// type value that the switches do not cover. SQLite collapses sizes: every integer
            /// kind becomes int8 and every fractional kind becomes float(Length,Decimals). MSSQL
            /// keeps distinct types and applies Length and Decimals only to decimal, numeric, char
            /// and varchar.
            /// </summary>
            public string ColumnTypeString(DataBaseType dbtype)
            {
                switch (dbtype)
                {
                    case DataBaseType.SQLite:
                        switch (Type)
                        {
                            // The ID type carries its own key text, so the NotNull suffix is never
                            // appended to it.
                            case ColumnType.ID:
                                return "INTEGER PRIMARY KEY AUTOINCREMENT";
                            case ColumnType.Integer1:
                            case ColumnType.Integer2:
                            case ColumnType.Integer4:
                            case ColumnType.Integer8:
                                return "int8" + this.NotNullString;
                            case ColumnType.Float:
                                return "float(" + Length + "," + Decimals  + ")" + this.NotNullString;
                            case ColumnType.Double:
                                return "float(" + Length + "," + Decimals + ")" + this.NotNullString;
                            case ColumnType.Decimal:
                                return "float(" + Length + "," + Decimals + ")" + this.NotNullString;
                            case ColumnType.Numeric:
                                return "float(" + Length + "," + Decimals + ")" + this.NotNullString;
                            case ColumnType.Char:
                                return "char(" + Length + ")" + this.NotNullString;
                            case ColumnType.VarChar:
                                return "varchar(" + Length + ")" + this.NotNullString;
                            case ColumnType.Text:
                                return "text" + this.NotNullString;
                            case ColumnType.Date:
                                return "date";
                            case ColumnType.Time:
                                return "time";
                        }
                        break;
                    case DataBaseType.MSSQL:
                    case DataBaseType.MSSQL2008:
                        switch (Type)
                        {
                            case ColumnType.ID:
                                return "bigint NOT NULL IDENTITY";
                            case ColumnType.Integer1:
                                return "tinyint" + this.NotNullString;
                            case ColumnType.Integer2:
                                return "smallint" + this.NotNullString;
                            case ColumnType.Integer4:
                                return "int" + this.NotNullString;
                            case ColumnType.Integer8:
                                return "bigint" + this.NotNullString;
                            case ColumnType.Float:
                                return "real" + this.NotNullString;
                            case ColumnType.Double:
                                return "float" + this.NotNullString;
                            case ColumnType.Decimal:
                                return "decimal(" + Length + "," + Decimals + ")" + this.NotNullString;
                            case ColumnType.Numeric:
                                return "numeric(" + Length + "," + Decimals + ")" + this.NotNullString;
                            case ColumnType.Char:
                                return "char(" + Length + ")" + this.NotNullString;
                            case ColumnType.VarChar:
                                return "varchar(" + Length + ")" + this.NotNullString;
                            case ColumnType.Text:
                                return "varchar(max)" + this.NotNullString;
                            case ColumnType.Date:
                                return "date";
                            case ColumnType.Time:
                                return "time";
                        }
                        break;
                }
                return null;
            }
            /// <summary>
            /// CLR type expected for this column in a DataTable. CheckTable compares it with the
            /// DataColumn.DataType returned by SQL_GetData to decide whether to issue MODIFY
            /// COLUMN.
            /// </summary>
            public Type DataType
            {
                get
                {
                    switch (Type)
                    {
                        case ColumnType.ID: return typeof(Int64);
                        case ColumnType.Integer1: return typeof(byte);
                        case ColumnType.Integer2: return typeof(Int16);
                        case ColumnType.Integer4: return typeof(Int32);
                        case ColumnType.Integer8: return typeof(Int64);
                        case ColumnType.Float: return typeof(float);
                        case ColumnType.Double: return typeof(double);
                        case ColumnType.Decimal: return typeof(decimal);
                        case ColumnType.Numeric: return typeof(decimal);
                        case ColumnType.Char: return typeof(string);
                        case ColumnType.VarChar: return typeof(string);
                        case ColumnType.Text: return typeof(string);
                        case ColumnType.Date: return typeof(DateTime);
                        case ColumnType.Time: return typeof(DateTime);
                    }
                    return null;
                }
            }
            /// <summary>
            /// Accepts a non-blank name without spaces that starts with a letter or underscore and
            /// continues with letters, digits or underscores. Char.IsLetter counts any Unicode
            /// letter, so accented letters pass. "_id2" passes, "2id" fails on its first character,
            /// and "a-b" fails inside the loop.
            /// </summary>
            public static bool IsNameValid(string name)
            {
                // Spaces are rejected up front; other whitespace such as a tab fails the
                // letter-or-digit test in the loop.
                if (name == null || name.Trim().Length == 0 || name.Contains(" ")) { return false; }
                if (!Char.IsLetter(name[0]))
                {
                    if (!Tools.IsIn(name[0], '_')) { return false; }
                }
                foreach (char c in name)
                {
                    if (!Char.IsLetterOrDigit(c))
                    {
                        if (!Tools.IsIn(c, '_')) { return false; }
                    }
                }
                return true;
            }
        }

        /// <summary>
        /// Definition of database tables
        /// </summary>
        public abstract class TableDefinition
        {
            /// <summary>
            /// Static, and so shared by every TableDefinition subclass. SetTableName stores the
            /// area and every later NewColumn call reads it, so NewColumn always uses the area of
            /// the most recent SetTableName call, whichever subclass made it.
            /// </summary>
            private static string iniArea = "";
            private static string _tName = "";
            /// <summary>
            /// Set by the DataBase constructor to the owning instance cast to DB_Help; it is null
            /// when the owner is not a DB_Help.
            /// </summary>
            public DB_Help db;
            public TableDefinition() { }
            /// <summary>
            /// Read by reflection from a public field named TableName on the concrete subclass;
            /// GetFields returns both instance and static fields. Null when no such field exists or
            /// it does not hold a string. Quote, CountDatasets and the SQL builders all depend on
            /// this value.
            /// </summary>
            public string TableName
            {
                get
                {
                    foreach (FieldInfo info in GetType().GetFields())
                    {
                        if (info.Name == "TableName") { return info.GetValue(this) as String; }
                    }
                    return null;
                }
            }
            /// <summary>
            /// For a table named orders this gives IDX_ORDERS; it throws NullReferenceException
            /// when TableName is null.
            /// </summary>
            public string IndexName
            {
                get { return "IDX_" + this.TableName.ToUpper(); }
            }
            /// <summary>
            /// Reads a public string field IndexColumns that lists field names, not column names,
            /// separated by commas, and maps each one to the Name of that ColumnDefinition field.
            /// With "colA,colB", colA.Name "a" and colB.Name "b", the result is "a,b". Entries
            /// matching no field are dropped, and spaces are not trimmed, so "colA, colB" yields
            /// only "a". Returns null when the field is missing or blank.
            /// </summary>
            public string IndexColumns
            {
                get
                {
                    string colstring = this.GetFieldValue("IndexColumns");
                    if (colstring == null || colstring.Trim().Length == 0) { return null; }
                    string columns = "";
                    foreach (string colname in colstring.Split(','))
                    {
                        foreach (FieldInfo info in GetType().GetFields())
                        {
                            if (info.Name == colname)
                            {
                                columns += (columns.Length > 0 ? "," : "") + (info.GetValue(this) as ColumnDefinition).Name;
                            }
                        }

                    }
                    return columns;
                }
            }
            /// <summary>
            /// Same reflection lookup as TableName but for any field name; a field that does not
            /// hold a string yields null.
            /// </summary>
            private string GetFieldValue(string fieldname)
            {
                foreach (FieldInfo info in GetType().GetFields())
                {
                    if (info.Name == fieldname) { return info.GetValue(this) as string; }
                }
                return null;
            }

            /// <summary>
            /// Looks up key TableName in the given ini area through SetString, falling back to
            /// default_table_name, and records the area for later NewColumn calls. A subclass can
            /// assign the returned name to its TableName field.
            /// </summary>
            public static string SetTableName(string ini_area, string default_table_name)
            {
                iniArea = ini_area;
                _tName = SetString(iniArea, "TableName", default_table_name);
                return _tName;
            }
            /// <summary>
            /// Collects every public field whose declared type is exactly ColumnDefinition, in the
            /// order reflection returns them; that order becomes the column order in CREATE TABLE.
            /// </summary>
            public ColumnDefinition[] TableColumns
            {
                get
                {
                    List<ColumnDefinition> list = new List<ColumnDefinition>();
                    foreach (FieldInfo info in GetType().GetFields())
                    {
                        if (info.FieldType == typeof(DataBase.ColumnDefinition))
                        {
                            list.Add(info.GetValue(this) as DataBase.ColumnDefinition);
                        }
                    }
                    return list.ToArray();
                }
            }
            /// <summary>
            /// Resolves the column name from the area stored by the last SetTableName, under key
            /// ini_key, falling back to defaultvalue. The name then goes through ColumnDefinition
            /// validation, so an invalid name in the ini file throws here.
            /// </summary>
            public static ColumnDefinition NewColumn(string ini_key, string defaultvalue, ColumnType coltype)
            {
                string colName = SetString(iniArea, ini_key, defaultvalue);
                return new ColumnDefinition(ini_key, colName, coltype);
            }
            public static ColumnDefinition NewColumn(string ini_key, string defaultvalue, ColumnType coltype, int length)
            {
                string colName = SetString(iniArea, ini_key, defaultvalue);
                return new ColumnDefinition(ini_key, colName, coltype, length);
            }
            public static ColumnDefinition NewColumn(string ini_key, string defaultvalue, ColumnType coltype, int length, int decimals)
            {
                string colName = SetString(iniArea, ini_key, defaultvalue);
                return new ColumnDefinition(ini_key, colName, coltype, length, decimals);
            }
        }

        /// <summary>
        /// Values for insert statement
        /// </summary>
        public class SqlValues : Dictionary<string, object>
        {
            /// <summary>
            /// Keys the entry by the column's current Name, which may be the one overridden in the
            /// ini file.
            /// </summary>
            public void Add(ColumnDefinition column, object value)
            {
                this.Add(column.Name, value);
            }
            /// <summary>
            /// Hides Dictionary.Add: a duplicate key replaces the stored value with its ToString()
            /// instead of throwing. Adding 5 and then 7 for one column stores the string "7", which
            /// GetInsertString then writes quoted as '7' rather than as a bare number. A null value
            /// on a duplicate key throws NullReferenceException.
            /// </summary>
            public new void Add(string columnname, object value)
            {
                if (this.ContainsKey(columnname))
                {
                    this[columnname] = value.ToString();
                }
                else
                {
                    base.Add(columnname, value);
                }
            }
        }
        #endregion

        #region DataBase-Specific Information
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        DataBaseType __dbType;
        /// <summary>
        /// Public read-only view of the backend; it changes only through SetServer, which uses the
        /// private setter.
        /// </summary>
        public DataBaseType dbType { get { return this.__dbType; } }
        /// <summary>
        /// the type of the database, sets bSQLITE_Loaded if changed to SQLite
        /// </summary>
        private DataBaseType _dbType
        {
            get { return this.__dbType; }
            // Choosing SQLite first tries to load sqlite3.dll through Tools.LoadEmbeddedDLL.
            // bSQLITE_Loaded becomes true only when that call does not throw, so a failed load is
            // retried on the next assignment. Load errors are swallowed, and the type is set
            // either way.
            set
            {
                if (value == DataBaseType.SQLite)
                {
                    if (!bSQLITE_Loaded)
                    {
                        String output = "";
                        try
                        {
                            Tools.LoadEmbeddedDLL(ref output, "sqlite3.dll");
                            this.bSQLITE_Loaded = true;
                        }
                        catch { }
                    }
                }
                this.__dbType = value;
            }
        }
        /// <summary>
        /// Kept per instance, so each DataBase object makes its own load attempt.
        /// </summary>
        bool bSQLITE_Loaded = false;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private string _server = "";
        /// <summary>
        /// The database file path for SQLite, the data source for MSSQL.
        /// </summary>
        public string Server { get { return this._server; } }

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private string _database = "";
        /// <summary>
        /// Used as the initial catalog for MSSQL only; the SQLite connection string ignores it.
        /// </summary>
        public string Database { get { return this._database; } }

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private string _username = "";
        /// <summary>
        /// Unlike Server and Database, credentials can change after SetServer. ConnectionString
        /// reads them on every connection, so new values apply from the next query on.
        /// </summary>
        public string Username
        {
            get { return this._username; }
            set { this._username = value; }
        }


        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private string _password = "";
        public string Password
        {
            get { return this._password; }
            set { this._password = value; }
        }
        #endregion

        /// <summary>
        /// Link all table definitions of this class to the database
        /// </summary>
        public DataBase()
        {
            // In C# the field initializers of the derived class run before this base constructor,
            // so the table fields already exist here. Only fields whose type derives directly from
            // TableDefinition are linked, and a null field makes the assignment throw
            // NullReferenceException.
            foreach (FieldInfo info in this.GetType().GetFields())
            {
                if (info.FieldType.BaseType == typeof(DataBase.TableDefinition))
                {
                    (info.GetValue(this) as DataBase.TableDefinition).db = this as DB_Help;
                }
            }
        }
        /// <summary>
        /// databasetype is trimmed and matched case-insensitively against the enum names: "
        /// MSSQL2008 " picks MSSQL2008, while null or an unknown name such as "mysql" leaves
        /// SQLite. The settings are stored before CheckTables runs, because CheckTables connects
        /// through ConnectionString, which reads them.
        /// </summary>
        public void SetServer(String databasetype, String server, String database, String username, String password)
        {
            // Assigning SQLite here triggers the sqlite3.dll load attempt even when a later match
            // picks MSSQL.
            this._dbType = DataBaseType.SQLite; // use sqlite if value is invalid
            String sdbtype = (databasetype == null ? "" : databasetype.ToLower().Trim());

            foreach (DataBaseType dbtype in Enum.GetValues(typeof(DataBaseType)))
            {
                if (sdbtype == dbtype.ToString().ToLower())
                {
                    this._dbType = dbtype;
                    break;
                }
            }
            this._server = server;
            this._database = database;
            this._username = username;
            this._password = password;
            this.CheckTables();
        }
        
        #region general database functions
        /// <summary>
        /// Create the index of the table, if index columns are defined
        /// </summary>
        /// <param name="table"></param>
        public void CheckIndex(TableDefinition table)
        {
            // Null means the table declares no index; otherwise the value holds resolved column
            // names, not field names.
            string IndexColumns = table.IndexColumns;
            if (IndexColumns == null) { return; }

            string idxcolumns = "";

            // Each name is quoted separately, so "a,b" becomes "a","b" in SQLite or [a],[b] in
            // MSSQL.
            foreach (string colname in table.IndexColumns.Split(','))
            {
                idxcolumns += (idxcolumns.Length > 0 ? "," : "") + this.Quote(colname);
            }

            string idxname = table.IndexName;

            switch (this.dbType)
            {
                case DataBaseType.SQLite:
                    // IF NOT EXISTS makes repeated calls harmless on SQLite.
                    this.SQL_DoCommand("CREATE INDEX IF NOT EXISTS " + this.Quote(idxname) + " ON " + this.Quote(table) + "(" + idxcolumns + ");");
                    break;
                default:
                    string strms;

                    // Check with MSSQL
                    strms = "SELECT name from sysindexes;";
                    this.SQL_GetData(strms);

                    strms = "CREATE INDEX " + idxname + " ON " + this.Quote(table) + " (" + idxcolumns + ");";
                    this.SQL_DoCommand(strms);
                    break;
            }

        }
        /// <summary>
        /// Runs a connection test with a 3-second timeout, which only MSSQL uses, and returns
        /// silently when it fails, so no table is created or altered without a reachable database.
        /// Filters fields the same way as the constructor.
        /// </summary>
        protected void CheckTables()
        {
            if (!this.CheckDatabase(3)) { return; }
            foreach (FieldInfo info in this.GetType().GetFields())
            {
                if (info.FieldType.BaseType == typeof(DataBase.TableDefinition))
                {
                    this.CheckTable(info.GetValue(this) as DataBase.TableDefinition);
                }
            }
        }
        /// <summary>
        /// Check if the current database has a table with this definition
        /// Create or alter columns
        /// </summary>
        public bool CheckTable(DataBase.TableDefinition table)
        {
            // A WHERE 1=0 query returns the schema without rows. SQL_GetData returns null on any
            // failure, and that null is taken to mean the table does not exist; CheckTables has
            // already confirmed that the connection works.
            DataTable tdat = this.SQL_GetData("SELECT * from " + this.Quote(table) + " WHERE 1=0;");
            if (tdat == null)
            {
                // create table
                String strCmd = "";
                foreach (ColumnDefinition coldef in table.TableColumns)
                {
                    // Clauses are joined with ", ", so two columns give CREATE TABLE "t" ("id"
                    // INTEGER PRIMARY KEY AUTOINCREMENT, "name" varchar(40)); in SQLite.
                    strCmd += (strCmd.Length == 0 ? "" : ", ") + coldef.DefinitionString(this.dbType);
                }
                strCmd = "CREATE TABLE " + this.Quote(table) + " (" + strCmd + ");";
                if (!this.SQL_DoCommand(strCmd)) { return false; }
                // The index is created only together with the table; an existing table never
                // reaches CheckIndex from this method.
                this.CheckIndex(table);
                return true;
            }
            else
            {
                bool bRetVal = true;
                // add columns if new columns defined
                foreach (ColumnDefinition coldef in table.TableColumns)
                {
                    bool colExists = false;
                    foreach (DataColumn col in tdat.Columns)
                    {
                        string colname = col.ColumnName;
                        if (colname == null || colname.Length == 0) { continue; }
                        // The name match is exact and case-sensitive, so a column that differs
                        // only in case counts as missing and an ADD COLUMN is issued for it.
                        if (coldef.Name.Equals(colname))
                        {
                            colExists = true;

                            // Compares CLR types. The DataTable type comes from the SQL_GetData
                            // mapping for SQLite or from SqlDataAdapter for MSSQL; the expected
                            // type comes from ColumnDefinition.DataType.
                            if (col.DataType == coldef.DataType)
                            {
                                break;
                            }
                            else
                            {
                                bRetVal &= this.SQL_DoCommand("ALTER TABLE " + this.Quote(table) + " MODIFY COLUMN " + coldef.DefinitionString(this.dbType) + ";");
                                break;
                            }
                        }
                    }
                    if (!colExists)
                    {
                        // Each ALTER result is ANDed in, so one failing statement makes the method
                        // return false while the remaining columns are still processed.
                        bRetVal &= this.SQL_DoCommand("ALTER TABLE " + this.Quote(table) + " ADD COLUMN " + coldef.DefinitionString(this.dbType) + ";");
                    }
                }
                return bRetVal;
            }
        }
        /// <summary>
        /// Anything, which does not return a result
        /// </summary>
        /// <param name="CommandString"></param>
        /// <returns></returns>
        public bool SQL_DoCommand(string CommandString)
        {
            // Echoes every statement to the console before running it. Each call opens and closes
            // its own connection, so calls share no transaction or state. Returns true only when
            // ExecuteNonQuery completes; any exception, including a connection failure, is written
            // to the console and gives false.
            Console.WriteLine("SQL_DoCommand: " + CommandString);
            switch (this.dbType)
            {
                case DataBaseType.SQLite:
                    SQLiteConnection SL_Connection = null;
                    SQLiteCommand SL_Command = null;
                    try
                    {
                        // Open connection
                        SL_Connection = new SQLiteConnection(this.ConnectionString);
                        SL_Connection.Open();

                        SL_Command = new SQLiteCommand(SL_Connection);
                        SL_Command.CommandText = CommandString;
                        SL_Command.ExecuteNonQuery();
                        return true;
                    }
                    catch (Exception ex)
                    {
                        Console.Write(ex.Message);
                    }
                    finally
                    {
                        // The finally block also runs after return true, so the command and
                        // connection are released on both paths.
                        if (SL_Command != null)
                            SL_Command.Dispose();

                        if (SL_Connection != null)
                        {
                            SL_Connection.Close();
                            SL_Connection.Dispose();
                        }
                    }
                    break;
                case DataBaseType.MSSQL:
                case DataBaseType.MSSQL2008:
                    SqlConnection MS_conn = null;
                    SqlCommand MS_command = null;
                    try
                    {
                        MS_conn = new SqlConnection(this.ConnectionString);
                        MS_conn.Open();
                        MS_command = new SqlCommand(CommandString, MS_conn);

                        MS_command.ExecuteNonQuery();
                        return true;
                    }
                    catch (Exception ex)
                    {
                        Console.Write(ex.Message);
                    }
                    finally
                    {
                        if (MS_command != null)
                            MS_command.Dispose();

                        if (MS_conn != null)
                        {
                            MS_conn.Close();
                            MS_conn.Dispose();
                        }
                    }
                    break;
            }
            return false;
        }
        /// <summary>
        /// Anything with a return value (select, ...)
        /// </summary>
        /// <param name="CommandString"></param>
        /// <returns></returns>
        public DataTable SQL_GetData(string CommandString)
        {
            // Returns a DataTable, or null after writing the exception message when anything
            // fails. SQLite results are built by hand so that column types follow each column's
            // declared type; MSSQL results are filled by SqlDataAdapter.
            Console.WriteLine("SQL_GetData: " + CommandString);
            switch (this.dbType)
            {
                case DataBaseType.SQLite:
                    try
                    {
                        // Open connection
                        SQLiteConnection conn = new SQLiteConnection(this.ConnectionString);
                        conn.Open();

                        // Create Command
                        SQLiteCommand SL_Command = new SQLiteCommand(conn);
                        SL_Command.CommandText = CommandString;

                        // Execute
                        SQLiteDataReader reader = SL_Command.ExecuteReader();
                        DataTable SL_table = new DataTable();

                        // Duplicate result names get a numeric suffix: three columns named id
                        // become id, id1 and id2. On the third column the loop finds id1 taken and
                        // moves on to id2.
                        for (int i = 0; i < reader.FieldCount; i++)
                        {
                            string columnName = reader.GetName(i);

                            int tmp = 1;
                            while (SL_table.Columns.Contains(columnName))
                            {
                                if (!SL_table.Columns.Contains(columnName + tmp))
                                {
                                    columnName = columnName + tmp;
                                    break;
                                }
                                tmp++;
                            }

                            // The declared type is cut at '(' and lower-cased, so varchar(40)
                            // gives varchar and float(10,2) gives float. All integer spellings
                            // become long, date and time become DateTime, and any unlisted name,
                            // including an empty one, becomes string.
                            string datatype = reader.GetDataTypeName(i).Split('(')[0].ToLower();
                            switch (datatype)
                            {
                                case "double":
                                    SL_table.Columns.Add(columnName, typeof(double));
                                    break;
                                case "integer":
                                case "int":
                                case "int2":
                                case "int4":
                                case "int8":
                                case "int32":
                                case "int64":
                                    SL_table.Columns.Add(columnName, typeof(long));
                                    break;
                                case "float":
                                    SL_table.Columns.Add(columnName, typeof(float));
                                    break;
                                case "date":
                                case "time":
                                    SL_table.Columns.Add(columnName, typeof(DateTime));
                                    break;
                                case "varchar":
                                case "char":
                                case "string":
                                case "text":
                                default:
                                    SL_table.Columns.Add(columnName, typeof(string));
                                    break;
                            }
                        }
                        // Rows are read one at a time, and each cell is converted on its own, so
                        // one bad value does not drop the row.
                        while (reader.Read())
                        {
                            DataRow row = SL_table.NewRow();

                            string result = "";
                            string name = "";
                            string dname = "";

                            // Each value is first turned into text and then converted back to the
                            // column type below. int8 values are read with GetInt64; others use
                            // the reader's indexer and ToString, so a NULL value becomes an empty
                            // string.
                            for (int i = 0; i < reader.FieldCount; i++)
                            {
                                try
                                {
                                    name = SL_table.Columns[i].ColumnName;
                                }
                                catch
                                {
                                    name = "";
                                }

                                try
                                {
                                    dname = reader.GetDataTypeName(i).Split('(')[0].ToLower();
                                }
                                catch
                                {
                                    dname = "";
                                }

                                try
                                {
                                    result = dname == "int8" ? reader.GetInt64(i).ToString() : reader[i].ToString();
                                }
                                catch
                                {
                                    result = "";
                                }

                                try
                                {
                                    #region Switch Data-Result
                                    #region Data-Names to ids
                                    // Replaces the declared type name with a code: 0 for float, 1
                                    // to 5 for the integer spellings, 6 for double, 7 for date, 8
                                    // for time and 9 for the text types. Unknown names keep their
                                    // original text and reach the default case.
                                    switch (dname)
                                    {
                                        case "float":
                                            dname = "0";
                                            break;
                                        case "integer":
                                            dname = "1";
                                            break;
                                        case "int":
                                            dname = "2";
                                            break;
                                        case "int2":
                                            dname = "3";
                                            break;
                                        case "int4":
                                            dname = "4";
                                            break;
                                        case "int8":
                                            dname = "5";
                                            break;
                                        case "double":
                                            dname = "6";
                                            break;
                                        case "date":
                                            dname = "7";
                                            break;
                                        case "time":
                                            dname = "8";
                                            break;
                                        case "varchar":
                                            dname = "9";
                                            break;
                                        case "char":
                                        case "string":
                                        case "text":
                                            dname = "9";
                                            break;
                                        default:
                                            break;
                                    }
                                    #endregion

                                    switch (dname)
                                    {
                                        case "0":
                                            try
                                            {
                                                row[name] = Convert.ToDouble(result);
                                            }
                                            catch (Exception ex)
                                            {
                                                Console.WriteLine(ex.Message);
                                                row[name] = (double)0;
                                            }
                                            break;
                                        case "1":
                                        case "2":
                                        case "3":
                                        case "4":
                                        case "5":
                                            try
                                            {
                                                // An empty string from a NULL value fails
                                                // Convert.ToInt64 and is stored as 0, so SQLite NULL
                                                // integers read back as 0.
                                                row[name] = Convert.ToInt64(result);
                                            }
                                            catch
                                            {
                                                row[name] = (Int64)0;
                                            }
                                            break;
                                        case "6":
                                            try
                                            {
                                                row[name] = Convert.ToDouble(result);
                                            }
                                            catch
                                            {
                                                row[name] = (double)0;
                                            }
                                            break;
                                        case "7":
                                            try
                                            {

                                                // DateTime.Parse uses the current culture; a NULL or
                                                // unparseable value ends in the catch.
                                                row[name] = DateTime.Parse(result);
                                            }
                                            catch
                                            {
                                                row[name] = null;
                                            }
                                            break;
                                        case "8":
                                            try
                                            {

                                                row[name] = DateTime.Parse(result);
                                            }
                                            catch
                                            {
                                                row[name] = null;
                                            }
                                            break;
                                        case "9":
                                            try
                                            {
                                                // Text keeps the string as read, so a NULL text
                                                // value becomes an empty string rather than DBNull.
                                                row[name] = result;
                                            }
                                            catch { row[name] = ""; }
                                            break;
                                        default:
                                            try
                                            {
                                                row[name] = result;
                                            }
                                            catch { row[name] = ""; }
                                            break;
                                    }
                                    #endregion
                                }
                                catch (Exception ex)
                                {
                                    // A failure on one cell is logged and the loop moves on to the
                                    // next cell, leaving that cell unset.
                                    Console.WriteLine(ex.Message);
                                }
                            }

                            SL_table.Rows.Add(row);
                        }
                        reader.Close();

                        reader.Dispose();
                        SL_Command.Dispose();
                        conn.Close();
                        conn.Dispose();
                        return SL_table;
                    }
                    catch (Exception ex)
                    {
                        // Any failure, such as a missing table or an SQL error, ends here and the
                        // method returns null; CheckTable depends on this null.
                        Console.Write(ex.Message);
                    }
                    break;
                case DataBaseType.MSSQL:
                case DataBaseType.MSSQL2008:
                    SqlConnection MS_conn = null;
                    SqlCommand MS_command = null;
                    try
                    {
                        MS_conn = new SqlConnection(this.ConnectionString);
                        MS_conn.Open();
                        MS_command = new SqlCommand(CommandString, MS_conn);

                        DataTable MS_table = new DataTable();
                        // Column types come from the SQL Server provider, not from the mapping
                        // used for SQLite.
                        using (SqlDataAdapter MS_adapter = new SqlDataAdapter(MS_command))
                            MS_adapter.Fill(MS_table);

                        return MS_table;
                    }
                    catch (Exception ex)
                    {
                        Console.Write(ex.Message);
                    }
                    finally
                    {
                        if (MS_command != null)
                            MS_command.Dispose();

                        if (MS_conn != null)
                        {
                            MS_conn.Close();
                            MS_conn.Dispose();
                        }
                    }
                    break;
            }
            return null;
        }
        /// <summary>
        /// get a list of values, existing in the table. This values may be entered manually on the program
        /// </summary>
        /// <param name="table">the table</param>
        /// <param name="column">the table's column</param>
        /// <returns></returns>
        public string[] GetExistingValues(TableDefinition table, ColumnDefinition column)
        {
            // GROUP BY on the single column yields each distinct value once. Returns null both
            // when the query fails and when the table is empty; a NULL value appears as an empty
            // string because DBNull.ToString() returns one.
            DataTable data = this.SQL_GetData("SELECT " + this.Quote(column) + " FROM " + this.Quote(table) + " GROUP BY " + this.Quote(column) + ";");
            if (data == null || data.Rows.Count == 0) { return null; }
            List<string> list = new List<string>();
            foreach (DataRow row in data.Rows)
            {
                list.Add(row[0].ToString());
            }
            return list.ToArray(); ;
        }
        #endregion
        #region Connection settings (database-specific)
        /// <summary>
        /// Uses a 15-second connection timeout.
        /// </summary>
        public bool CheckDatabase()
        {
            return this.CheckDatabase(15);
        }
        /// <summary>
        /// Opens and closes a test connection; true means the open succeeded. The timeout is
        /// appended as Connection Timeout for MSSQL only, and SQLite ignores it.
        /// </summary>
        public bool CheckDatabase(int timeout)
        {
            switch (this.dbType)
            {
                case DataBaseType.SQLite:
                    // Try connection
                    SQLiteConnection SL_conn = null;
                    try
                    {
                        // For SQLite a missing file at Server is created first, so the first run
                        // starts with an empty database. If creating it fails, the message is
                        // logged and the open below decides the result.
                        if (!File.Exists(this._server))
                        {
                            try
                            {
                                SQLiteConnection.CreateFile(this._server);
                            }
                            catch (Exception ex)
                            {
                                Console.WriteLine("SQLite-Error: " + ex.Message);
                            }
                        }

                        SL_conn = new SQLiteConnection(this.ConnectionString);
                        SL_conn.Open();
                        return true;
                    }
                    catch (Exception ex)
                    {
                        Console.WriteLine("Datenbank-Fehler: Fehler beim Zugriff auf SQLite-Datenbank" + ex.Message);
                    }
                    finally
                    {
                        if (SL_conn != null)
                        {
                            SL_conn.Close();
                            SL_conn.Dispose();
                            SL_conn = null;
                        }
                    }
                    break;
                case DataBaseType.MSSQL:
                case DataBaseType.MSSQL2008:
                    // Try connection
                    SqlConnection MS_conn = null;
                    try
                    {
                        MS_conn = new SqlConnection(this.ConnectionString + ";Connection Timeout = " + timeout);
                        MS_conn.Open();
                        return true;
                    }
                    catch (Exception ex)
                    {
                        Console.WriteLine("Datenbank-Fehler: Fehler beim Zugriff auf MSSQL-Datenbank" + ex.Message);
                    }
                    finally
                    {
                        if (MS_conn != null)
                        {
                            MS_conn.Close();
                            MS_conn.Dispose();
                            MS_conn = null;
                        }
                    }
                    break;
            }
            return false;
        }
        private string ConnectionString
        {
            get
            {
                // Rebuilt on every access from the stored fields, so changes to Username and
                // Password take effect on the next connection.
                switch (this.dbType)
                {
                    // datetimeformat=ISO8601 is the System.Data.SQLite option for DateTime values
                    // stored as ISO 8601 text.
                    case DataBaseType.SQLite: return "data source=" + this._server + ";datetimeformat=ISO8601;version=3";
                    case DataBaseType.MSSQL:
                    case DataBaseType.MSSQL2008:
                        return "Data Source=" + this._server + "; Initial Catalog = " + this._database + "; User Id = " + this._username + "; Password = " + this._password;
                    default: return null;
                }
            }
        }
        #endregion
        #region Helper functions
        #region Compare datagrid values
        /// <summary>
        /// Check if the data in some columns differs. Only if there is a difference, write it into the list of conditions
        /// </summary>
        protected void ColumnComparer(DataRow olddata, DataRow newdata, List<string> conditions, params ColumnDefinition[] columns)
        {
            // Adds "name=newvalue" for each listed column whose string form changed, which is the
            // format GetUpdateString and GetConditionsString expect. Float, Double, Decimal and
            // Numeric values are formatted with Tools.InternalNumberFormat rather than by the
            // plain ToString used for other types.
            foreach (ColumnDefinition column in columns)
            {
                // Compares string forms, so DBNull and an empty string count as equal.
                if (olddata[column.Name].ToString() != newdata[column.Name].ToString())
                {
                    switch (column.Type)
                    {
                        case DataBase.ColumnType.Float:
                        case DataBase.ColumnType.Double:
                        case DataBase.ColumnType.Decimal:
                        case DataBase.ColumnType.Numeric:
                            conditions.Add(column.Name + "=" + Convert.ToString(newdata[column.Name], Tools.InternalNumberFormat));
                            break;
                        default: 
                            conditions.Add(column.Name + "=" + newdata[column.Name]);
                            break;
                    }
                }
            }
        }
        /// <summary>
        /// Single-column form without number formatting: the value uses its default ToString, so
        /// fractional numbers follow the current culture.
        /// </summary>
        protected void ColumnComparer(DataRow olddata, DataRow newdata, string columnname, List<string> conditions)
        {
            if (olddata[columnname].ToString() != newdata[columnname].ToString())
            {
                conditions.Add(columnname + "=" + newdata[columnname]);
            }
        }
        /// <summary>
        /// Builds "name=value" for every listed column whether or not it changed, with the same
        /// number formatting as ColumnComparer; the result fits GetConditionsString,
        /// GetInsertString and GetUpdateString.
        /// </summary>
        protected string[] GetValueStrings(DataRow r, params ColumnDefinition[] c)
        {
            List<string> retval = new List<string>();
            foreach (ColumnDefinition column in c)
            {
                switch (column.Type)
                {
                    case DataBase.ColumnType.Float:
                    case DataBase.ColumnType.Double:
                    case DataBase.ColumnType.Decimal:
                    case DataBase.ColumnType.Numeric:
                        retval.Add(column.Name + "=" + Convert.ToString(r[column.Name], Tools.InternalNumberFormat));
                        break;
                    default:
                        retval.Add(column.Name + "=" + r[column.Name]);
                        break;
                }
            }
            return retval.ToArray();
        }
        #endregion
        #region setting and getting ini values
        /// <summary>
        /// Resolves a setting in three steps: tables.ini in Global.ConfigDirectory, then
        /// Global.iniContent, then defaultvalue. A blank value counts as unset in both files.
        /// </summary>
        protected static string SetString(string ini_area, string ini_key, string defaultvalue)
        {
            // The first call creates the shared Global.iniDB_Tables, either from the existing file
            // or empty, sets Encoded to false and calls Write with the file path.
            if (Global.iniDB_Tables == null)
            {
                string tables = Path.Combine(Global.ConfigDirectory, "tables.ini");
                Global.iniDB_Tables = File.Exists(tables) ? new IniClass_Encoded(tables) : new IniClass_Encoded();
                Global.iniDB_Tables.Encoded = false;
                Global.iniDB_Tables.Write(tables);
            }
            if (Global.iniDB_Tables != null)
            {
                string retval = Global.iniDB_Tables[ini_area, ini_key];
                if (retval != null && retval.Trim().Length > 0) { return retval; }
                // A key that is missing entirely is added with an empty value and the file is
                // written, so each key that has been looked up ends up listed in tables.ini. Write
                // errors are ignored, and a key that is present but blank is left as it is and
                // falls through.
                if (retval == null)
                {
                    Global.iniDB_Tables.AddKeyValue(ini_area, ini_key, "");
                    try
                    {
                        Global.iniDB_Tables.Write();
                    }
                    catch (Exception) { }
                }
            }
            if (Global.iniContent != null)
            {
                string retval = Global.iniContent[ini_area, ini_key];
                if (retval != null && retval.Trim().Length > 0) { return retval; }
            }
            return defaultvalue;
        }
        #endregion
        #region formatting values
        /// <summary>
        /// Instance overloads use the current dbType; the table form quotes TableName, the column
        /// form the column's Name.
        /// </summary>
        public string Quote(TableDefinition table)
        {
            return DataBase.Quote(this.dbType, table.TableName);
        }
        public string Quote(ColumnDefinition column)
        {
            return DataBase.Quote(this.dbType, column.Name);
        }
        public string Quote(string name)
        {
            return DataBase.Quote(this.dbType, name);
        }
        /// <summary>
        /// Wraps an identifier in brackets for MSSQL, doubling any ], and in double quotes
        /// otherwise, doubling any ". So a]b becomes [a]]b] and a"b becomes "a""b". A null name
        /// gives [] for MSSQL but throws NullReferenceException for SQLite.
        /// </summary>
        public static string Quote(DataBaseType database_type, string name)
        {
            switch (database_type)
            {
                case DataBaseType.MSSQL:
                case DataBaseType.MSSQL2008:
                    return "[" + (name == null ? null : name.Replace("]", "]]")) + "]";
                default:
                    return '"' + name.Replace("\"", "\"\"") + '"';
            }
        }
        /// <summary>
        /// count the number of lines in the table
        /// </summary>
        /// <param name="table">the table</param>
        /// <returns>Number of lines in the table</returns>
        public int CountDatasets(TableDefinition table)
        {
            return this.CountDatasets(table.TableName, null);
        }
        public int CountDatasets(string tablename)
        {
            return this.CountDatasets(tablename, null);
        }
        /// <summary>
        /// groupcolumns is appended unquoted after group by, and with grouping only the first
        /// group's count is returned. Parsing the string form of the first cell works whatever type
        /// the count comes back as; a failed query or an empty result returns 0.
        /// </summary>
        public int CountDatasets(string tablename, string groupcolumns)
        {
            string sql = "SELECT COUNT(*) from " + this.Quote(tablename);
            if (groupcolumns != null && groupcolumns.Length > 0)
            {
                sql += " group by " + groupcolumns;
            }
            DataTable table = this.SQL_GetData(sql + ";");
            try
            {
                return Int32.Parse(table.Rows[0][0].ToString());
            }
            catch
            {
                return 0;
            }
        }
        /// <summary>
        /// Rows count as equal when they have the same number of values and columns, every value
        /// has the same string form, and the columns match by string form in the same order. An int
        /// 1 and a string "1" therefore compare equal.
        /// </summary>
        public static bool CompareDataRows(DataRow x, DataRow y)
        {
            if (x.ItemArray.Length != y.ItemArray.Length) { return false; }
            if (x.Table.Columns.Count != y.Table.Columns.Count) { return false; }
            bool result = true;
            for (int i = 0; i < x.ItemArray.Length; i++)
            {
                result &= (x[i].ToString() == y[i].ToString());
            }
            for (int i = 0; i < x.Table.Columns.Count; i++)
            {
                result &= (x.Table.Columns[i].ToString() == y.Table.Columns[i].ToString());
            }
            return result;
        }
        /// <summary>
        /// Clone copies the schema without rows and ItemArray yields a copy of the values, so the
        /// returned row lives in its own table and edits to it leave the original alone. A null row
        /// gives null.
        /// </summary>
        public static DataRow CloneDataRow(DataRow datarow)
        {
            if (datarow == null) { return null; }
            DataTable newTable = datarow.Table.Clone();
            newTable.Rows.Add(datarow.ItemArray);
            return newTable.Rows[0];
        }
        /// <summary>
        /// Each binding has the form "column|controlName". Controls are looked up by name in the
        /// given collection and matched by exact type, so subclasses of TextBox or ComboBox are
        /// skipped. A binding without exactly one '|' throws; an unknown control name gives a null
        /// control, and GetType then throws NullReferenceException.
        /// </summary>
        public static void Controls2Datarow(Control.ControlCollection controls, string[] bindings, ref DataRow data)
        {
            foreach (string binding in bindings)
            {
                string[] bind = binding.Split('|');
                if (bind.Length != 2) { throw new Exception("Error in binding table in line '" + binding + "'"); }
                Control control = controls[bind[1]];
                if (control.GetType() == typeof(TextBox))
                {
                    data[bind[0]] = (control as TextBox).Text;
                }
                else if (control.GetType() == typeof(ComboBox))
                {
                    data[bind[0]] = (control as ComboBox).Text;
                }
                else if (control.GetType() == typeof(ipControl))
                {
                    data[bind[0]] = (control as ipControl).IP_Address.ToString();
                }
                else if (control.GetType() == typeof(PriceBox))
                {
                    // PriceBox contributes its Value rather than its text.
                    data[bind[0]] = (control as PriceBox).Value;
                }
            }
        }
        public static void Datarow2Controls(Control.ControlCollection controls, string[] bindings, ref DataRow data)
        {
            foreach (string binding in bindings)
            {
                string[] bind = binding.Split('|');
                if (bind.Length != 2) { throw new Exception("Error in binding table in line '" + binding + "'"); }
                Control control = controls[bind[1]];
                if (control.GetType() == typeof(TextBox))
                {
                    (control as TextBox).Text = data == null ? "" : data[bind[0]].ToString();
                }
                else if (control.GetType() == typeof(ComboBox))
                {
                    ComboBox box = control as ComboBox;
                    box.Text = data == null ? "" : data[bind[0]].ToString();
                }
                else if (control.GetType() == typeof(ipControl))
                {
                    ipControl c = control as ipControl;
                    try
                    {
                        // A value that IPAddress.Parse rejects, including the empty string from
                        // DBNull, falls back to 0.0.0.0.
                        c.IP_Address = IPAddress.Parse(data == null ? "0.0.0.0" : data[bind[0]].ToString());
                    }
                    catch
                    {
                        c.IP_Address = IPAddress.Parse("0.0.0.0");
                    }
                }
                else if (control.GetType() == typeof(PriceBox))
                {
                    PriceBox c = control as PriceBox;
                    try
                    {
                        c.Value = PriceBox.Currency2Decimal(data == null ? "" : data[bind[0]].ToString());
                    }
                    catch
                    {
                        c.Value = 0;
                    }
                }
            }
        }
        public static DateTime GetDateTime(DataTable table, int rowindex, string datecolumn, string timecolumn)
        {
            return DataBase.GetDateTime(table.Rows[rowindex], datecolumn, timecolumn);
        }
        /// <summary>
        /// Takes year, month and day from one column and hour, minute and second from the other,
        /// each parsed with DateTime.Parse from its string form. Milliseconds are dropped, and an
        /// unparseable or DBNull value throws FormatException.
        /// </summary>
        public static DateTime GetDateTime(DataRow row, string datecolumn, string timecolumn)
        {
            DateTime date = DateTime.Parse(row[datecolumn].ToString());
            DateTime time = DateTime.Parse(row[timecolumn].ToString());
            return new DateTime(date.Year, date.Month, date.Day, time.Hour, time.Minute, time.Second);
        }
        /// <summary>
        /// SQLite gets time-only HH:mm:ss text, while MSSQL gets the full date and time with a
        /// literal T between them. In .NET custom formats ':' stands for the culture's time
        /// separator.
        /// </summary>
        public string GetTimeString(DateTime dt)
        {
            switch (this.dbType)
            {
                case DataBaseType.SQLite:
                    return dt.ToString("HH:mm:ss");
                default:
                    return dt.ToString("yyyy-MM-ddTHH:mm:ss");
            }
        }
        /// <summary>
        /// SQLite gets yyyy-MM-dd only, while MSSQL gets the full timestamp, including the time
        /// part of dt.
        /// </summary>
        public string GetDateString(DateTime dt)
        {
            switch (this.dbType)
            {
                case DataBaseType.SQLite:
                    return dt.ToString("yyyy-MM-dd");
                default:
                    return dt.ToString("yyyy-MM-ddTHH:mm:ss");
            }
        }
        protected DataTable GetTableColumns(TableDefinition table)
        {
            return this.GetTableColumns(table.TableName);
        }
        /// <summary>
        /// WHERE 1=0 returns the column schema with no rows; the result is null when the query
        /// fails.
        /// </summary>
        protected DataTable GetTableColumns(string table)
        {
            return this.SQL_GetData("SELECT * FROM " + this.Quote(table) + " WHERE 1=0;");
        }
        public string GetInsertString(string table, List<string> Values)
        {
            return this.GetInsertString(table, Values.ToArray());
        }
        public string GetInsertString(TableDefinition table, List<string> Values)
        {
            return this.GetInsertString(table.TableName, Values.ToArray());
        }
        /// <summary>
        /// Each entry has the form "column=value" and is split at the first '=', so a value may
        /// itself contain '='; entries without '=' are skipped. Values that ValueIsInteger accepts
        /// are written as they are, and everything else goes in single quotes with inner quotes
        /// doubled. {"name=O'Neil", "qty=3"} in SQLite gives INSERT INTO "t" ("name","qty") VALUES
        /// ('O''Neil',3);
        /// </summary>
        public string GetInsertString(string table, params string[] Values)
        {
            string columnList = "";
            string valueList = "";
            foreach (string entry in Values)
            {
                string[] strArray = entry.Split(new char[] { '=' }, 2);
                if (strArray.Length == 2)
                {
                    // Both lists get their comma in the same branch, so columns and values stay
                    // paired.
                    if (columnList.Length > 0)
                    {
                        columnList = columnList + ",";
                    }
                    if (valueList.Length > 0)
                    {
                        valueList = valueList + ",";
                    }
                    columnList = columnList + this.Quote(strArray[0]);
                    if (ValueIsInteger(strArray[1]))
                    {
                        valueList = valueList + strArray[1];
                    }
                    else
                    {
                        valueList = valueList + "'" + strArray[1].Replace("'", "''") + "'";
                    }
                }
            }
            return ("INSERT INTO " + this.Quote(table) + " (" + columnList + ") VALUES (" + valueList + ");");
        }
        /// <summary>
        /// Insert string in format db.type
        /// </summary>
        /// <param name="table">The string for format db.type</param>
        /// <param name="Values">Key = Database Name Value = object to set</param>
        /// <returns>Insert String</returns>
        public string GetInsertString(string table, SqlValues Values)
        {
            // Entries with an empty key or a null value are left out, so that column does not
            // appear in the statement.
            string DbColumns = "";
            string InsertString = "";
            foreach (KeyValuePair<string, object> kvp in Values)
            {
                if (string.IsNullOrEmpty(kvp.Key)) { continue; }
                if (kvp.Value == null) { continue; }
                if (DbColumns.Length > 0) { DbColumns += ","; }
                if (InsertString.Length > 0) { InsertString += ","; }
                DbColumns += this.Quote(kvp.Key);
                // int, short, long and their unsigned forms are written bare; byte, sbyte and any
                // other type go to the quoted branch, so a byte 5 becomes '5'.
                if (kvp.Value is int || kvp.Value is short || kvp.Value is Int32 || kvp.Value is Int64 || 
                    kvp.Value is uint || kvp.Value is ushort || kvp.Value is UInt32 || kvp.Value is UInt64)
                {
                    InsertString += kvp.Value.ToString();
                }
                else if (kvp.Value is decimal)
                {
                    // Fractional types are formatted with Tools.InternalNumberFormat and left
                    // unquoted.
                    InsertString += ((decimal)kvp.Value).ToString(Tools.InternalNumberFormat);
                }
                else if (kvp.Value is float)
                {
                    InsertString += ((float)kvp.Value).ToString(Tools.InternalNumberFormat);
                }
                else if (kvp.Value is double)
                {
                    InsertString += ((double)kvp.Value).ToString(Tools.InternalNumberFormat);
                }
                else
                {
                    // Everything else, strings and DateTime included, is quoted from ToString with
                    // single quotes doubled, so a DateTime follows the current culture's format.
                    InsertString += "'" + kvp.Value.ToString().Replace("'", "''") + "'";
                }
            }
            return "INSERT INTO " + this.Quote(table) + " (" + DbColumns + ") VALUES (" + InsertString + ");";
        }
        /// <summary>
        /// True for a quoted SQL literal, or for text that parses as uint and prints back
        /// identically. "42" is true. "042", " 42" and "+42" parse but print back as 42, so they
        /// are false and get quoted. "-5" and "4294967296" fail uint parsing and are quoted, while
        /// "'x'" is true and goes in verbatim.
        /// </summary>
        private static bool ValueIsInteger(string value)
        {
            uint parsed;
            return (value != null) && ((value.Trim().Length > 0) && (IsQuotedLiteral(value) || (uint.TryParse(value, out parsed) && parsed.ToString() == value)));
        }
        /// <summary>
        /// After trimming, the value must start and end with a single quote and may contain only
        /// doubled quotes inside. 'O''Brien' is true because removing '' leaves OBrien; 'a'b' is
        /// false because a lone quote remains; a single ' is false because it is shorter than two
        /// characters.
        /// </summary>
        private static bool IsQuotedLiteral(string value)
        {
            if (value == null) { return false; }
            string trimmed = value.Trim();
            if (trimmed.Length < 2 || trimmed[0] != '\'' || trimmed[trimmed.Length - 1] != '\'') { return false; }
            string inner = trimmed.Substring(1, trimmed.Length - 2);
            return !inner.Replace("''", "").Contains("'");
        }
        public string GetUpdateString(string table, string Conditions, List<string> Values)
        {
            return this.GetUpdateString(table, Conditions, Values.ToArray());
        }
        /// <summary>
        /// Builds the SET list with the same value rules as GetInsertString and appends Conditions
        /// as it is after WHERE. With Conditions id=7 and the value "name=Bob", SQLite gets UPDATE
        /// "t" SET "name"='Bob' WHERE id=7;
        /// </summary>
        public string GetUpdateString(string table, string Conditions, params string[] Values)
        {
            string setList = "";
            foreach (string entry in Values)
            {
                string[] strArray = entry.Split(new char[] { '=' }, 2);
                if (strArray.Length == 2)
                {
                    if (setList.Length > 0)
                    {
                        setList = setList + ",";
                    }
                    if (ValueIsInteger(strArray[1]))
                    {
                        setList = setList + this.Quote(strArray[0]) + "=" + strArray[1];
                    }
                    else
                    {
                        setList = setList + this.Quote(strArray[0]) + "='" + strArray[1].Replace("'", "''") + "'";
                    }
                }
            }
            return ("UPDATE " + this.Quote(table) + " SET " + setList + " WHERE " + Conditions + ";");
        }
        public string GetConditionsString(List<string> Conditions)
        {
            return this.GetConditionsString(Conditions, false);
        }
        /// <summary>
        /// Joins entries with AND. For "column=value" entries, a quoted literal keeps the whole
        /// entry as written; an integer gets a quoted column and a bare value; anything else gets a
        /// quoted column and a quoted, escaped value. Entries without '=', such as "a&gt;5", are
        /// copied as they are. {"id=5", "name=Bob", "a&gt;5"} gives WHERE "id"=5 AND "name"='Bob'
        /// AND a&gt;5 in SQLite, with a leading space; an empty list gives an empty string and no
        /// WHERE.
        /// </summary>
        public string GetConditionsString(List<string> Conditions, bool withoutWhere)
        {
            string conditionList = "";
            if (Conditions.Count > 0)
            {
                foreach (string condition in Conditions)
                {
                    string[] strArray = condition.Split(new char[] { '=' }, 2);
                    if (strArray.Length == 2)
                    {
                        if (conditionList.Length > 0)
                        {
                            conditionList = conditionList + " AND ";
                        }
                        // Checked before ValueIsInteger, which also accepts quoted literals, so a
                        // quoted value keeps the entry exactly as written, with the column left
                        // unquoted.
                        if (IsQuotedLiteral(strArray[1]))
                        {
                            conditionList = conditionList + condition;
                        }
                        else
                        {
                            if (ValueIsInteger(strArray[1]))
                            {
                                conditionList = conditionList + this.Quote(strArray[0]) + "=" + strArray[1];
                            }
                            else
                            {
                                conditionList = conditionList + this.Quote(strArray[0]) + "='" + strArray[1].Replace("'", "''") + "'";
                            }
                        }
                    }
                    else
                    {
                        if (conditionList.Length > 0)
                        {
                            conditionList = conditionList + " AND ";
                        }
                        conditionList = conditionList + condition;
                    }
                }
                // With withoutWhere only the joined conditions are returned, which suits the
                // Conditions argument of GetUpdateString, since that method adds its own WHERE.
                if (!withoutWhere)
                {
                    conditionList = " WHERE " + conditionList;
                }
            }
            return conditionList;
        }
        #endregion
        #endregion
        #region IDisposable Member
        private bool disposed;
        ~DataBase()
        {
            this.Dispose(false);
        }
        /// <summary>
        /// Dispose database...
        /// </summary>
        public void Dispose()
        {
            // SuppressFinalize stops the finalizer from running again after an explicit Dispose.
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }
        private void Dispose(bool disposing)
        {
            if (!this.disposed)
            {
            }
            this.disposed = true;
        }
        #endregion
    }
}

/*
 * Tests the data layer: the INI reader and writer IniClass_Encoded, the SQLite customer database
 * behind DB_Help, the Tools string, hex and netmask helpers, and the restart of the Global log.
 * The INI jobs run in a separate AppDomain. InProgram builds an empty Program.exe and executes it
 * there, passes the folder in as domain data, runs the static job with DoCallBack, and reads the
 * job's "result" string back. WithDb points Global.ConfigDirectory at a fresh folder and clears
 * Global.iniDB_Tables for one job, then restores both even when the job throws.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Reflection;
using System.Reflection.Emit;
using Xunit;

namespace RENSALIN.Tests
{
    public class DataTests
    {
        // A fresh folder per test, emptied from the run before.
        static string NewDir(string name)
        {
            // The same name always maps to the same path, so a folder left by an earlier run is
            // deleted recursively and then recreated empty.
            string dir = Path.Combine(Path.GetTempPath(), "rensalin-data-tests", name);
            if (Directory.Exists(dir)) Directory.Delete(dir, true);
            Directory.CreateDirectory(dir);
            return dir;
        }

        // IniClass_Encoded first asks the program (the entry assembly) for an embedded copy of the
        // file. A program always has one; the runner's test domain has none, so the job runs in a
        // domain started from an empty program, as it runs under each of the suite's programs.
        static string InProgram(CrossAppDomainDelegate job, string dir)
        {
            // Save access is needed so the generated assembly can be written to disk as
            // Program.exe in the test's folder.
            AssemblyBuilder ab = AppDomain.CurrentDomain.DefineDynamicAssembly(new AssemblyName("Program"), AssemblyBuilderAccess.Save, dir);
            TypeBuilder tb = ab.DefineDynamicModule("Program", "Program.exe").DefineType("P");
            MethodBuilder main = tb.DefineMethod("Main", MethodAttributes.Static | MethodAttributes.Public, typeof(void), Type.EmptyTypes);
            // Main is only a return, so executing the program does nothing except become the new
            // domain's entry assembly.
            main.GetILGenerator().Emit(OpCodes.Ret);
            tb.CreateType();
            // The entry point has to be set before Save, or ExecuteAssembly would find no Main to
            // run.
            ab.SetEntryPoint(main);
            ab.Save("Program.exe");
            // Passing the current setup information lets the new domain load the test and program
            // assemblies from the same base folder.
            AppDomain d = AppDomain.CreateDomain("Program", null, AppDomain.CurrentDomain.SetupInformation);
            try
            {
                // This has to run before DoCallBack, so the job sees Program.exe as the entry
                // assembly and not the test runner.
                d.ExecuteAssembly(Path.Combine(dir, "Program.exe"));
                // The static job holds no state across the domain boundary, so the folder and the
                // result travel as domain data strings.
                d.SetData("dir", dir);
                d.DoCallBack(job);
                // Gives null if the job set no result; the finally block unloads the domain either
                // way.
                return (string)d.GetData("result");
            }
            finally { AppDomain.Unload(d); }
        }

        /// <summary>
        /// The main file holds a comment line, a top-level key, a value that contains '=', and an
        /// $INCLUDE of a second file with its own area. The job adds a key, writes the file in
        /// place, reads it back, and writes an encoded copy. It then reports the copy's first line
        /// and what reading that copy gives.
        /// </summary>
        static void IniJob()
        {
            string dir = (string)AppDomain.CurrentDomain.GetData("dir");
            string main = Path.Combine(dir, "main.ini"), inc = Path.Combine(dir, "inc.ini"), enc = Path.Combine(dir, "enc.ini");
            File.WriteAllLines(inc, new[] { "[Inc]", "k=v" });
            File.WriteAllLines(main, new[] { "# Kommentar", "top=1", "[Area]", "key=a=b", "$INCLUDE " + inc });
            IniClass_Encoded ini = new IniClass_Encoded(main);
            ini.AddKeyValue("Area", "new", "2");
            ini.Write();
            // Reopening the file checks that the key added before Write() survived the rewrite,
            // before the encoded copy is made from it.
            ini = new IniClass_Encoded(main);
            ini.Encoded = true;
            ini.Write(enc);
            IniClass_Encoded back = new IniClass_Encoded(enc);
            // Expected: the marker line "IniTypeAES1", "1" for top in area Global, "a=b" split
            // only at the first '=', "2", "v" from the include, and the areas in the order Global,
            // Area, Inc.
            AppDomain.CurrentDomain.SetData("result", File.ReadAllLines(enc)[0] + "|" + back["Global", "top"] + "|" + back["Area", "key"] + "|"
                + back["Area", "new"] + "|" + back["Inc", "k"] + "|" + string.Join(",", back.Areas));
        }

        [Fact]
        public void IniFileWithIncludeIsReadAndWrittenBack()
        {
            Assert.Equal("IniTypeAES1|1|a=b|2|v|Global,Area,Inc", InProgram(IniJob, NewDir("ini")));
        }

        // An include before the file's own top-level keys; a value with an escaped line break.
        static void IniIncludeFirstJob()
        {
            string dir = (string)AppDomain.CurrentDomain.GetData("dir");
            string main = Path.Combine(dir, "main.ini"), inc = Path.Combine(dir, "inc.ini");
            File.WriteAllLines(inc, new[] { "[Inc]", "k=v" });
            // In the verbatim string, \n is a backslash and an n; the assertion below expects a
            // real line break after reading it back.
            File.WriteAllLines(main, new[] { "$INCLUDE " + inc, "top=1", @"note=a\nb" });
            // Write() with no path rewrites main.ini in place, so the second read goes through
            // both the writer and the reader.
            new IniClass_Encoded(main).Write();
            IniClass_Encoded back = new IniClass_Encoded(main);
            AppDomain.CurrentDomain.SetData("result", back["Global", "top"] + "|" + back["Global", "note"]);
        }

        [Fact]
        public void IniTopLevelKeysAfterAnIncludeAndLineBreaksAreKept()
        {
            Assert.Equal("1|a\nb", InProgram(IniIncludeFirstJob, NewDir("ini-include")));
        }

        // The customer database as a program opens it: tables.ini in a fresh ConfigDirectory.
        static T WithDb<T>(string name, Func<DB_Help, T> job)
        {
            string dir = NewDir(name), saveddir = Global.ConfigDirectory;
            IniClass_Encoded savedini = Global.iniDB_Tables;
            try
            {
                Global.ConfigDirectory = dir;
                // Cleared for this job only; the finally block restores the saved object.
                Global.iniDB_Tables = null;
                DB_Help db = new DB_Help();
                // The database file is created in the fresh folder, so every test starts from an
                // empty kunden.db.
                db.SetServer("SQLite", Path.Combine(dir, "kunden.db"), "", "", "");
                return job(db);
            }
            finally
            {
                Global.ConfigDirectory = saveddir;
                Global.iniDB_Tables = savedini;
            }
        }

        [Fact]
        public void CustomerRowsAreInsertedUpdatedAndReadBack()
        {
            DataTable t = WithDb("rows", db =>
            {
                Assert.Equal(4, db.SQL_GetData("SELECT name FROM sqlite_master WHERE type='table' AND name IN ('customers','addresses','persons','accounts');").Rows.Count);
                // The stored CREATE statement of IDX_PERSONS has to end with the two indexed
                // columns id and adrid.
                Assert.EndsWith("(\"id\",\"adrid\")", (string)db.SQL_GetData("SELECT sql FROM sqlite_master WHERE name='IDX_PERSONS';").Rows[0][0]);
                List<string> where = new List<string> { "custno=4711" };
                // An apostrophe and an '=' inside the values check quoting and a split at the
                // first '=' only.
                Assert.True(db.SQL_DoCommand(db.GetInsertString(db._tCustomer.TableName, "custno=4711", "match=O'Brien", "memo=a=b")));
                Assert.True(db.SQL_DoCommand(db.GetUpdateString("customers", db.GetConditionsString(where, true), "price=P=1")));
                Assert.True(db.SQL_DoCommand(db.GetInsertString(db._tAccounts.TableName, "card_no=300")));
                // SQLite gives integer columns back as Int64, hence 300L.
                Assert.Equal(300L, db.SQL_GetData("SELECT card_no FROM accounts;").Rows[0]["card_no"]);
                Assert.Single(db.SQL_GetData("SELECT * FROM customers" + db.GetConditionsString(new List<string> { "memo=a=b" }) + ";").Rows);
                Assert.True(db.SQL_DoCommand(db.GetInsertString("addresses", "custid=1", "postcode=01067")));
                // The leading zero must survive, so the postcode is stored and compared as text.
                Assert.Equal("01067", db.SQL_GetData("SELECT postcode FROM addresses WHERE postcode='01067';").Rows[0][0]);
                return db.SQL_GetData("SELECT * FROM customers" + db.GetConditionsString(where) + ";");
            });
            Assert.Equal("O'Brien", t.Rows[0]["match"]);
            Assert.Equal("a=b", t.Rows[0]["memo"]);
            Assert.Equal("P=1", t.Rows[0]["price"]);
        }

        [Fact]
        public void CountDatasetsCountsTheRows()
        {
            Assert.Equal(2, WithDb("count", db =>
            {
                db.SQL_DoCommand(db.GetInsertString("addresses", "custid=1", "name=A"));
                db.SQL_DoCommand(db.GetInsertString("addresses", "custid=1", "name=B"));
                // Two address rows were inserted into the fresh database, so the count is 2.
                return db.CountDatasets(db._tAddresses);
            }));
        }

        [Fact]
        public void ToolsStringsRoundTrip()
        {
            // A hundred repeated characters make the text compressible, and the umlauts check the
            // round trip of non-ASCII text.
            string text = new string('x', 100) + " Grüße";
            Assert.Equal(text, Tools.StringDecompress(Tools.StringCompress(text)));
            Assert.Equal(text, Tools.StringDecrypt(Tools.StringEncrypt(text, "Schluessel", true), "Schluessel"));
            // The input is lower case and the output upper case, so the round trip normalizes
            // case.
            Assert.Equal("00FF10AB", Tools.Base64_to_HexString(Tools.HexString_to_Base64("00ff10Ab")));
            Assert.Equal("00FF10AB", Tools.ConvertToHexString(Tools.ConvertToByteArray("00ff10ab")));
        }

        [Fact]
        public void UncompressedEncryptionKeepsUmlauts()
        {
            Assert.Equal("Grüße", Tools.StringDecrypt(Tools.StringEncrypt("Grüße", "Schluessel", false), "Schluessel"));
        }

        [Fact]
        public void MaskBitsCountedFromTheFirstOctet()
        {
            Assert.Equal(20u, Tools.GetMaskBits(System.Net.IPAddress.Parse("255.255.240.0")));
            Assert.Equal(26u, Tools.GetMaskBits(System.Net.IPAddress.Parse("255.255.255.192")));
            // A mask whose one bits are not contiguous throws; Assert.Throws requires exactly the
            // base Exception type.
            Assert.Throws<Exception>(() => Tools.GetMaskBits(System.Net.IPAddress.Parse("255.0.255.0")));
        }

        [Fact]
        public void UncPathIsNotLocal()
        {
            Assert.False(Tools.IsLocalPath(@"\\server\share\Clicks.ini"));
        }

        // Logging is on while the log file exists; LogNew starts it again with its message.
        [Fact]
        public void LogNewStartsTheLogAgainWithItsMessage()
        {
            // LogFile is a private static field, so it is read through reflection.
            string log = (string)typeof(Global).GetField("LogFile", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
            Directory.CreateDirectory(Path.GetDirectoryName(log));
            File.WriteAllText(log, "alt\r\n");
            try
            {
                Global.LogNew("neu");
                Assert.True(Global.DoLog);
                // The message follows a space and ends with CRLF, and the old text "alt" is gone,
                // so the file was started over.
                Assert.EndsWith(" neu\r\n", File.ReadAllText(log));
                Assert.DoesNotContain("alt", File.ReadAllText(log));
            }
            finally { File.Delete(log); }
        }
    }
}

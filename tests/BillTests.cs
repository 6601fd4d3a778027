/*
 * Checks billing on a customer with a colour group: the totals over all groups, the JSON bill and
 * its parser, the INI round trip and undo of a group's step. It also covers price list sums with
 * steps and flags, article price steps, elapsed usage time and print job counts. Bill builds the
 * shared customer from two lists made by List. Tests that replace Global.CopData put the old value
 * back in finally.
 */
using System;
using Xunit;

namespace RENSALIN.Tests
{
    public class BillTests
    {
        // Root on list A (copies 0.10, usage 1.00 per started minute), a colour group on list B
        // (colour copies 0.50), each with its counters added per copier as the program adds them.
        static Customer Bill(PriceListObject a, PriceListObject b)
        {
            Customer c = new Customer() { Pricelist = a, Discount = 0.1M, InfoText = "Kunde \"A\"" };
            // One group on list B, marked as a colour copier; c["B"] in the tests reaches it, and
            // its counters, articles and undo steps stay apart from the root's.
            c.OtherCounters.Add(new Customer() { Pricelist = b, IsColorCopier = true });
            Counters bw = new Counters(), col = new Counters();
            bw.Copies.A4_sw = 100;
            bw.Prints.A4_sw = 4;
            col.Copies.A4_Color = 10;
            col.Scans = 3;
            // Root and group get their counters separately: the root pays 104 pages on A (100
            // copies plus 4 prints priced as copies) and the group 10 colour copies on B. The 3
            // scans count in TotalPages (117) but cost nothing.
            c.Add(bw, 5, 1);
            c["B"].Add(col, 5, 2);
            c.Articles.Add(new Article(2, "7", "Toner", new Price(1, 5M)));
            c["B"].Articles.Add(new Article(1, "8", "Papier", new Price(1, 2.5M)));
            // 90 seconds of use on lists that charge 1 for the first 60 s and 1 per started
            // further 60 s: 1 + 1 = 2.
            DateTime t = new DateTime(2024, 3, 1, 10, 0, 0);
            c.UsageTimes.LogIn(t);
            c.UsageTimes.LogOut(t.AddSeconds(90));
            return c;
        }

        static PriceListObject List(string name, decimal sw, decimal color)
        {
            PriceListObject p = new PriceListObject(name) { UsageStartPeriode = 60, UsageStartCharge = 1, UsagePeriode = 60, UsagePeriodeCharge = 1 };
            p.Prices[0].copy_sw_a4 = sw;
            p.Prices[0].copy_c_a4 = color;
            return p;
        }

        [Fact]
        public void BillSumsGroupsArticlesAndUsageTime()
        {
            Customer c = Bill(List("A", 0.1M, 0), List("B", 0, 0.5M));
            Assert.Equal(117u, c.All_Counters.TotalPages);
            // (104 * 0.10 + 10 * 0.50 + 2 * 5 + 2.50 + 2 usage) * 1.1
            Assert.Equal(32.89M, c.All_ToPay);
        }

        [Fact]
        public void JsonBillHoldsTheSectionsCostsAndAllArticles()
        {
            string json = Bill(List("A", 0.1M, 0), List("B", 0, 0.5M)).JSON(false);
            JSON.JSON_Values v = JSON.Parse(ref json);
            // The root's counters sit under "s/w-Geraete" and the colour group's under
            // "Farb-Geraete"; Costs is the whole customer's total, written with a point.
            Assert.Equal("100", v["s/w-Geraete"].JSON_values["CopyA4-bw"].Value);
            Assert.Equal("10", v["Farb-Geraete"].JSON_values["CopyA4-Color"].Value);
            Assert.Equal("32.89", v["Costs"].Value);
            // The root's and the group's articles end up in one Article list.
            Assert.Equal(2, v["Article"].JSON_values.Count);
        }

        // A quoted value last before '}' or ']', a key after an array, and ':' or ',' inside quotes.
        [Fact]
        public void JsonParsesLastQuotedValuesKeysAfterArraysAndQuotedSeparators()
        {
            string s = "{\"Ort\":\"Bonn\"}";
            Assert.Equal("Bonn", JSON.Parse(ref s)["Ort"].Value);
            s = "[\"Anna\",\"Ben\"]";
            // A top-level array is reached by the empty key and its elements by their 1-based
            // position, so "2" is the second.
            Assert.Equal("Ben", JSON.Parse(ref s)[""].JSON_values["2"].Value);
            s = "{\"Zahlen\":[3,5,8],\"n\":3,\"Url\":\"http://drucker\"}";
            JSON.JSON_Values v = JSON.Parse(ref s);
            Assert.Equal("8", v["Zahlen"].JSON_values["3"].Value);
            Assert.Equal("3", v["n"].Value);
            Assert.Equal("http://drucker", v["Url"].Value);
            ArticleCollection a = new ArticleCollection("{" + new ArticleCollection(new Article(3, "9", "Papier, A4", new Price(1, 1.5M))).JSON + "}");
            Assert.Equal("Papier, A4", a["9"].Description);
        }

        [Fact]
        public void IniStringReadsBackIntoAnEqualCustomer()
        {
            Copiers saved = Global.CopData;
            try
            {
                // FromIniString gets only the string, so lists A and B are put into the global
                // price lists before reading; the old Global.CopData goes back in finally.
                Global.CopData = new Copiers("");
                Global.CopData.prices = new PriceListsCollection();
                Global.CopData.prices.PriceLists.Add(List("A", 0.1M, 0));
                Global.CopData.prices.PriceLists.Add(List("B", 0, 0.5M));
                Customer c = Bill(Global.CopData.prices["A"], Global.CopData.prices["B"]);
                Customer back = Customer.FromIniString(c.ToIniString());
                Assert.Equal(c.ToIniString(), back.ToIniString());
                Assert.True(back["B"].Counters.Equals(c["B"].Counters));
            }
            finally { Global.CopData = saved; }
        }

        [Fact]
        public void UndoOfAGroupsStepTakesItFromThatGroup()
        {
            Customer c = Bill(List("A", 0.1M, 0), List("B", 0, 0.5M));
            c["B"].UndoSteps[0].Selected = true;
            // The first undo step of group B is the colour counters added in Bill; removing it
            // empties B's counters and step list and leaves the root's 104 pages.
            c.RemoveSelectedUndoSteps();
            Assert.True(c["B"].Counters.IsZero);
            Assert.Equal(104u, c.Counters.TotalPages);
            Assert.Empty(c["B"].UndoSteps);
        }

        [Fact]
        public void CalcSumOverStepsBackwardTenthCentsA3AndPrintPrices()
        {
            PriceListObject p = new PriceListObject("P");
            p.Prices[0].copy_sw_a4 = 0.105M;
            // A second step from 101 copies on at 0.055, so copies 1 to 100 cost 0.105 and the
            // rest 0.055.
            p.Add(101, new decimal[] { 0.055M });
            p.Prices[0].print_sw_a4 = 0.2M;
            p.tenth = true;
            Counters c = new Counters();
            c.Copies.A4_sw = 140;
            c.Copies.A3_sw = 5;
            c.Prints.A4_sw = 10;
            // Without separate print prices the prints are copies: 100 * 0.105 + 50 * 0.055 + A3 at 0.
            Assert.Equal(13.25M, p.CalcSum(c));
            // a3_double counts each A3 copy as two A4: 150 + 10 = 160, so 100 * 0.105 + 60 * 0.055
            // = 13.80.
            p.a3_double = true;
            Assert.Equal(13.80M, p.CalcSum(c));
            p.sep_print = true;
            p.PrintCharge = 1;
            // 150 copies (A3 doubled): 10.50 + 2.75; prints 10 * 0.20; job charge 1.
            Assert.Equal(16.25M, p.CalcSum(c));
            // backward prices every copy at the step the count reaches: 150 * 0.055 = 8.25, plus 2
            // for prints and 1 job charge.
            p.backward = true;
            Assert.Equal(11.25M, p.CalcSum(c));
            Assert.Equal(p.ToIniString(), PriceListObject.FromIniData(p.ToIniString()).ToIniString());
        }

        [Fact]
        public void ArticleListParsesWithItsPriceSteps()
        {
            ArticleCollection a = new ArticleCollection("{\"Article\":[{\"ArtNo\":\"7\",\"Quantity\":\"12\",\"Description\":\"Toner\",\"Price\":{1:5,10:4.5}},"
                + "{\"ArtNo\":\"8\",\"Quantity\":\"1\",\"Description\":\"Papier\",\"Price\":{1:2.5}}]}");
            Assert.Equal(2, a.Count);
            // Twelve pieces reach the step from 10, so all twelve cost 4.5, giving 54; the lookup
            // by "007" still finds article 7.
            Assert.Equal(54M, a["007"].TotalCosts);
            Assert.Equal(2.5M, a["8"].TotalCosts);
        }

        // A root without a price list: the JSON bill shows the group's print charge, the INI
        // string writes none for the root, and a running copier is charged by the group's list.
        [Fact]
        public void RootWithoutPriceListBillsTheGroupsPrintAndUsageCharges()
        {
            Copiers saved = Global.CopData;
            try
            {
                // The only configured copier, number 3, started its use 30 s ago. With the usage
                // times emptied on the next line it is the only usage, charged as one started
                // period on B's list.
                Global.CopData = new Copiers("") { CopArr = new System.Collections.Generic.List<CopierData> { new CopierData { No = 3, InUsage = DateTime.Now.AddSeconds(-30) } } };
                Customer c = Bill(null, List("B", 0, 0.5M));
                c.UsageTimes = new UsageTimeCollection(0, 0);
                c.CopierNo = 3;
                c["B"].Pricelist.PrintCharge = 0.5M;
                // Two prints on B add the 0.50 print charge once, not per page, as the expected
                // sum shows.
                c["B"].Prints.A4_sw = 2;
                string json = c.JSON(false);
                Assert.Equal("0.5", JSON.Parse(ref json)["s/w-Geraete"].JSON_values["PrintCharge"].Value);
                Assert.Contains("1.PrintCharge=0;", c.ToIniString());
                // (10 * 0.50 + 0.50 print charge + 2 * 5 + 2.50 + 1 for the started usage) * 1.1
                Assert.Equal(20.90M, c.All_ToPay);
            }
            finally { Global.CopData = saved; }
        }

        // Steps read from their own JSON, given unsorted, or added twice; an article keeps its index.
        [Fact]
        public void PriceStepsKeepEachStepOnceAndInOrder()
        {
            string json = new PriceSteps(new Price(10, 4.5M), new Price(1, 5M)).JSON;
            Assert.Equal("{1:5,10:4.5}", json);
            Assert.Equal(2, new PriceSteps(ref json).Count);
            ArticleCollection a = new ArticleCollection();
            a.Add(12, "7", "Toner", true, 42, new Price(10, 4.5M), new Price(1, 5M));
            Assert.Equal(54M, a["7"].TotalCosts);
            Assert.Equal(42, a["7"].DatabaseIndex);
            PriceListObject p = List("P", 0.1M, 0);
            // A step at 1 already exists from List, so Add returns -1 and the sum below stays at
            // the first step's price: 10 * 0.1 = 1.
            Assert.Equal(-1, p.Add(1, new decimal[] { 0.2M }));
            Counters c = new Counters();
            c.Copies.A4_sw = 10;
            Assert.Equal(1M, p.CalcSum(c));
        }

        // Quotes and backslashes in an article, a key:value pair last in an array, and a name
        // looked up among keyless array elements.
        [Fact]
        public void JsonReadsEscapesArrayPairsAndKeylessElements()
        {
            ArticleCollection a = new ArticleCollection("{" + new ArticleCollection(new Article(1, "A\\1", "Rolle 12\" \\ 30 cm", new Price(1, 2M))).JSON + "}");
            Assert.Equal("Rolle 12\" \\ 30 cm", a["A\\1"].Description);
            // The pair "n":"2" comes after a newline and a tab, last in the array; it is found by
            // its key.
            string s = "{\"Liste\":[1,\n\t\"n\":\"2\"],\"Artikel\":[{\"a\":1},{\"b\":2}]}";
            JSON.JSON_Values v = JSON.Parse(ref s);
            Assert.Equal("2", v["Liste"].JSON_values["n"].Value);
            // The Artikel elements are objects without keys, so a lookup by a name inside one of
            // them gives null.
            Assert.Null(v["Artikel"].JSON_values["a"]);
        }

        // Start plus the elapsed fields gives the compare time, whichever field borrows.
        [Fact]
        public void ElapsedDurationBorrowsFromTheFieldAbove()
        {
            DateTime s = new DateTime(2023, 2, 20, 10, 30, 40, 500);
            foreach (DateTime[] p in new[] {
                new[] { s, new DateTime(2023, 2, 21, 11, 31, 20, 600) },     // second
                new[] { s, new DateTime(2023, 2, 21, 11, 20, 50, 100) },     // minute
                new[] { s, new DateTime(2023, 2, 21, 9, 40, 30, 600) },      // hour
                new[] { s, new DateTime(2024, 3, 5, 8, 10, 20, 100) },       // day, from a leap February
                new[] { s.AddMonths(-1), new DateTime(2024, 1, 5, 11, 40, 50, 600) }, // day, from December
                new[] { s, new DateTime(2025, 1, 5, 8, 10, 20, 100) } })     // month
            {
                // r holds years, months, days, hours, minutes, seconds and milliseconds; adding
                // them in that order must land exactly on the end, since months differ in length.
                int[] r = new UsageTime { Start = p[0], End = p[1] }.GetElapsedDuration(p[1]);
                Assert.Equal(p[1], p[0].AddYears(r[0]).AddMonths(r[1]).AddDays(r[2]).AddHours(r[3]).AddMinutes(r[4]).AddSeconds(r[5]).AddMilliseconds(r[6]));
            }
        }

        [Fact]
        public void PrintJobCountsAllItsPages()
        {
            prints p = new prints();
            // Each job adds all its pages; the two flags together move the second job from
            // black-and-white A4 to colour A3.
            p.Increment(3, false, false);
            p.Increment(2, true, true);
            Assert.Equal(3u, p.A4_sw);
            Assert.Equal(2u, p.A3_Color);
        }

        [Fact]
        public void ListOfOneArticleReadsBack()
        {
            ArticleCollection a = new ArticleCollection("{" + new ArticleCollection(new Article(3, "9", "Heft", new Price(1, 1.5M))).JSON + "}");
            Assert.Equal(1, a.Count);
            Assert.Equal(4.5M, a["9"].TotalCosts);
        }
    }
}

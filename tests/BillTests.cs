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
            c.OtherCounters.Add(new Customer() { Pricelist = b, IsColorCopier = true });
            Counters bw = new Counters(), col = new Counters();
            bw.Copies.A4_sw = 100;
            bw.Prints.A4_sw = 4;
            col.Copies.A4_Color = 10;
            col.Scans = 3;
            c.Add(bw, 5, 1);
            c["B"].Add(col, 5, 2);
            c.Articles.Add(new Article(2, "7", "Toner", new Price(1, 5M)));
            c["B"].Articles.Add(new Article(1, "8", "Papier", new Price(1, 2.5M)));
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
            Assert.Equal("100", v["s/w-Geraete"].JSON_values["CopyA4-bw"].Value);
            Assert.Equal("10", v["Farb-Geraete"].JSON_values["CopyA4-Color"].Value);
            Assert.Equal("32.89", v["Costs"].Value);
            Assert.Equal(2, v["Article"].JSON_values.Count);
        }

        // A quoted value last before '}' or ']', a key after an array, and ':' or ',' inside quotes.
        [Fact]
        public void JsonParsesLastQuotedValuesKeysAfterArraysAndQuotedSeparators()
        {
            string s = "{\"Ort\":\"Bonn\"}";
            Assert.Equal("Bonn", JSON.Parse(ref s)["Ort"].Value);
            s = "[\"Anna\",\"Ben\"]";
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
            p.Add(101, new decimal[] { 0.055M });
            p.Prices[0].print_sw_a4 = 0.2M;
            p.tenth = true;
            Counters c = new Counters();
            c.Copies.A4_sw = 140;
            c.Copies.A3_sw = 5;
            c.Prints.A4_sw = 10;
            // Without separate print prices the prints are copies: 100 * 0.105 + 50 * 0.055 + A3 at 0.
            Assert.Equal(13.25M, p.CalcSum(c));
            p.a3_double = true;
            Assert.Equal(13.80M, p.CalcSum(c));
            p.sep_print = true;
            p.PrintCharge = 1;
            // 150 copies (A3 doubled): 10.50 + 2.75; prints 10 * 0.20; job charge 1.
            Assert.Equal(16.25M, p.CalcSum(c));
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
            Assert.Equal(54M, a["007"].TotalCosts);
            Assert.Equal(2.5M, a["8"].TotalCosts);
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

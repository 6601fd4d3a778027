/*
 * Tests the Customer model: usage times survive a round trip through the INI string, removing a
 * selected undo step replays the rest, and ParameterGroup.GetValue gives the fallback for a key
 * that is missing.
 */
using System;
using Xunit;

namespace RENSALIN.Tests
{
    public class JoinTests
    {
        [Fact]
        public void UsageTimesRoundTripThroughTheCustomerIniString()
        {
            Customer c = new Customer();
            DateTime t = new DateTime(2024, 3, 1, 10, 0, 0);
            // Two sessions of 5 and 2 minutes give four entries and a total of 7 minutes.
            c.UsageTimes.LogIn(t);
            c.UsageTimes.LogOut(t.AddMinutes(5));
            c.UsageTimes.LogIn(t.AddMinutes(10));
            c.UsageTimes.LogOut(t.AddMinutes(12));
            UsageTimeCollection back = Customer.FromIniString(c.ToIniString()).UsageTimes;
            Assert.Equal(4, back.Count);
            Assert.Equal(TimeSpan.FromMinutes(7), back.TotalDuration);
        }

        [Fact]
        public void UndoStepIsUndoneAndTheRestReplayed()
        {
            Customer c = new Customer();
            Counters a = new Counters(), b = new Counters();
            a.Copies.A4_sw = 100;
            a.Prints.A4_Color = 20;
            b.Scans = 30;
            c.Add(a, 5, 1);
            c.Add(b, 5, 1);
            c.UndoSteps[1].Selected = true;
            // Removing step b leaves only a's 100 copies and 20 prints, so the total is 120.
            c.RemoveSelectedUndoSteps();
            Assert.Equal(120u, c.Counters.TotalPages);
            Customer replay = new Customer();
            // Replaying the remaining undo steps into a new customer must give equal counters.
            replay.Add(c.UndoSteps, 5);
            Assert.True(replay.Counters.Equals(c.Counters));
        }

        [Fact]
        public void MissingKeyGivesTheFallbackNotTheLastValue()
        {
            ParameterGroup g = ParameterGroupCollection.FromIniString("1.CopyA4-bw=7")["1"];
            uint tmp = 0;
            g.GetValue("CopyA4-bw", (uint)0, ref tmp);
            // The first call set tmp to 7; the missing key must overwrite it with the fallback 3.
            g.GetValue("CopyA3-bw", (uint)3, ref tmp);
            Assert.Equal(3u, tmp);
        }
    }
}

/*
 * Sets up counting on every copier of type SNMP_Copier or SNMP_ClicksBox, then blocks on the
 * console until Enter. Each counter-changed event compares the copier's running PageCounters with
 * what it last booked. That change is added, under one lock, to the customer and to the counter
 * database. After Enter, every such copier's customer is saved into the month's transaction
 * database under the same lock.
 */
using System;
using System.Windows.Forms;
using RENSALIN;

namespace CountClicks
{
    /// <summary>
    /// The library's short example: counts the clicks of the copiers in Clicks.ini over SNMP, books
    /// each change into the copier's customer and into Clicks.cdb, and on Enter saves each
    /// customer's transaction into the month's Clicks-yyMM.cdb, which Clicks_Report shows. Each
    /// customer bills with its copier's PRICELIST from Clicks.xml.
    /// </summary>
    static class Program
    {
        static bool IsSnmp(CopierData cop)
        {
            return cop.DeviceType == CopierData.DeviceTypes.SNMP_Copier || cop.DeviceType == CopierData.DeviceTypes.SNMP_ClicksBox;
        }

        static void Main()
        {
            Global.CopData = new Copiers(ConfigDir.GetPath("Clicks.ini", "Clicks", Application.ExecutablePath));
            DB_Counters counters = new DB_Counters(Global.CopData.ConfigDir + "Clicks.cdb");
            for (int i = 0; i < Global.CopData.CopArr.Count; i++)
            {
                CopierData cop = Global.CopData.CopArr[i];
                if (!IsSnmp(cop)) continue;
                cop.Customer.Pricelist = Global.CopData.prices[cop.Pricelist];
                // CopierList is read by the same index as CopArr, so both lists must keep the same
                // order.
                snmpCopier copier = Global.CopData.CopierList[i];
                // What this copier has already booked; it starts empty, so the first event books
                // all that PageCounters holds at that moment.
                Counters booked = new Counters();
                copier.CntDblClk = cop.CntDblClk;
                copier.CntSepA3 = cop.CntSepA3;
                copier.OnCounterChanged += delegate
                {
                    Counters change = copier.PageCounters - booked;
                    booked = copier.PageCounters;
                    // The save after Enter takes this lock too, so a customer is not saved halfway
                    // through booking a change.
                    lock (counters)
                    {
                        cop.Customer.Add(change);
                        counters.IncrementCounters(cop.No, change);
                    }
                    Console.WriteLine("{0} ({1}): {2} pages", cop.No, cop.IP, change.TotalPages);
                };
                copier.SetCounterConfig("CNT-TOTAL=" + cop.CntTotal, "CNT-A3=" + cop.CntA3, "CNT-CP-1CL=" + cop.CntCP_1CL,
                    "CNT-CP-FCL=" + cop.CntCP_FCL, "CNT-PRT-SW=" + cop.CntPrt_SW, "CNT-PRT-FCL=" + cop.CntPrt_FCL,
                    "CNT-SCN=" + cop.CntScn, "CNT-FAX=" + cop.CntFax);
                copier.CounterInterval = (int)Global.CopData.Interval;
            }
            Console.WriteLine("Counting clicks; Enter saves the transactions and ends.");
            Console.ReadLine();
            // yyMM gives one file per month; a run that passes a month end saves everything into
            // the month in which Enter was pressed.
            DB_Transactions transactions = new DB_Transactions(Global.CopData.ConfigDir + "Clicks-" + DateTime.Now.ToString("yyMM") + ".cdb");
            foreach (CopierData cop in Global.CopData.CopArr)
                if (IsSnmp(cop))
                    lock (counters)
                        transactions.SaveTransaction(cop.No, cop.Customer);
        }
    }
}

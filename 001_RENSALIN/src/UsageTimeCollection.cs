using System;
using System.Collections.Generic;
using System.Text;

namespace RENSALIN
{
    [Serializable]
    public class UsageTimeCollection : List<UsageTime>
    {
        public UsageTimeCollection()
        {
        }

        /// <summary>
        /// start and end are not used, so this builds an empty collection.
        /// </summary>
        public UsageTimeCollection(uint start, uint end)
        {
        }

        /// <summary>
        /// Pairs are written as bare values without keys. FromIniString looks for "Start" and "End"
        /// keys in numbered groups and gives no entries for this output.
        /// </summary>
        public string ToIniString()
        {
            StringBuilder bld = new StringBuilder();
            lock (this)
            {
                foreach (UsageTime undostep in this)
                {
                    bld.Append(";" + undostep.Start.ToString("yyyy.MM.dd HH:mm:ss.fffffff", Tools.InternalNumberFormat));
                    bld.Append(";" + undostep.End.ToString("yyyy.MM.dd HH:mm:ss.fffffff", Tools.InternalNumberFormat));
                }
            }
            return bld.Length == 0 ? "" : bld.ToString().Substring(1);
        }

        public static UsageTimeCollection FromIniString(string ini_data)
        {
            UsageTimeCollection undosteps = new UsageTimeCollection();
            ParameterGroupCollection pgc = ParameterGroupCollection.FromIniString(ini_data);
            foreach (ParameterGroup group in pgc)
            {
                UsageTime undostep = new UsageTime();
                DateTime tmpdt = DateTime.Now;
                // A missing Start or End falls back to now. An entry with neither key gets a
                // duration of about zero.
                group.GetValue<DateTime>("Start", DateTime.Now, ref tmpdt);
                undostep.Start = new DateTime(tmpdt.Ticks, System.DateTimeKind.Local);
                group.GetValue<DateTime>("End", DateTime.Now, ref tmpdt);
                undostep.End = new DateTime(tmpdt.Ticks, System.DateTimeKind.Local);
                undosteps.Add(undostep);
            }
            return undosteps;
        }

        /// <summary>
        /// This sums End minus Start for each entry. Entries where End comes before Start reduce
        /// the total, which the caller clamps at 0.
        /// </summary>
        public TimeSpan TotalDuration
        {
            get
            {
                TimeSpan result = new TimeSpan(0);
                foreach (UsageTime ut in this)
                {
                    result += ut.Duration;
                }
                return result;
            }
        }
    }
}

/*
 * Keeps a list of counter increments, each tagged with a copier number and a time, so that chosen
 * increments can later be taken back from a customer's counters. Steps are created through Add,
 * which stores the Clone() of the given counters and stamps the current time. The collection-level
 * Add and GetAllSelected then overwrite that stamp with the source step's time. Selection flags
 * set by a GUI drive GetAllSelected and RemoveAllSelected. ToIniString flattens all steps into one
 * ';'-joined line that CheckSum hashes, while FromIniString builds steps from keyed parameter
 * groups.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Security.Cryptography;

namespace RENSALIN
{
    /// <summary>
    /// Abbildung einer Sammlung von Zählererhöhungsschritte 
    /// gedacht zum Rückgängigmachen von Zählerschritten
    /// </summary>
    [Serializable]
    public class CountersUndoStepCollection : List<CountersUndoStep>
    {
        /// <summary>
        /// Returns the new step so a caller can overwrite its Timestamp, as the other Add and
        /// GetAllSelected do to keep the source step's time.
        /// </summary>
        public CountersUndoStep Add(Counters counters, ushort CopierNo)
        {
            CountersUndoStep undostep = new CountersUndoStep() { Counters = counters.Clone(), CopierNo = CopierNo, Timestamp = DateTime.Now };
            base.Add(undostep);
            return undostep;
        }

        public CountersUndoStepCollection UndoStepsOfCopier(ushort CopierNo)
        {
            // This is the same lock that ToIniString and RemoveAllSelected take on this
            // collection.
            lock(this)
            {
                // undo_steps.Add(undostep) resolves to List.Add, so the result holds the same step
                // objects and a Selected flag set through it shows in this collection too.
                CountersUndoStepCollection undo_steps = new CountersUndoStepCollection();
                foreach (CountersUndoStep undostep in this)
                {
                    if (undostep.CopierNo == CopierNo)
                        undo_steps.Add(undostep);
                }
                return undo_steps;
            }
        }

        /// <summary>
        /// Adds copies of the steps, with Selected reset to false.
        /// </summary>
        public void Add(CountersUndoStepCollection undosteps)
        {
            // Every new step starts with Selected false because it is built fresh, and its
            // counters come from the Clone() of the source step's counters.
            foreach (CountersUndoStep undostep in undosteps)
                Add(undostep.Counters, undostep.CopierNo).Timestamp = undostep.Timestamp;
        }

        /// <summary>
        /// The result keeps the selected steps' order and timestamps, with Selected false; it is
        /// empty when nothing is selected.
        /// </summary>
        public CountersUndoStepCollection GetAllSelected()
        {
            CountersUndoStepCollection ret = new CountersUndoStepCollection();
            foreach (CountersUndoStep undostep in this)
                if (undostep.Selected)
                    ret.Add(undostep.Counters, undostep.CopierNo).Timestamp = undostep.Timestamp;
            return ret;
        }

        public void RemoveAllSelected()
        {
            lock (this)
            {
                int i = 0;
                // i advances only when the step at i is kept, because RemoveAt shifts later steps
                // down. With flags [true, true, false], index 0 is removed twice, then the
                // remaining step is kept and i becomes 1, which equals Count.
                while (i < Count)
                {
                    if (this[i].Selected)
                        RemoveAt(i);
                    else
                        i++;
                }
            }
        }
        /// <summary>
        /// The result is the MD5 digest of ToIniString's ASCII bytes in Base64, 24 characters long,
        /// so a change in any counter, copier number or timestamp yields a different string in
        /// practice.
        /// </summary>
        public string CheckSum()
        {
            MD5 md5 = MD5.Create();
            return Convert.ToBase64String(md5.ComputeHash(Encoding.ASCII.GetBytes(ToIniString())));
        }
        public string ToIniString()
        {
            StringBuilder bld = new StringBuilder();
            lock(this)
            {
                foreach (CountersUndoStep undostep in this)
                {
                    // Seven fractional digits carry the full tick precision of DateTime, so steps
                    // recorded within the same second still differ in the text and the checksum.
                    bld.Append(";"+undostep.Timestamp.ToString("yyyy.MM.dd HH:mm:ss.fffffff", Tools.InternalNumberFormat));
                    bld.Append(";"+undostep.CopierNo);
                    bld.Append(";"+undostep.Counters.Copies.A4_sw);
                    bld.Append(";"+undostep.Counters.Copies.A3_sw);
                    bld.Append(";" + undostep.Counters.Copies.A4_1C);
                    bld.Append(";" + undostep.Counters.Copies.A3_1C);
                    bld.Append(";" + undostep.Counters.Copies.A4_Color);
                    bld.Append(";" + undostep.Counters.Copies.A3_Color);
                    bld.Append(";" + undostep.Counters.Prints.A4_sw);
                    bld.Append(";" + undostep.Counters.Prints.A3_sw);
                    bld.Append(";" + undostep.Counters.Prints.A4_Color);
                    bld.Append(";" + undostep.Counters.Prints.A3_Color);
                    bld.Append(";" + undostep.Counters.Faxes);
                    bld.Append(";" + undostep.Counters.Scans);
                }
            }
            // Every field is written with a leading ';', so the first character is cut off; an
            // empty collection gives "".
            return bld.Length == 0 ? "" : bld.ToString().Substring(1);
        }

        public static CountersUndoStepCollection FromIniString(string ini_data)
        {
            CountersUndoStepCollection undosteps = new CountersUndoStepCollection();
            ParameterGroupCollection pgc = ParameterGroupCollection.FromIniString(ini_data);
            // tmp is shared by all keys. GetValue sets it to the fallback 0 when a key is missing
            // or fails to parse, so no value carries over from the previous key.
            uint tmp = 0;
            foreach (ParameterGroup group in pgc)
            {
                CountersUndoStep undostep = new CountersUndoStep();
                DateTime tmpdt = DateTime.Now;
                group.GetValue<DateTime>("Timestamp", DateTime.Now, ref tmpdt);
                // Rebuilding from the ticks marks the time as local whatever kind the parsed value
                // had, matching the DateTime.Now used for new steps.
                undostep.Timestamp = new DateTime(tmpdt.Ticks, System.DateTimeKind.Local);
                group.GetValue("CopierNo", (ushort)0, ref undostep.CopierNo);
                undostep.Counters = new Counters();
                group.GetValue("CopyA4-bw", (uint)0, ref tmp); undostep.Counters.Copies.A4_sw = tmp;
                group.GetValue("CopyA3-bw", (uint)0, ref tmp); undostep.Counters.Copies.A3_sw = tmp;
                group.GetValue("CopyA4-1C", (uint)0, ref tmp); undostep.Counters.Copies.A4_1C= tmp;
                group.GetValue("CopyA3-1C", (uint)0, ref tmp); undostep.Counters.Copies.A3_1C= tmp;
                group.GetValue("CopyA4-Color", (uint)0, ref tmp); undostep.Counters.Copies.A4_Color = tmp;
                group.GetValue("CopyA3-Color", (uint)0, ref tmp); undostep.Counters.Copies.A3_Color= tmp;
                group.GetValue("PrintA4-bw", (uint)0, ref tmp); undostep.Counters.Prints.A4_sw= tmp;
                group.GetValue("PrintA3-bw", (uint)0, ref tmp); undostep.Counters.Prints.A3_sw = tmp;
                group.GetValue("PrintA4-Color", (uint)0, ref tmp); undostep.Counters.Prints.A4_Color = tmp;
                group.GetValue("PrintA3-Color", (uint)0, ref tmp); undostep.Counters.Prints.A3_Color = tmp;
                group.GetValue("Fax", (uint)0, ref tmp); undostep.Counters.Faxes = tmp;
                group.GetValue("Scan", (uint)0, ref tmp); undostep.Counters.Scans= tmp;
                undosteps.Add(undostep);
            }
            return undosteps;
        }
    }
}

using System.Collections;

namespace RENSALIN
{
	/// <summary>
	/// One saved snapshot of a copier's counters with the time it was taken.
	/// </summary>
	public class CountersUndoStep
	{
		public FormatsCounters Counters;
		public System.DateTime DoTime;
		public ushort CopierNo;
		public bool Selected;
	}

	public class CountersUndoStepCollection : CollectionBase
	{
		/// <summary>
		/// Copies each counter field into the new step, so later changes to the source counters do
		/// not alter the snapshot.
		/// </summary>
		private void Add(CopyCounters cop, PrintCounters prn, uint scn, uint fax, ushort no, System.DateTime time)
		{
			CountersUndoStep undodata = new CountersUndoStep();
			undodata.Counters.Copies.A4_sw = cop.A4_sw;
			undodata.Counters.Copies.A3_sw = cop.A3_sw;
			undodata.Counters.Copies.A4_1C = cop.A4_1C;
			undodata.Counters.Copies.A3_1C = cop.A3_1C;
			undodata.Counters.Copies.A4_Color = cop.A4_Color;
			undodata.Counters.Copies.A3_Color = cop.A3_Color;
			undodata.Counters.Prints.A4_sw = prn.A4_sw;
			undodata.Counters.Prints.A3_sw = prn.A3_sw;
			undodata.Counters.Prints.A4_Color = prn.A4_Color;
			undodata.Counters.Prints.A3_Color = prn.A3_Color;
			undodata.Counters.Scans = scn;
			undodata.Counters.Faxes = fax;
			undodata.CopierNo = no;
			undodata.DoTime = time;
			undodata.Selected = false;
			List.Add(undodata);
		}

		public void Add(Counters counter, ushort CopierNo)
		{
			Add(counter.Copies.CopyCounters, counter.Prints.PrintCounters, counter.Scans, counter.Faxes, CopierNo, System.DateTime.Now);
		}

		public void Add(CountersUndoStepCollection undosteps)
		{
			foreach (CountersUndoStep undostep in undosteps)
			{
				this.Add(undostep);
			}
		}

		public void Add(CountersUndoStep undostep)
		{
			// Re-adding through the field copy keeps the original DoTime but resets Selected to
			// false.
			Add(undostep.Counters.Copies, undostep.Counters.Prints, undostep.Counters.Scans, undostep.Counters.Faxes, undostep.CopierNo, undostep.DoTime);
		}

		/// <summary>
		/// The returned steps are copies, so changing them leaves this collection unchanged.
		/// </summary>
		public CountersUndoStepCollection GetAllSelected()
		{
			CountersUndoStepCollection ret = new CountersUndoStepCollection();
			foreach (CountersUndoStep undostep in this.List)
			{
				if (undostep.Selected)
				{
					ret.Add(undostep);
				}
			}
			return ret;
		}

		public void RemoveAllSelected()
		{
			// Runs backwards so RemoveAt does not shift entries not yet checked.
			for (int i = List.Count - 1; i >= 0; i--)
			{
				if (((CountersUndoStep)List[i]).Selected)
				{
					RemoveAt(i);
				}
			}
		}
	}
}

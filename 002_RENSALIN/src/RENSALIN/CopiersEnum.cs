using System;
using System.Collections;

namespace RENSALIN
{
	public class CopiersEnum : IEnumerator
	{
		public CopierData[] _l;

		// Enumerators are positioned before the first element
		// until the first MoveNext() call.
		int pos = -1;

		/// <summary>
		/// Keeps the caller's array, not a copy.
		/// </summary>
		public CopiersEnum(CopierData[] data)
		{
			_l = data;
		}

		public bool MoveNext()
		{
			pos++;
			return (pos < _l.Length);
		}

		public void Reset()
		{ pos = -1; }

		object IEnumerator.Current
		{
			get { return Current; }
		}

		public CopierData Current
		{
			get
			{
				// Before the first MoveNext this throws IndexOutOfRangeException, not
				// InvalidOperationException.
				if (pos < 0 || pos > _l.Length)
					throw new IndexOutOfRangeException();
				return _l[pos];
			}
		}
	}
}

/*
 * Abstract base for a collection backed by a List that can be indexed, counted and enumerated.
 * Enumeration walks an array copy taken by ToArray under lObj, so changes made during a foreach do
 * not affect the loop.
 */
using System.Collections.Generic;
using System.Diagnostics;

namespace RENSALIN
{
	public abstract class Collection<T> : System.Collections.IEnumerable
	{
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		protected List<T> internalList = new List<T>();
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		protected object lObj = new object();

		public Collection(params T[] items)
		{
			Add(items);
		}

		public Collection(List<T> items) : this(items.ToArray()) { }

		public virtual void Add(params T[] items)
		{
			// Locking lObj keeps a multi-item add from interleaving with ToArray. The single-item
			// Add, Remove and Clear do not take this lock.
			lock (lObj)
			{
				foreach (T item in items)
				{
					internalList.Add(item);
				}
			}
		}

		public virtual void Add(T item)
		{
			internalList.Add(item);
		}

		public T this[int index]
		{
			get
			{
				return internalList[index];
			}
		}


		public int Count
		{
			get { return internalList.Count; }
		}

		public virtual void Remove(int index)
		{
			internalList.RemoveAt(index);
		}

		public virtual void Clear()
		{
			internalList.Clear();
		}

		public T[] ToArray()
		{
			lock (lObj)
			{
				return internalList.ToArray();
			}
		}

		public virtual System.Collections.IEnumerator GetEnumerator()
		{
			return new CollectionEnum<T>(ToArray());
		}
	}
}

/*
 * Steps through an array by index for IEnumerator consumers. position starts at -1, MoveNext
 * advances it and reports whether it is still inside the array, and both Current getters read the
 * element at that index.
 */
using System;
using System.Diagnostics;
using System.Collections;

namespace RENSALIN
{
    public class CollectionEnum<T> : IEnumerator
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
		protected T[] internalList;
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
        protected Int32 position = -1;

        public CollectionEnum(T[] array)
        {
            internalList = array;
        }

		public virtual Boolean MoveNext()
        {
            position++;
            return (position < internalList.Length);
        }

		public virtual void Reset()
        {
            position = -1;
        }

		public virtual T Current
        {
            get
            {
                // Reading before the first MoveNext (index -1), or after MoveNext returned false,
                // raises IndexOutOfRangeException, which is turned here into
                // InvalidOperationException.
                try
                {
                    return internalList[position];
                }
                catch (IndexOutOfRangeException)
                {
                    throw new InvalidOperationException();
                }
            }
        }

        object IEnumerator.Current
        {
            get
            {
                try
                {
                    return internalList[position];
                }
                catch (IndexOutOfRangeException)
                {
                    throw new InvalidOperationException();
                }
            }
        }

        public virtual void Dispose()
        {
            // The array is the caller's own instance and not a copy, so this also clears the
            // caller's elements.
            for (Int32 i = 0; i < internalList.Length; i++)
                internalList[i] = default(T);
            internalList = null;
        }
    }
}

/*
 * Keeps four unsigned page tallies in one PrintCounters value, split by A4 or A3 size and by sw or
 * Color. The properties read and write that value, and Increment routes a page count to one tally.
 * The operators and Clone always build a new instance, so their operands stay unchanged.
 */
using System;

namespace RENSALIN
{
    public class prints
    {
        private PrintCounters _cnt;
        public UInt32 A4_sw
        {
            get
            {
                return _cnt.A4_sw;
            }
            set
            {
                _cnt.A4_sw = value;
            }
        }
        public UInt32 A3_sw
        {
            get
            {
                return _cnt.A3_sw;
            }
            set
            {
                _cnt.A3_sw = value;
            }
        }
        public UInt32 A4_Color
        {
            get
            {
                return _cnt.A4_Color;
            }
            set
            {
                _cnt.A4_Color = value;
            }
        }
        public UInt32 A3_Color
        {
            get
            {
                return _cnt.A3_Color;
            }
            set
            {
                _cnt.A3_Color = value;
            }
        }
        public PrintCounters PrintCounters
        {
            get
            {
                // Fills a separate local value field by field and returns it, so callers get the
                // tallies without a way to change this object.
                PrintCounters cnt;
                cnt.A4_sw = _cnt.A4_sw;
                cnt.A3_sw = _cnt.A3_sw;
                cnt.A4_Color = _cnt.A4_Color;
                cnt.A3_Color = _cnt.A3_Color;

                return cnt;
            }
        }
        public UInt32 TotalPages
        {
            get
            {
                // Adds the four tallies in UInt32; in an unchecked context a total above
                // UInt32.MaxValue wraps around.
                return (_cnt.A4_sw + _cnt.A3_sw + _cnt.A4_Color + _cnt.A3_Color);
            }
        }

        public bool IsZero
        {
            get
            {
                return ((_cnt.A4_sw == 0) && (_cnt.A3_sw == 0) && (_cnt.A4_Color == 0) && (_cnt.A3_Color == 0));
            }
        }
        /// <summary>
        /// Reset zeroes all four tallies, so a new instance starts empty.
        /// </summary>
        public prints()
        {
            Reset();
        }
        public void Reset()
        {
            _cnt.A4_sw = 0;
            _cnt.A3_sw = 0;
            _cnt.A4_Color = 0;
            _cnt.A3_Color = 0;
        }
        public prints Clone()
        {
            prints p = new prints();
            p.A4_sw = this._cnt.A4_sw;
            p.A3_sw = this._cnt.A3_sw;
            p.A4_Color = this._cnt.A4_Color;
            p.A3_Color = this._cnt.A3_Color;
            return p;
        }
        /// <summary>
        /// Leaves this instance untouched and returns a new one holding cnt2's tallies, so callers
        /// must use the result.
        /// </summary>
        public prints Set(PrintCounters cnt2)
        {
            prints p = new prints();
            p.A4_sw = cnt2.A4_sw;
            p.A3_sw = cnt2.A3_sw;
            p.A4_Color = cnt2.A4_Color;
            p.A3_Color = cnt2.A3_Color;
            return p;
        }
        public bool Equals(prints cnt)
        {
            // A null argument counts as not equal. This overload takes prints, so code calling
            // Equals with an object will not reach it.
            if (cnt == null)
                return false;
            return ((this.A4_sw == cnt.A4_sw) && (this.A3_sw == cnt.A3_sw) && (this.A4_Color == cnt.A4_Color) && (this.A3_Color == cnt.A3_Color));
        }
        /// <summary>
        /// Each call adds the pages to the tally picked by size and colour.
        /// </summary>
        public void Increment(UInt32 pages, bool LargePages, bool ColorPages)
        {
            // Colour is checked first, then size. For example, Increment(5, true, false) adds 5 to
            // A3_sw.
            if (ColorPages)
            {
                if (LargePages)
                    A3_Color += pages;
                else
                    A4_Color += pages;
            }
            else
            {
                if (LargePages)
                    A3_sw += pages;
                else
                    A4_sw += pages;
            }
        }
        public static prints operator +(prints cnt1, prints cnt2)
        {
            // Clones cnt1 first, so a null cnt1 throws NullReferenceException, and neither operand
            // is modified.
            prints p = cnt1.Clone();
            p.A4_sw += cnt2.A4_sw;
            p.A3_sw += cnt2.A3_sw;
            p.A4_Color += cnt2.A4_Color;
            p.A3_Color += cnt2.A3_Color;
            return p;
        }
        public static prints operator -(prints cnt1, prints cnt2)
        {
            // Subtracts tally by tally. For example, if A4_sw is 10 in cnt1 and 3 in cnt2, the
            // result has 7.
            prints p = cnt1.Clone();
            p.A4_sw -= cnt2.A4_sw;
            p.A3_sw -= cnt2.A3_sw;
            p.A4_Color -= cnt2.A4_Color;
            p.A3_Color -= cnt2.A3_Color;
            return p;
        }
        public static prints operator -(prints cnt1, PrintCounters cnt2)
        {
            // Works like the prints overload but takes the raw PrintCounters struct, such as a
            // snapshot read from the PrintCounters property.
            prints p = cnt1.Clone();
            p.A4_sw -= cnt2.A4_sw;
            p.A3_sw -= cnt2.A3_sw;
            p.A4_Color -= cnt2.A4_Color;
            p.A3_Color -= cnt2.A3_Color;
            return p;
        }
    }
}

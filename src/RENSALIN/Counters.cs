/*
 * Keeps page counts split into copies, prints, scans and faxes, and gives value-style arithmetic
 * over whole snapshots. Counters owns one copies object, one prints object and two plain uint
 * counts. copies keeps its six counts in a CopyCounters struct, which its properties read and
 * write. Snapshots are compared with Equals, combined with + and -, and reached by name through
 * the string indexer. + and - clone the left operand, so neither input changes. The combined
 * properties merge copy and print counts by paper size and colour.
 */
using System;

namespace RENSALIN
{
    public class Counters
    {
        public uint Scans;
        public uint Faxes;
        /// <summary>
        /// Clone and the + and - operators put a new copies object here instead of changing the
        /// existing one, so a reference taken earlier does not follow later results.
        /// </summary>
        public copies Copies = new copies();
        public prints Prints = new prints();

        public Counters()
        {
            Reset();
        }

        public void Reset()
        {
            Copies.Reset();
            Prints.Reset();
            Scans = 0;
            Faxes = 0;
        }
        /// <summary>
        /// Adds every copy, print, scan and fax count as uint; a total above uint.MaxValue wraps
        /// around in an unchecked context.
        /// </summary>
        public uint TotalPages
        {
            get
            {
                return (Copies.TotalPages + Prints.TotalPages + Scans + Faxes);
            }
        }

        /// <summary>
        /// Black-and-white A4 pages from copies and prints together; the A3 property below does the
        /// same for A3.
        /// </summary>
        public uint CopiesPrintA4bw
        {
            get
            {
                return Copies.A4_sw + Prints.A4_sw;
            }
        }

        public uint CopiesPrintA3bw
        {
            get
            {
                return Copies.A3_sw + Prints.A3_sw;
            }
        }

        /// <summary>
        /// Colour merges both copy colour counters with print colour, e.g. Copies.A4_1C 2,
        /// Copies.A4_Color 3 and Prints.A4_Color 4 give 9.
        /// </summary>
        public uint CopiesPrintA4cl
        {
            get
            {
                return Copies.A4_1C + Copies.A4_Color + Prints.A4_Color;
            }
        }

        public uint CopiesPrintA3cl
        {
            get
            {
                return Copies.A3_1C + Copies.A3_Color + Prints.A3_Color;
            }
        }

        /// <summary>
        /// The constructor first zeroes everything, then the initializer overwrites each count;
        /// Copies and Prints get their own clones, so later changes to the result never reach this
        /// instance.
        /// </summary>
        public Counters Clone()
        {
            return new Counters()
            {
                Copies = Copies.Clone(),
                Prints = Prints.Clone(),
                Scans = this.Scans,
                Faxes = this.Faxes
            };
        }

        /// <summary>
        /// This is an overload, not an override, so code that calls object.Equals(object), such as
        /// collection lookups, still compares references.
        /// </summary>
        public bool Equals(Counters cnt)
        {
            if (cnt == null) return false;
            return (this.Copies.Equals(cnt.Copies) &&
                    this.Prints.Equals(cnt.Prints) &&
                    this.Scans == cnt.Scans &&
                    this.Faxes == cnt.Faxes);
        }

        /// <summary>
        /// Adds cnt2 field by field into a clone of cnt1, e.g. Scans 10 and 5 give 15; a null
        /// operand throws NullReferenceException on the first member access.
        /// </summary>
        public static Counters operator +(Counters cnt1, Counters cnt2)
        {
            Counters result = cnt1.Clone();
            result.Copies += cnt2.Copies.Clone();
            result.Prints += cnt2.Prints.Clone();
            result.Scans += cnt2.Scans;
            result.Faxes += cnt2.Faxes;
            return result;
        }
        /// <summary>
        /// Subtracts per field from a clone of cnt1; every count in cnt2 must be at most its match
        /// in cnt1, otherwise the uint result wraps around to a huge value in an unchecked context.
        /// </summary>
        public static Counters operator -(Counters cnt1, Counters cnt2)
        {
            Counters result = cnt1.Clone();
            result.Copies -= cnt2.Copies.Clone();
            result.Prints -= cnt2.Prints.Clone();
            result.Scans -= cnt2.Scans;
            result.Faxes -= cnt2.Faxes;
            return result;
        }

        /// <summary>
        /// True only when all six copy counts, all print counts, Scans and Faxes are zero.
        /// </summary>
        public bool IsZero
        {
            get
            {
                return (Copies.IsZero && Prints.IsZero && Scans == 0 && Faxes == 0);
            }
        }
        /// <summary>
        /// Maps twelve exact, case-sensitive names to single counters, e.g. this["copy_c_a4"] reads
        /// Copies.A4_Color and "scan_a4" reads Scans; any other name, including null, throws
        /// System.Exception.
        /// </summary>
        public uint this[string countername]
        {
            get
            {
                switch (countername)
                {
                    case "copy_sw_a4":
                        return Copies.A4_sw;
                    case "copy_sw_a3":
                        return Copies.A3_sw;
                    case "copy_1c_a4":
                        return Copies.A4_1C;
                    case "copy_1c_a3":
                        return Copies.A3_1C;
                    case "copy_c_a4":
                        return Copies.A4_Color;
                    case "copy_c_a3":
                        return Copies.A3_Color;
                    case "print_sw_a4":
                        return Prints.A4_sw;
                    case "print_sw_a3":
                        return Prints.A3_sw;
                    case "print_c_a4":
                        return Prints.A4_Color;
                    case "print_c_a3":
                        return Prints.A3_Color;
                    case "scan_a4":
                        return Scans;
                    case "fax":
                        return Faxes;
                    default:
                        throw new Exception("Unknown counter name");
                }
            }

            // Uses the same twelve names as the getter and writes straight into the matching
            // Copies, Prints or plain field.
            set
            {
                switch (countername)
                {
                    case "copy_sw_a4":
                        Copies.A4_sw = value;
                        break;
                    case "copy_sw_a3":
                        Copies.A3_sw = value;
                        break;
                    case "copy_1c_a4":
                        Copies.A4_1C = value;
                        break;
                    case "copy_1c_a3":
                        Copies.A3_1C = value;
                        break;
                    case "copy_c_a4":
                        Copies.A4_Color = value;
                        break;
                    case "copy_c_a3":
                        Copies.A3_Color = value;
                        break;
                    case "print_sw_a4":
                        Prints.A4_sw = value;
                        break;
                    case "print_sw_a3":
                        Prints.A3_sw = value;
                        break;
                    case "print_c_a4":
                        Prints.A4_Color = value;
                        break;
                    case "print_c_a3":
                        Prints.A3_Color = value;
                        break;
                    case "scan_a4":
                        Scans = value;
                        break;
                    case "fax":
                        Faxes = value;
                        break;
                    default:
                        throw new Exception("Unknown counter name");
                }
            }
        }

        /// <summary>
        /// The copy colour values add both colour counters, e.g. A4_Color 3 and A4_1C 2 give
        /// "Copy-A4-cl=5". Declared without override, so only calls through a Counters-typed
        /// reference reach this method, and formatting through object uses object.ToString.
        /// </summary>
        public string ToString()
        {
            return "Copy-A4-bw=" + this.Copies.A4_sw + " / " +
                    "Copy-A3-bw=" + this.Copies.A3_sw + " / " +
                    "Copy-A4-cl=" + (this.Copies.A4_Color + this.Copies.A4_1C) + " / " +
                    "Copy-A3-cl=" + (this.Copies.A3_Color + this.Copies.A3_1C) + " / " +
                    "Print-A4-bw=" + this.Prints.A4_sw + " / " +
                    "Print-A3-bw=" + this.Prints.A3_sw + " / " +
                    "Print-A4-cl=" + this.Prints.A4_Color + " / " +
                    "Print-A3-cl=" + this.Prints.A3_Color + " / " +
                    "Scans=" + this.Scans;
        }
    }
    /// <summary>
    /// Holds the sw, 1C and Color copy counts for A4 and A3.
    /// </summary>
    public class copies
    {
        /// <summary>
        /// A value-type field kept inline, so the properties below change this object's own storage
        /// and no other instance shares it.
        /// </summary>
        private CopyCounters _cnt;
        public uint A4_sw { get { return this._cnt.A4_sw; } set { this._cnt.A4_sw = value; } }
        public uint A3_sw { get { return this._cnt.A3_sw; } set { this._cnt.A3_sw = value; } }
        public uint A4_1C { get { return this._cnt.A4_1C; } set { this._cnt.A4_1C = value; } }
        public uint A3_1C { get { return this._cnt.A3_1C; } set { this._cnt.A3_1C = value; } }
        public uint A4_Color { get { return this._cnt.A4_Color; } set { this._cnt.A4_Color = value; } }
        public uint A3_Color { get { return this._cnt.A3_Color; } set { this._cnt.A3_Color = value; } }
        /// <summary>
        /// Returns a field-by-field copy; changing the returned struct does not change this object.
        /// </summary>
        public CopyCounters CopyCounters
        {
            get
            {
                CopyCounters cc;
                cc.A4_sw = this._cnt.A4_sw;
                cc.A3_sw = this._cnt.A3_sw;
                cc.A4_1C = this._cnt.A4_1C;
                cc.A3_1C = this._cnt.A3_1C;
                cc.A4_Color = this._cnt.A4_Color;
                cc.A3_Color = this._cnt.A3_Color;
                return cc;
            }
        }
        /// <summary>
        /// The sum of all six counts; it wraps past uint.MaxValue in an unchecked context.
        /// </summary>
        public uint TotalPages
        {
            get
            {
                return (this._cnt.A4_sw + this._cnt.A3_sw + this._cnt.A4_1C + this._cnt.A3_1C + this._cnt.A4_Color + this._cnt.A3_Color);
            }
        }

        public bool IsZero
        {
            get
            {
                return (this._cnt.A4_sw == 0 && this._cnt.A3_sw == 0 && this._cnt.A4_1C == 0 && this._cnt.A3_1C == 0 && this._cnt.A4_Color == 0 && this._cnt.A3_Color == 0);
            }
        }
        public copies()
        {
            this.Reset();
        }

        public void Reset()
        {
            this._cnt.A4_sw = 0;
            this._cnt.A3_sw = 0;
            this._cnt.A4_1C = 0;
            this._cnt.A3_1C = 0;
            this._cnt.A4_Color = 0;
            this._cnt.A3_Color = 0;
        }

        /// <summary>
        /// Builds a fresh zeroed instance and fills it, so the clone shares no state with this one.
        /// </summary>
        public copies Clone()
        {
            return new copies()
            {
                A4_sw = this._cnt.A4_sw,
                A3_sw = this._cnt.A3_sw,
                A4_1C = this._cnt.A4_1C,
                A3_1C = this._cnt.A3_1C,
                A4_Color = this._cnt.A4_Color,
                A3_Color = this._cnt.A3_Color
            };
        }
        /// <summary>
        /// Leaves this instance unchanged and returns a new copies built from cnt2, so callers must
        /// keep the returned value.
        /// </summary>
        public copies Set(CopyCounters cnt2)
        {
            return new copies()
            {
                A4_sw = cnt2.A4_sw,
                A3_sw = cnt2.A3_sw,
                A4_1C = cnt2.A4_1C,
                A3_1C = cnt2.A3_1C,
                A4_Color = cnt2.A4_Color,
                A3_Color = cnt2.A3_Color
            };
        }

        /// <summary>
        /// Compares all six counts; null gives false.
        /// </summary>
        public bool Equals(copies cnt)
        {
            if (cnt == null) return false;
            return (this.A4_sw == cnt.A4_sw && this.A3_sw == cnt.A3_sw && this.A4_1C == cnt.A4_1C && this.A3_1C == cnt.A3_1C && this.A4_Color == cnt.A4_Color && this.A3_Color == cnt.A3_Color);
        }
        
        // addition operator
        public static copies operator +(copies cnt1, copies cnt2)
        {
            // Adds each of cnt2's six counts onto a clone of cnt1, leaving both operands
            // unchanged.
            copies result;
            result = cnt1.Clone();
            result.A4_sw += cnt2.A4_sw;
            result.A3_sw += cnt2.A3_sw;
            result.A4_1C += cnt2.A4_1C;
            result.A3_1C += cnt2.A3_1C;
            result.A4_Color += cnt2.A4_Color;
            result.A3_Color += cnt2.A3_Color;
            return result;
        }

        /// <summary>
        /// Folds print counts into copy counts: sw onto sw and Color onto Color, e.g. copy A4_sw 10
        /// plus print A4_sw 4 gives 14; both 1C counts stay as in cnt1.
        /// </summary>
        public static copies operator +(copies cnt1, prints cnt2)
        {
            copies result;
            result = cnt1.Clone();
            result.A4_sw += cnt2.A4_sw;
            result.A3_sw += cnt2.A3_sw;
            result.A4_Color += cnt2.A4_Color;
            result.A3_Color += cnt2.A3_Color;
            return result;
        }

        // substraction operator
        public static copies operator -(copies cnt1, CopyCounters cnt2)
        {
            // Subtracts a plain CopyCounters value; a count in cnt2 larger than the one in cnt1
            // wraps around in an unchecked context.
            copies result;
            result = cnt1.Clone();
            result.A4_sw -= cnt2.A4_sw;
            result.A3_sw -= cnt2.A3_sw;
            result.A4_1C -= cnt2.A4_1C;
            result.A3_1C -= cnt2.A3_1C;
            result.A4_Color -= cnt2.A4_Color;
            result.A3_Color -= cnt2.A3_Color;
            return result;
        }

        public static copies operator -(copies cnt1, copies cnt2)
        {
            // Same subtraction with another copies object as the right operand.
            copies result;
            result = cnt1.Clone();
            result.A4_sw -= cnt2.A4_sw;
            result.A3_sw -= cnt2.A3_sw;
            result.A4_1C -= cnt2.A4_1C;
            result.A3_1C -= cnt2.A3_1C;
            result.A4_Color -= cnt2.A4_Color;
            result.A3_Color -= cnt2.A3_Color;
            return result;
        }

    }
}

/*
 * UsageTime holds one interval between its public Start and End fields and reports it two ways.
 * Duration gives End minus Start as a TimeSpan. GetElapsedDuration splits the time from Start to a
 * given moment into seven calendar fields, and its early returns clamp that moment to the
 * interval. The class keeps no state besides the two fields, so callers set both before asking for
 * either value.
 */
using System;

namespace RENSALIN
{
    [Serializable]
    public class UsageTime
    {
        /// <summary>
        /// Nothing here keeps Start before End. If End is earlier, Duration comes out negative.
        /// </summary>
        public DateTime Start;
        public DateTime End;
        /// <summary>
        /// DateTime subtraction works on ticks alone, so a different DateTimeKind on Start and End
        /// is not taken into account.
        /// </summary>
        public TimeSpan Duration { get { return this.End - this.Start; } }
        /// <summary>
        /// The result holds year, month, day, hour, minute, second and millisecond differences from
        /// Start. Before Start it is all zeros, and after End it gives field-wise End minus Start
        /// without borrowing, so components can be negative. In between, the highest field that is
        /// smaller than Start's borrows from the one above it (a day borrows the length of the month
        /// before compareTime's), and the fields below it are plain differences, which can be
        /// negative too.
        /// </summary>
        public int[] GetElapsedDuration(DateTime compareTime)
        {
            // A compareTime equal to Start falls through to the calendar path, where every
            // difference is 0, so the result is the same all-zero array.
            if (compareTime < this.Start)
                return new int[] { 0, 0, 0, 0, 0, 0, 0 };
            
            // A compareTime equal to End is not after it, so it takes the borrowing path below and
            // not this field-wise one.
            if (compareTime > this.End)
            {
                // Past End, compareTime no longer affects the result; only End's and Start's
                // fields are used.
                return new int[] {
                    this.End.Year - this.Start.Year,
                    this.End.Month - this.Start.Month,
                    this.End.Day - this.Start.Day,
                    this.End.Hour - this.Start.Hour,
                    this.End.Minute - this.Start.Minute,
                    this.End.Second - this.Start.Second,
                    this.End.Millisecond - this.Start.Millisecond
                };
            }

            // Only February depends on a year. Months 4, 6, 9 and 11 reach the default and give
            // 30.
            Func<int, int> getDaysOfMonths = delegate(int month)
                {
                    switch (month)
                    {
                        case 1:
                        case 3:
                        case 5:
                        case 7:
                        case 8:
                        case 10:
                        case 12:
                            return 31;
                        case 2:
                            // The February borrowed from is in compareTime's year. For 2000 it
                            // gives 29, and for 1900 it gives 28.
                            return ((compareTime.Year % 4 == 0) && (compareTime.Year % 100 != 0)) || (compareTime.Year % 400 == 0) ? 29 : 28;
                        default: return 30;
                    }
                };


            int[] result = new int[7] { 0, 0, 0, 0, 0, 0, 0 };

            // This year difference is kept unless the month has to borrow, in which case it is
            // reduced by one further down.
            result[0] = compareTime.Year - this.Start.Year;

            if (compareTime.Month-this.Start.Month>=0)
            {
                result[1] = compareTime.Month - this.Start.Month;

                if (compareTime.Day - this.Start.Day >= 0)
                {
                    result[2] = compareTime.Day - this.Start.Day;

                    if (compareTime.Hour - this.Start.Hour >= 0)
                    {
                        result[3] = compareTime.Hour - this.Start.Hour;

                        if (compareTime.Minute - this.Start.Minute >= 0)
                        {
                            result[4] = compareTime.Minute - this.Start.Minute;
                            if (compareTime.Second - this.Start.Second >= 0)
                            {
                                result[5] = compareTime.Second - this.Start.Second;

                                result[6] = compareTime.Millisecond - this.Start.Millisecond;
                            }
                            else
                            {
                                // For example, Start at 10:20:50 and compareTime at 10:25:10 give
                                // 4 minutes and 20 seconds.
                                result[4] = (compareTime.Minute - 1) - this.Start.Minute;
                                result[5] = (compareTime.Second + 60) - this.Start.Second;
                                result[6] = compareTime.Millisecond - this.Start.Millisecond;
                            }
                        }
                        else
                        {
                            // For example, Start at 09:50 and compareTime at 11:10 on the same day
                            // give 1 hour and 20 minutes.
                            result[3] = (compareTime.Hour - 1) - this.Start.Hour;
                            result[4] = (compareTime.Minute + 60) - this.Start.Minute;
                            result[5] = compareTime.Second - this.Start.Second;
                            result[6] = compareTime.Millisecond - this.Start.Millisecond;
                        }
                    }
                    else
                    {
                        // For example, Start on the 3rd at 22:00 and compareTime on the 4th at
                        // 01:00 give 0 days and 3 hours.
                        result[2] = (compareTime.Day - 1) - this.Start.Day;
                        result[3] = (compareTime.Hour + 24) - this.Start.Hour;

                        result[4] = compareTime.Minute - this.Start.Minute;
                        result[5] = compareTime.Second - this.Start.Second;
                        result[6] = compareTime.Millisecond - this.Start.Millisecond;
                    }
                }
                else
                {
                    // For example, Start 2024-01-20 12:00 and compareTime 2024-03-05 14:00 give 1
                    // month, 29 + 5 − 20 = 14 days and 2 hours, because February 2024 has 29 days.
                    result[1] = (compareTime.Month - 1) - this.Start.Month;
                    result[2] = (getDaysOfMonths(compareTime.Month == 1 ? 12 : compareTime.Month - 1) + compareTime.Day) - this.Start.Day;


                    result[3] = compareTime.Hour - this.Start.Hour;
                    result[4] = compareTime.Minute - this.Start.Minute;
                    result[5] = compareTime.Second - this.Start.Second;
                    result[6] = compareTime.Millisecond - this.Start.Millisecond;
                }
            }
            else
            {
                // For example, Start 2023-11-10 and compareTime 2024-02-15 give 0 years, 12 + 2 −
                // 11 = 3 months and 5 days.
                result[0] = (compareTime.Year - 1) - this.Start.Year;
                result[1] = (12 + compareTime.Month) - this.Start.Month;

                result[2] = compareTime.Day - this.Start.Day;


                result[3] = compareTime.Hour - this.Start.Hour;
                result[4] = compareTime.Minute - this.Start.Minute;
                result[5] = compareTime.Second - this.Start.Second;
                result[6] = compareTime.Millisecond - this.Start.Millisecond;
            }

            return result;

        }
    }
}

/*
 * Holds process-wide static defaults: a shared Random, a base date, a read timeout and a USB test
 * read length.
 */
using System;

namespace RENSALIN
{
    public partial class Global
    {
        public static int MaxUsbTestReadLength = -1;

        private static Random rand = new Random();
        public static Random Rand { get { return rand; } }
        public static DateTime baseTime = new DateTime(2006,1,1,0, 0, 0);
        public static int ReadTimeout = 3000;
	}
}

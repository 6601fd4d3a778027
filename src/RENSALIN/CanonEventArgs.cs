using System;
using System.Collections.Generic;

namespace RENSALIN
{
    /// <summary>
    /// Data stays null until a sender assigns it, and Handled starts false.
    /// </summary>
    public class CanonEventArgs : EventArgs
    {
        /// <summary>
        /// Dictionary representing the data carried by the event
        /// </summary>
        public System.Collections.Generic.Dictionary<int, long> Data;
        /// <summary>
        /// Whether or not the event has been handled
        /// </summary>
        public bool Handled;

        public CanonEventArgs()
        { }
    }
}

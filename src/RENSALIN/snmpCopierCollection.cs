using System;
using System.Collections.Generic;
using System.Net;

namespace RENSALIN
{
    /// <summary>
    /// Defines a dictionary with IPAddresses as key and snmpCopier as value
    /// </summary>
    public class snmpCopierCollection : Dictionary<IPAddress, snmpCopier>
    {
		/// <summary>
		/// Updates the status of all current copiers defined in the dictionary
		/// </summary>
        public void GetAllStates()
        {
            foreach (KeyValuePair<IPAddress, snmpCopier> pair in this)
            {
                pair.Value.GetState();
            }
        }

        public List<string> lstCoverOpen
        {
            get
            {
                // A new list is built on every read, empty when there are no copiers.
                List<string> temp = new List<string>();
                foreach (KeyValuePair<IPAddress, snmpCopier> pair in this)
                {
                    temp.AddRange(pair.Value.lstOpenCover);
                }
                return temp;
            }
        }

		/// <summary>
		/// Determines if all copiers have been initialized
		/// </summary>
        public bool AllInitialisationFinished
        {
            get
            {
                foreach (KeyValuePair<IPAddress, snmpCopier> pair in this)
                {
                    if (!pair.Value.InitFinished)
                        return false;
                }
                // An empty collection counts as fully initialised.
                return true;
            }
        }

		/// <summary>
		/// Add a copier to the list of available system specified by the IP address in <paramref name="ip"/>
		/// </summary>
		/// <param name="ip">The IP address string of the copier.</param>
        public void Add(string ip)
        {
            if (ip == null)
                return;
            IPAddress address;
            // Null or unparsable strings are ignored without error.
            if (!IPAddress.TryParse(ip, out address))
                return;
            Add(address);
        }

		/// <summary>
		/// Add a copier to the list of available system specified by the IP address in <paramref name="ip"/>
		/// </summary>
		/// <param name="ip">The IP address of the copier.</param>
        public void Add(IPAddress ip)
        {
            if (ip == null)
                return;
            byte check = 0;
            foreach (byte b in ip.GetAddressBytes())
            {
                check |= b;
            }
            if (check == 0)
                return;

            // A duplicate address is ignored rather than reaching base.Add, which would throw on
            // an existing key.
            foreach (KeyValuePair<System.Net.IPAddress, snmpCopier> pair in this)
                if (pair.Key.Equals(ip))
                    return;
            // Any exception from the snmpCopier constructor or the insert is swallowed, so that
            // address is simply not added.
            try
            {
                base.Add(ip, new snmpCopier(ip));
            }
            catch
            {
            }
        }
    }
}

/*
 * Finds SNMP-answering printing devices on the local IPv4 networks and tracks which of them still
 * reply. The constructor records each local IPv4 address with its adapter's mask and subscribes to
 * the socket's receive event. StartNewSearch runs DoSearch on a worker thread, which sends a
 * request to every other host in each address's /24 range. s_OnReceive takes the replies: it adds
 * new responders to KnownIPs, marks every responder of the current round in KnownIPs2, and raises
 * the found event for new ones. After sending, DoSearch drops known devices that stayed silent and
 * raises the removed and finished events.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Runtime.CompilerServices;
using System.Windows.Forms;
using System.Threading;
using NetworkAdapterInfo = RENSALIN.Networking.NetworkAdapterInfo;

namespace RENSALIN
{
    public class CopierSearcher
    {
        /// <summary>
        /// Devices that have answered and have not since been removed; this list is also the lock
        /// object that guards KnownIPs2.
        /// </summary>
        public List<IPAddress> KnownIPs = new List<IPAddress>(0);
        /// <summary>
        /// Devices that answered during the current round; DoSearch clears it at the start and
        /// compares it with KnownIPs to find devices that went silent.
        /// </summary>
        public List<IPAddress> KnownIPs2 = new List<IPAddress>(0);

        private snmpSocket s;
        public List<Network> SearchNetworks = new List<Network>();
        private snmpSocket.EventDelegate d;

        public class Network
        {
            public IPAddress LocalIP;
            public IPAddress Netmask;
            public Network(IPAddress localip, IPAddress mask)
            {
                LocalIP = localip;
                Netmask = mask;
            }
        }

        public CopierSearcher()
        {
            string HostName = Dns.GetHostName();
            IPHostEntry IPHost = Dns.GetHostEntry(HostName);

            NetworkAdapterInfo.NetworkAdapterCollection interfaces = NetworkAdapterInfo.GetInterfaces();

            // An exception while handling one address skips only that address, and addresses that
            // are not IPv4 are never searched.
            for(int i = 0; i < IPHost.AddressList.Length; i++)
            {
                try
                {
                    IPAddress _IP = IPAddress.Parse(IPHost.AddressList[i].ToString());
                    if (_IP.AddressFamily == AddressFamily.InterNetwork)
                    {
                        NetworkAdapterInfo.NetworkAdapter adapter = interfaces[_IP];
                        SearchNetworks.Add(new Network(_IP, adapter.SubnetMask));
                    }
                }
                catch
                {

                }
            }


            s = new snmpSocket();

            
            // The delegate is kept in a field so the finalizer can unsubscribe the same instance.
            d = new snmpSocket.EventDelegate(s_OnReceive);
            s.OnReceive += d;
        }

        /// <summary>
        /// On collection, aborts a search thread that is still running and detaches the receive
        /// handler from the socket.
        /// </summary>
        ~CopierSearcher()
        {
            if (th != null)
            {
                if (th.IsAlive)
                {
                    th.Abort();
                }
            }
            s.OnReceive -= d;
        }

        /// <summary>
        /// Sends a GetNext request for the printer marker life-count OID, so a device that has that
        /// object replies with an OID below it. The fixed request id 234 is the value s_OnReceive
        /// requires in replies.
        /// </summary>
        protected void SendRequest(IPAddress ip)
        {
            SNMPMessage req = new SNMPMessage();
            req.Command = ASN_PDU.SNMP_GetNextRequest;
            SNMPValue val = new SNMPValue();
            val.OID = new ASN1Value(ASN_PDU.OBJECT_IDENTIFIER, ASN1Value.String2OID(SNMP_OIDs.OID_prtMarkerLifeCount));
            val.Value = new ASN1Value(ASN_PDU.NULL, 0);

            req.Values.Add(val);
            req.RequestId = 234;

            s.SendPacket(ip, req.Binary);
        }

        bool _bBusy = false;
        /// <summary>
        /// A search flagged busy has its thread aborted first. The new thread sets the busy flag
        /// itself, so IsStillSearching can read false briefly after this call returns.
        /// </summary>
        public void StartNewSearch()
        {
            if (_bBusy)
            {
                if (th != null)
                {
                    if (th.IsAlive)
                    {
                        th.Abort();
                    }
                }
            }

            th = new Thread(new ThreadStart(DoSearch));
            th.Start();
        }

        System.Threading.Thread th;

        public bool IsStillSearching
        {
            get
            {
                return _bBusy;
            }
        }

        public delegate void NewCopierEventDelegate(IPAddress ip);
        private NewCopierEventDelegate newCopierFound;
        private CopierRemovedEventDelegate copierRemoved;
        private FinishedSearchEventDelegate finishedSearch;

        public event NewCopierEventDelegate OnNewCopierFound
        {
            // Synchronized accessors lock the instance while handlers are combined or removed, so
            // concurrent subscriptions are not lost.
            [MethodImpl(MethodImplOptions.Synchronized)]
            add
            {
                this.newCopierFound = (NewCopierEventDelegate)Delegate.Combine(this.newCopierFound, value);
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove
            {
                this.newCopierFound = (NewCopierEventDelegate)Delegate.Remove(this.newCopierFound, value);
            }
        }

        public delegate void CopierRemovedEventDelegate(IPAddress ip);

        public event CopierRemovedEventDelegate OnCopierRemoved
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add
            {
                copierRemoved = (CopierRemovedEventDelegate)Delegate.Combine(copierRemoved, value);
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove
            {
                copierRemoved = (CopierRemovedEventDelegate)Delegate.Remove(copierRemoved, value);
            }
        }

        public delegate void FinishedSearchEventDelegate(object sender);
        public event FinishedSearchEventDelegate OnFinishedSearch
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add
            {
                finishedSearch = (FinishedSearchEventDelegate)Delegate.Combine(finishedSearch, value);
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove
            {
                finishedSearch = (FinishedSearchEventDelegate)Delegate.Remove(finishedSearch, value);
            }
        }

        private void DoSearch()
        {
            _bBusy = true;
            // The lists are locked on KnownIPs, as replies add to them on the socket's receive thread.
            lock (KnownIPs) KnownIPs2.Clear();
            foreach (Network Search in SearchNetworks)
            {
                try
                {
                    DateTime begin = DateTime.Now;

                    // Each network gets three full passes, so a device that misses one request can
                    // answer a later one; repeat replies from a known device only mark it as seen.
                    for (int j = 0; j <= 2; j++)
                    {
                        for (int i = 1; i <= 254; i++)
                        {
                            IPAddress ip = new IPAddress(new byte[] { Search.LocalIP.GetAddressBytes()[0], Search.LocalIP.GetAddressBytes()[1], Search.LocalIP.GetAddressBytes()[2], (byte)i });

                            if (ip.Equals(Search.LocalIP) == false)
                            {
                                SendRequest(ip);
                            }
                        }
                    }
                    Console.WriteLine(new TimeSpan(DateTime.Now.Ticks - begin.Ticks).TotalMilliseconds);
                }
                catch
                {
                }
            }

            // The removal check runs only while a removed handler is attached; without one, silent
            // devices stay in KnownIPs.
            if (copierRemoved != null)
            {
                try
                {
                    bool _b = false;
                    // A known device missing from KnownIPs2 has not answered this round; finding
                    // any one starts a one-second wait for late replies.
                    lock (KnownIPs)
                    {
                        foreach (IPAddress ip in KnownIPs)
                        {
                            if (KnownIPs2.Contains(ip) == false)
                            {
                                _b = true;
                                break;
                            }
                        }
                    }

                    if (_b)
                    {
                        System.Threading.Thread.Sleep(1000);

                        _b = false;

                        // Devices still silent after the wait get one more direct request, then
                        // another second to reply.
                        lock (KnownIPs)
                        {
                            foreach (IPAddress ip in KnownIPs)
                            {
                                if (KnownIPs2.Contains(ip) == false)
                                {
                                    SendRequest(ip);
                                    _b = true;
                                }
                            }
                        }
                        if (_b)
                        {
                            System.Threading.Thread.Sleep(1000);
                        }
                        lock (KnownIPs)
                        {
                            // A copy is iterated because entries are removed inside the loop; the
                            // removed handler is called while the lock is held.
                            foreach (IPAddress ip in KnownIPs.ToArray())
                            {
                                if (KnownIPs2.Contains(ip) == false)
                                {
                                    KnownIPs.Remove(ip);
                                    copierRemoved(ip);
                                }
                            }
                        }
                    }
                }
                catch
                {
                }
            }

            // Busy is cleared before the finished event is raised, so handlers see
            // IsStillSearching as false.
            _bBusy = false;

            if (finishedSearch != null)
            {
                finishedSearch(this);
            }
        }

        private void s_OnReceive(object sender, snmpEventArgs e)
        {
            // A reply from a device already known is not parsed and only marks the device seen for
            // this round; the repeat passes and the removal check rely on this.
            lock (KnownIPs)
            {
                if (KnownIPs.Contains(e.ip))
                {
                    KnownIPs2.Add(e.ip);
                    return;
                }
            }

            SNMPMessage resp = null;

            try
            {
                resp = new SNMPMessage(e.Data);
            }
            catch
            {
                return;
            }

            if ((resp.ErrorIndex == 0) && (resp.RequestId == 234))
            {
                string _r = resp.Values[0].OID.Text;

                // The OID text is taken as two space-separated parts with the dotted OID second;
                // with no second part, the whole text is tested as it is.
                try
                {
                    _r = _r.Split(' ')[1];
                }
                catch
                {

                }

                // The trailing dot keeps a sibling OID that merely starts with the same digits
                // from matching, and GetNext past the end of the subtree returns an OID outside
                // it, so devices without the object are rejected.
                if (_r.StartsWith(SNMP_OIDs.OID_prtMarkerLifeCount + "."))
                {
                    lock (KnownIPs)
                    {
                        KnownIPs.Add(e.ip);
                        KnownIPs2.Add(e.ip);
                    }

                    if (newCopierFound != null)
                    {
                        newCopierFound(e.ip);
                    }
                }
            }
        }
    }
}

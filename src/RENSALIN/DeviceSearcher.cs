/*
 * Combines two background searchers, one for copiers and one for UDP devices, into one registry
 * with shared found, removed and finished events. The constructor wires both searchers' events to
 * private handlers and starts both searches. Each handler checks its collection by IP before
 * changing it, so repeated reports of the same address raise no second event. The found and
 * removed events carry a type tag naming the source. The finished state is set only once neither
 * searcher reports that it is still searching.
 */
using System;
using System.Collections.Generic;
using System.Net;
using RENSALIN;

namespace RENSALIN
{
    public class DeviceSearcher
    {
        //Events
        public delegate void NewDeviceEventDelegate(IPAddress ip, string type);
        private NewDeviceEventDelegate NewDeviceEvent;
        /// <summary>
        /// Each subscriber is wrapped in a new delegate; removal still works because delegate
        /// equality compares target and method.
        /// </summary>
        public event NewDeviceEventDelegate OnNewDeviceFound { add { NewDeviceEvent += new NewDeviceEventDelegate(value); } remove { NewDeviceEvent -= new NewDeviceEventDelegate(value); } }

        public delegate void DeviceRemovedEventDelegate(IPAddress ip, string type);
        private DeviceRemovedEventDelegate DeviceRemovedEvent;
        public event DeviceRemovedEventDelegate OnDeviceRemoved { add { DeviceRemovedEvent += new DeviceRemovedEventDelegate(value); } remove { DeviceRemovedEvent -= new DeviceRemovedEventDelegate(value); } }

        public delegate void FinishedSearchEventDelegate(Object sender);
        private FinishedSearchEventDelegate FinishedSearchEvent;
        public event FinishedSearchEventDelegate OnFinishedSearch { add { FinishedSearchEvent += new FinishedSearchEventDelegate(value); } remove { FinishedSearchEvent -= new FinishedSearchEventDelegate(value); } }

        /// <summary>
        /// Returns True if Searching has been Finished
        /// </summary>
        private bool bFinished = false;
        public bool DetectionFinished
        {
            get { return (bFinished); }
        }

        //Variables
        public snmpCopierCollection Copiers = new snmpCopierCollection();
        public DeviceCollection udpDevices = new DeviceCollection();
        private CopierSearcher srch = new CopierSearcher();
        private udpSearcher dsrch = new udpSearcher();

        //Constructor
        public DeviceSearcher()
        {
            //Wire Copier Events
            srch.OnNewCopierFound += new CopierSearcher.NewCopierEventDelegate(srch_OnNewCopierFound);
            srch.OnFinishedSearch += new CopierSearcher.FinishedSearchEventDelegate(srch_OnFinishedSearch);
            srch.OnCopierRemoved += new CopierSearcher.CopierRemovedEventDelegate(srch_OnCopierRemoved);

            //Wire DIGI Events
            dsrch.OnNewDeviceFound += new udpSearcher.NewDeviceEventDelegate(dsrch_OnNewDeviceFound);
            // Both searchers' finished events go to one handler, which checks the state of both.
            dsrch.OnFinishedSearch += new udpSearcher.FinishedSearchEventDelegate(srch_OnFinishedSearch);
            dsrch.OnDeviceRemoved += new udpSearcher.DeviceRemovedEventDelegate(dsrch_OnDeviceRemoved);

            //Start them
            srch.StartNewSearch();
            dsrch.StartNewSearch();
        }

        void dsrch_OnNewDeviceFound(udpSearcher.NewDeviceEventArgs e)
        {
            // Linear scan by IP; a known address returns early without raising an event.
            foreach (Device d in udpDevices)
            {
                if (d.IP.Equals(e.IP))
                    return;
            }

            this.udpDevices.AddDevice(e.IP, "Online");
            if (NewDeviceEvent != null) NewDeviceEvent(e.IP, "udpDevice");
        }

        void dsrch_OnDeviceRemoved(IPAddress ip)
        {
            // RemoveAll returns how many were removed; zero means the IP was unknown, so no
            // removal event is raised.
            if (this.udpDevices.RemoveAll(d => ip.Equals(d.IP)) == 0) return;
            if (DeviceRemovedEvent != null) DeviceRemovedEvent(ip, "udpDevice");
        }

        //Methods
        void srch_OnCopierRemoved(IPAddress ip)
        {
            // An unknown IP is ignored, so listeners never see a removal for a copier they were
            // never told about.
            if (!this.Copiers.ContainsKey(ip)) return;
            this.Copiers.Remove(ip);
            if (DeviceRemovedEvent != null) DeviceRemovedEvent(ip, "snmpCopier");
        }

        void srch_OnNewCopierFound(IPAddress ip)
        {
            if (this.Copiers.ContainsKey(ip)) return;
            // One snmpCopier is created per new IP and keyed by it.
            this.Copiers.Add(ip, new snmpCopier(ip));
            if (NewDeviceEvent != null) NewDeviceEvent(ip, "snmpCopier");
        }

        void srch_OnFinishedSearch(Object sender)
        {
            // Either searcher may finish first; for example, if the UDP search ends while the
            // copier search runs, this returns, and the copier's later finish raises the event.
            if (srch.IsStillSearching || dsrch.IsStillSearching) return;
            // StartNewSearch resets it, so it reads false while a later search runs.
            bFinished = true;
            if (FinishedSearchEvent != null) FinishedSearchEvent(this);
        }

        public void StartNewSearch()
        {
            bFinished = false;
            // A searcher already running is left alone rather than restarted.
            if (!srch.IsStillSearching) srch.StartNewSearch();
            if (!dsrch.IsStillSearching) dsrch.StartNewSearch();
        }

        /// <summary>
        /// Sum of both collections, for example 3 copiers and 2 UDP devices give 5; the cast to
        /// ushort keeps only the low 16 bits.
        /// </summary>
        public ushort Count { get { return (ushort)(Copiers.Count + udpDevices.Count); } }
    }
}

using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;

namespace RENSALIN {
	public class DeviceSearcher {

		// The following objects will contain all the devices found
		public snmpCopierCollection Copiers = new snmpCopierCollection();
		public DeviceCollection udpDevices = new DeviceCollection();
		
		// This property should return the total number of devices found
		public ushort Count { 
			get { 
				// The sum is cast to ushort, so it keeps only the low 16 bits: 65,540 devices
				// would read as 4.
				return (ushort)(Copiers.Count + udpDevices.Count); 
			} 
		}

		// This boolean will determine when all known devices have been discovered
		public bool DetectionFinished {
			get {
				return this.bFinished;
			}
		}

		// This variable keeps track of the search
		private bool bFinished = false;

		// These searchers are used to find the assets
		CopierSearcher srch = new CopierSearcher();
		udpSearcher dsrch = new udpSearcher();

		/// <summary>
		/// Handlers are attached before either search starts, so no early result is missed.
		/// </summary>
		public DeviceSearcher() {

			// We will watch the Copier Searcher for all Copier Events
			srch.OnNewCopierFound += new CopierSearcher.NewCopierEventDelegate(this.srch_OnNewCopierFound);
			srch.OnFinishedSearch += new CopierSearcher.FinishedSearchEventDelegate(this.srch_OnFinishedSearch);
			srch.OnCopierRemoved += new CopierSearcher.CopierRemovedEventDelegate(this.srch_OnCopierRemoved);

			dsrch.OnNewDeviceFound += new udpSearcher.NewDeviceEventDelegate(this.dsrch_OnNewDeviceFound);
			// Both searchers report completion through this same handler, which waits until
			// neither is still searching.
			dsrch.OnFinishedSearch += new udpSearcher.FinishedSearchEventDelegate(this.srch_OnFinishedSearch);
			dsrch.OnDeviceRemoved += new udpSearcher.DeviceRemovedEventDelegate(this.dsrch_OnDeviceRemoved);
			
			// Start asynchronous search operations
			srch.StartNewSearch();
			dsrch.StartNewSearch();

		}

		// Declare these events
		public delegate void NewDeviceEventDelegate(System.Net.IPAddress ip, string type);
		public event NewDeviceEventDelegate OnNewDeviceFound;

		public delegate void DeviceRemovedEventDelegate(System.Net.IPAddress ip, string type);
		public event DeviceRemovedEventDelegate OnDeviceRemoved;

		public delegate void FinishedSearchEventDelegate(object sender);
		public event FinishedSearchEventDelegate OnFinishedSearch;

		// Handle the appropriate events from both objects
		private void srch_OnCopierRemoved(System.Net.IPAddress ip) {
			if (Copiers.ContainsKey(ip)) {
				Copiers.Remove(ip);

				if (OnDeviceRemoved != null)
					OnDeviceRemoved(ip, "snmpCopier");
			}
		}

		private void srch_OnNewCopierFound(System.Net.IPAddress ip) {
			// A copier already listed under this IP is ignored, so each address is reported once.
			if (!Copiers.ContainsKey(ip)) {
				Copiers.Add(ip, new snmpCopier(ip));

				if (OnNewDeviceFound != null)
					OnNewDeviceFound(ip, "snmpCopier");
			}
		}

		private void dsrch_OnNewDeviceFound(udpSearcher.NewDeviceEventArgs e) {

			// A device whose IP is already listed is skipped, and no event is raised for it.
			foreach (Device device in udpDevices) {
				if (device.IP.Equals(e.IP))
					return;
			}

			udpDevices.AddDevice(e.IP, "Online");

			if (OnNewDeviceFound != null)
				OnNewDeviceFound(e.IP, "udpDevice");
		}

		private void dsrch_OnDeviceRemoved(System.Net.IPAddress ip) {
			if (udpDevices.RemoveAll(device => ip.Equals(device.IP)) > 0) {
				if (OnDeviceRemoved != null)
					OnDeviceRemoved(ip, "udpDevice");
			}
		}

		private void srch_OnFinishedSearch(object sender) {

			// Whichever searcher finishes first returns here, so the finish event is raised once,
			// after the later one ends.
			if (srch.IsStillSearching || dsrch.IsStillSearching)
				return;

			this.bFinished = true;

			if (OnFinishedSearch != null)
				OnFinishedSearch(this);

		}

		public void StartNewSearch() {

			this.bFinished = false;

			// A searcher that is still running is left alone rather than restarted.
			if (!srch.IsStillSearching)
				srch.StartNewSearch();

			if (!dsrch.IsStillSearching)
				dsrch.StartNewSearch();

		}

	}
}

/*
 * Finds devices by sending a read request to every host address in each local IPv4 range and
 * treating each reply as a device. The constructor collects the machine's IPv4 addresses and hooks
 * the socket's receive callback, and StartNewSearch runs DoSearch on its own thread. Replies
 * arrive in s_OnReceive on another thread: new senders are added to KnownIPs and announced, and
 * replying senders are marked in KnownIPs2. After the sweep, DoSearch drops known devices that
 * stop answering, then raises OnFinishedSearch.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Collections.Generic;

namespace RENSALIN
{
	public class udpSearcher
	{
		public class Network
		{
			public IPAddress LocalIP;
			public IPAddress Netmask;
			public Network(IPAddress localip, IPAddress mask)
			{
				this.LocalIP = localip;
				this.Netmask = mask;
			}
		}
		/// <summary>
		/// KnownIPs holds every device announced so far, and KnownIPs2 holds those that replied
		/// during the current search; both are guarded by locking KnownIPs.
		/// </summary>
		public List<IPAddress> KnownIPs = new List<IPAddress>();
		public List<IPAddress> KnownIPs2 = new List<IPAddress>();
		public List<Network> SearchNetworks = new List<Network>();

		private udpSocket s;
		private udpSocket.OnReceiveEvent d;

		private System.Threading.Thread th;

		#region Events
		public class NewDeviceEventArgs : EventArgs
		{
			public IPAddress IP;
			public string Modell;
			public string SerialNo;

			public NewDeviceEventArgs(IPAddress ip, string modell, string serial)
			{
				IP = ip;
				Modell = modell;
				SerialNo = serial;
			}
		}

		public delegate void NewDeviceEventDelegate(NewDeviceEventArgs e);
		public event NewDeviceEventDelegate OnNewDeviceFound;

		public delegate void DeviceRemovedEventDelegate(IPAddress ip);
		public event DeviceRemovedEventDelegate OnDeviceRemoved;

		public delegate void FinishedSearchEventDelegate(object sender);
		public event FinishedSearchEventDelegate OnFinishedSearch;
		#endregion

		public udpSearcher()
		{
			string hostname = Dns.GetHostName();
			IPHostEntry host = Dns.GetHostEntry(hostname);
			Networking.NetworkAdapterInfo.NetworkAdapterCollection nac = Networking.NetworkAdapterInfo.GetInterfaces();

			for (int i = 0; i < host.AddressList.Length; i++)
			{
				try
				{
					IPAddress ip = IPAddress.Parse(host.AddressList[i].ToString());
					if (ip.AddressFamily == AddressFamily.InterNetwork)
					{
						// Each address is looked up in the adapter collection to get its mask; if
						// the lookup throws, the catch skips that address.
						IPAddress netip = new IPAddress(new Byte[] { ip.GetAddressBytes()[0], ip.GetAddressBytes()[1], ip.GetAddressBytes()[2], ip.GetAddressBytes()[3] });
						SearchNetworks.Add(new Network(netip, nac[netip].SubnetMask));
					}
				}
				catch
				{
				}
			}

			s = new udpSocket(60928, 61183);
			// The handler is kept in a field so the finalizer can unsubscribe the same delegate.
			d = new udpSocket.OnReceiveEvent(s_OnReceive);
			s.OnReceive += d;
		}

		~udpSearcher()
		{
			if (th != null)
				if (th.IsAlive)
					th.Abort();

			s.OnReceive -= d;
		}

		public void StartNewSearch()
		{
			// A sweep that is still busy is aborted before the new thread replaces it.
			if (_bBusy)
				if (th != null)
					if (th.IsAlive)
						th.Abort();

			th = new System.Threading.Thread(new System.Threading.ThreadStart(DoSearch));
			th.Start();
		}

		private bool _bBusy;
		public bool IsStillSearching
		{
			get { return _bBusy; }
		}

		private void DoSearch()
		{
			_bBusy = true;
			// The lists are locked on KnownIPs, as replies add to them on the socket's receive thread.
			lock (KnownIPs) KnownIPs2.Clear();

			foreach (Network n in SearchNetworks)
			{
				try
				{
					DateTime k = DateTime.Now;

					for (int i = 1; i <= 254; i++)
					{
						IPAddress ip = new IPAddress(new Byte[] { n.LocalIP.GetAddressBytes()[0], n.LocalIP.GetAddressBytes()[1], n.LocalIP.GetAddressBytes()[2], (byte)i });
						if (!ip.Equals(n.LocalIP))
						{
							SendRequest(ip);
						}
					}

					DateTime l = DateTime.Now;
					Console.WriteLine(new TimeSpan(l.Ticks - k.Ticks).TotalMilliseconds);
				}
				catch { }
			}

			// Known devices missing from KnownIPs2 get a second chance: after one second for late
			// replies, each is asked again. After another second, those still silent are removed
			// and reported.
			if (OnDeviceRemoved != null)
			{
				try
				{
					bool f = false;
					lock (KnownIPs)
					{
						foreach (IPAddress ip in KnownIPs)
						{
							if (!KnownIPs2.Contains(ip))
							{
								f = true;
								break;
							}
						}
					}

					if (f)
					{
						System.Threading.Thread.Sleep(1000);

						f = false;
						lock (KnownIPs)
						{
							foreach (IPAddress ip in KnownIPs)
							{
								if (!KnownIPs2.Contains(ip))
								{
									SendRequest(ip);
									f = true;
								}
							}
						}

						if (f)
							System.Threading.Thread.Sleep(1000);

						lock (KnownIPs)
						{
							// Iterates over a copy because matching entries are removed from
							// KnownIPs inside the loop.
							foreach (IPAddress ip in KnownIPs.ToArray())
							{
								if (!KnownIPs2.Contains(ip))
								{
									KnownIPs.Remove(ip);
									OnDeviceRemoved(ip);
								}
							}
						}
					}
				}
				catch { }
			}

			// Cleared before OnFinishedSearch so a handler sees IsStillSearching as false.
			_bBusy = false;

			if (OnFinishedSearch != null)
				OnFinishedSearch(this);
		}

		protected void SendRequest(System.Net.IPAddress ip)
		{
			udpBuffer b = new udpBuffer(ip, udpCommand.READ, (byte)0, (byte)1);
			s.SendPacket(b);
		}

		private void s_OnReceive(object sender, udpEventArgs e)
		{
			lock (KnownIPs)
			{
				if (KnownIPs.Contains(e.packetData.ip))
				{
					KnownIPs2.Add(e.packetData.ip);
					return;
				}
			}

			// A new sender is recorded only when a handler is subscribed; otherwise it is not
			// added and counts as new on the next reply. The model text is read from the reply
			// data at offset 0, and the serial is left empty.
			if (OnNewDeviceFound != null)
			{
				lock (KnownIPs)
				{
					KnownIPs.Add(e.packetData.ip);
					KnownIPs2.Add(e.packetData.ip);
				}
				string info = e.packetData.GetDataString(0);
				OnNewDeviceFound(new NewDeviceEventArgs(e.packetData.ip, info, ""));
			}
		}
	}
}

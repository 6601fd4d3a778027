/*
 * Keeps a list of Device objects, added either by device number or by network address, and finds
 * devices by sending a UDP broadcast and collecting the replies for a fixed time. A search
 * attaches a receive handler to the udpSocket, sends the request, and blocks for SearchTimeOut
 * milliseconds while the handler adds each answering address. It then detaches the handler.
 * DeviceCollection is itself the list, while Devices offers the same operations over its Items
 * field. GetActiveDrives is a static helper that returns the drives that are ready.
 */
using System;
using System.Net;
using System.Linq;
using System.IO;
using System.Threading;
using System.Collections.Generic;
using System.IO.Ports;
using System.Windows.Forms;
using Microsoft.Win32;

namespace RENSALIN
{
	public class DeviceCollection : List<Device>
	{
		/// <summary>
		/// Ordnername auf dem USB-Stick, der KLICKS-Daten enthält.
		/// </summary>
		public const string RensalinPath = "RENSALIN\\KST\\";

		/// <summary>
		/// Map an der das Gerät mit der angegebenen Geräte-Nr. zu finden ist
		/// </summary>
		/// <param name="deviceno">Gerätenummer</param>
		/// <returns>Verfügbarkeitsmap oder null wenn Gerätenummer nicht gefunden wurde.</returns>
		public Device this[UInt16 deviceno]
		{
			// Scans every element instead of stopping at the first match, so two devices with the
			// same number raise an exception instead of one being returned. Returns null when no
			// device matches.
			get
			{
				Device found = null;
				foreach (Device d in this)
					if (d.DeviceNo == deviceno)
						if (found != null)
							throw new Exception("Mehrere Geräte mit gleicher Gerätenummer");
						else
							found = d;
				return found;
			}
		}

		public Device this[String id]
		{
			get
			{
				// Returns the first element whose device_id equals id, or null if none does.
				// Unlike the numeric indexer, it does not look for duplicates.
				foreach (Device d in this)
					if (d.device_id.Equals(id))
						return d;
				return null;
			}
		}
		
		/// <summary>
		/// Milliseconds that SearchOnlineDevices blocks while collecting replies.
		/// </summary>
		public int SearchTimeOut = 5000;
		/// <summary>
		/// Handed to each Device built by AddDevice(IPAddress, string), and used for the broadcast
		/// in SearchOnlineDevices.
		/// </summary>
		udpSocket _s;
		
		public DeviceCollection()
		{
			_s = new udpSocket(60928, 61183);
		}

		public DeviceCollection(udpSocket socket)
		{
			_s = socket;
			// A null argument falls back to a socket from udpSocket's parameterless constructor,
			// so the field is never left null.
			if (_s == null)
				_s = new udpSocket();
		}
		
		public void AddDevice(UInt16 deviceno)
		{
			// Keeps one entry per device number, so a repeated number is ignored. Such entries
			// have no IP and get the fixed path string as FoundHere.
			if (!this.Exists((x)=>{return x.DeviceNo == deviceno;}))
			{
				Device map = new Device();
				map.IP = null;
				map.DeviceNo = deviceno;
				map.FoundHere = "\\rensalin\\kst";
				this.Add(map);
			}
		}

		public void AddDevice(IPAddress ip, string sFound)
		{
			// Entries with a null IP, which are those created from a device number, are skipped in
			// this comparison.
			if (!this.Exists((x)=>{return x.IP != null && x.IP.Equals(ip);}))
			{
				Device map = new Device(ip, _s);
				map.IP = ip;
				map.FoundHere = sFound;
				this.Add(map);
			}
		}
		
		public void Add(string ip)
		{
			// Null strings and strings that are not valid addresses are ignored silently.
			if (ip == null)
				return;
			IPAddress IP;
			if (IPAddress.TryParse(ip, out IP))
				Add(IP);
		}
		
		public void Add(IPAddress ip)
		{
			if (ip == null)
				return;
			byte check = 0;
			foreach (byte b in ip.GetAddressBytes())
				check |= b;
			if (check == 0)
				return;
			
			foreach (Device map in this)
				if (map.IP != null && map.IP.Equals(ip))
					return;
			// Devices added through Add are labelled "Online".
			AddDevice(ip, "Online");
		}
		
		public void SearchOnlineDevices(int timeout)
		{
			// The timeout stays stored and is also used by later parameterless searches.
			SearchTimeOut = timeout;
			SearchOnlineDevices();
		}

		public void SearchOnlineDevices()
		{
			try
			{
				// READ request sent to the limited broadcast address, so every host on the local
				// network segment receives it.
				udpBuffer buffer = new udpBuffer(IPAddress.Parse("255.255.255.255"), udpCommand.READ, 0, 1);
				udpSocket.OnReceiveEvent e = new udpSocket.OnReceiveEvent(us_OnReceive);
				// The handler is attached before sending so an early reply is not lost. It is
				// detached after the wait, so later replies no longer add devices.
				_s.OnReceive += e;
				_s.SendPacket(buffer);
				// Blocks the calling thread for the whole timeout. With the default 5000 a search
				// takes about five seconds, however quickly devices answer.
				Thread.Sleep(SearchTimeOut);
				_s.OnReceive -= e;
			}
			catch (Exception ex)
			{
				// Any failure is only shown in a message box and is not rethrown, so the caller
				// sees the same result as a search that found nothing.
				MessageBox.Show("Fehler beim Senden des UDP-Pakets: " + ex, "Fehler", MessageBoxButtons.OK);
			}
		}

		private void us_OnReceive(object sender, udpEventArgs e)
		{
			// Only replies with Group 0 and Command 1 are taken, and other packets are ignored.
			// Repeated replies from one IP are filtered by AddDevice.
			if (e.packetData.Group == 0 && e.packetData.Command == 1)
				AddDevice(e.packetData.ip, "Broadcast");
		}

		public static string[] GetActiveDrives()
		{
			List<string> drives = new List<string>();
			DriveInfo[] avail_dis = DriveInfo.GetDrives();
			foreach (DriveInfo drive in avail_dis)
			{
				// Drives without ready media are left out. The names are root names such as C:\.
				if (drive.IsReady)
					drives.Add(drive.Name);
			}
			return drives.ToArray();
		}
	}

	/// <summary>
	/// Same device bookkeeping as DeviceCollection, but the devices are held in Items and each
	/// instance always creates its own socket.
	/// </summary>
	public class Devices
	{
		public List<Device> Items = new List<Device>();
		public int SearchTimeOut = 5000;
		/// <summary>
		/// Ordnername auf dem USB-Stick, der KLICKS-Daten enthält.
		/// </summary>
		public const string RensalinPath = "RENSALIN\\KST\\";
		
		#region Helper functions
		private udpSocket us = new udpSocket(60928, 61183);

		/// <summary>
		/// Device-Objekt für die angegebene device_id zurückliefern (oder null, wenn nicht vorhanden)
		/// </summary>
		/// <param name="id">Device-Id</param>
		/// <returns>Device-Objekt zu devide_id</returns>
		public Device this[string id]
		{
			get
			{
				foreach (Device d in Items)
					if (d.device_id.Equals(id))
						return d;
				return null;
			}
		}

		public Device this[UInt16 deviceno]
		{
			get
			{
				// Returns the first match and does not report duplicates, unlike
				// DeviceCollection's numeric indexer.
				foreach (Device d in Items)
					if (d.DeviceNo == deviceno)
						return d;
				return null;
			}
		}

		public void AddDevice(UInt16 deviceno)
		{
			if (!Items.Exists((x)=>{return x.DeviceNo == deviceno;}))
			{
				Device map = new Device();
				map.IP = null;
				map.DeviceNo = deviceno;
				map.FoundHere = "\\rensalin\\kst";
				Items.Add(map);
			}
		}

		public void AddDevice(IPAddress ip, string sFound)
		{
			if (!Items.Exists((x)=>{return x.IP != null && x.IP.Equals(ip);}))
			{
				Device map = new Device(ip, us);
				map.IP = ip;
				map.FoundHere = sFound;
				Items.Add(map);
			}
		}

		public void SearchOnlineDevices(int timeout)
		{
			SearchTimeOut = timeout;
			SearchOnlineDevices();
		}

		public void SearchOnlineDevices()
		{
			try
			{
				udpBuffer buffer = new udpBuffer(IPAddress.Parse("255.255.255.255"), udpCommand.READ, 0, 1);
				
				udpSocket.OnReceiveEvent e = new udpSocket.OnReceiveEvent(us_OnReceive);
				us.OnReceive += e;
				us.SendPacket(buffer);
				// As in DeviceCollection, replies are added by us_OnReceive during this blocking
				// wait.
				Thread.Sleep(SearchTimeOut);
				us.OnReceive -= e;
			}
			catch (Exception ex)
			{
				MessageBox.Show("Fehler beim Senden des UDP-Pakets: " + ex, "Fehler", MessageBoxButtons.OK);
			}
		}

		private void us_OnReceive(object sender, udpEventArgs e)
		{
			if (e.packetData.Group == 0 && e.packetData.Command == 1)
				AddDevice(e.packetData.ip, "Broadcast");
		}

		public static string[] GetActiveDrives()
		{
			List<string> drives = new List<string>();
			DriveInfo[] avail_dis = DriveInfo.GetDrives();
			foreach (DriveInfo drive in avail_dis)
			{
				if (drive.IsReady)
					drives.Add(drive.Name);
			}
			return drives.ToArray();
		}
		#endregion
	}
}

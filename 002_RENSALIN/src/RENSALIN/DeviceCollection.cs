using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using System.Runtime.Serialization.Formatters.Binary;
using System.Xml.Serialization;

namespace RENSALIN
{
    public class DeviceCollection : List<Device>
    {
        public const string RensalinPath = "RENSALIN\\KST\\";
        /// <summary>
        /// Opens a socket of its own with the same two port numbers that Devices uses.
        /// </summary>
        public DeviceCollection()
        {
            _s = new udpSocket(60928, 61183);
        }
        /// <summary>
        /// Lets several collections share one socket; null falls back to a udpSocket made with its
        /// default constructor.
        /// </summary>
        public DeviceCollection(udpSocket socket)
        {
            _s = socket;
            if (_s == null)
                _s = new udpSocket();
        }

        private udpSocket _s;

        /// <summary>
        /// Milliseconds that a search blocks the caller while replies are collected; 5000 waits
        /// five seconds.
        /// </summary>
        public Int32 SearchTimeOut = 5000;

        /// <summary>
        /// A ushort argument selects this search by device number instead of List's position
        /// indexer. It scans every device, throws when two share the number and returns null when
        /// none has it.
        /// </summary>
        public new Device this[ushort deviceno]
        {
            get
            {
                Device RetDevice = null;
                foreach (Device dev in this)
                {
                    if (dev.DeviceNo == deviceno)
                    {
                        if(RetDevice!=null)
                            throw new Exception("Mehrere Geräte mit gleicher Gerätenummer");
                        RetDevice = dev;
                    }
                }
                return RetDevice;
            }
        }
        /// <summary>
        /// Returns the first device whose device_id equals id under a case-sensitive comparison, or
        /// null if none does.
        /// </summary>
        public Device this[string id]
        {
            get
            {
                foreach (Device dev in this)
                {
                    if (dev.device_id.Equals(id))
                        return dev;
                }
                return null;
            }
        }

        /// <summary>
        /// Does nothing when the number is already listed; a new device is given no IP address.
        /// </summary>
        public void AddDevice(ushort deviceno)
        {
            if (Exists(delegate(Device x)
                {
                    return x.DeviceNo == deviceno;
                }))
                return;
            Device d = new Device();
            d.IP = null;
            d.DeviceNo = deviceno;
            d.FoundHere = "\\rensalin\\kst";
            base.Add(d);
        }
        /// <summary>
        /// Does nothing when a device with this address exists; a new device is given the
        /// collection's socket.
        /// </summary>
        public void AddDevice(IPAddress ip, string sFound)
        {
            if (Exists(delegate(Device x)
            {
                return x.IP != null && x.IP.Equals(ip);
            }))
                return;
            Device d = new RENSALIN.Device(ip, _s);
            d.IP = ip;
            d.FoundHere = sFound;
            base.Add(d);
        }

        /// <summary>
        /// Null, or a text that is not an IP address, is ignored.
        /// </summary>
        public void Add(string ip)
        {
            if (ip == null)
                return;
            IPAddress Ip_Address;
            if (IPAddress.TryParse(ip, out Ip_Address))
                Add(Ip_Address);
        }
        public void Add(IPAddress ip)
        {
            if (ip == null)
                return;
            byte test = 0;
            foreach (byte b in ip.GetAddressBytes())
                test |= b;
            if (test == 0)
                return;
            foreach (Device d in this)
                if (d.IP != null && d.IP.Equals(ip))
                    return;
            AddDevice(ip, "Online");
        }

        /// <summary>
        /// The timeout is stored, so it also applies to later searches made without an argument.
        /// </summary>
        public void SearchOnlineDevices(Int32 timeout)
        {
            SearchTimeOut = timeout;
            SearchOnlineDevices();
        }

        /// <summary>
        /// Only replies that arrive while the handler is attached, during the sleep, are recorded.
        /// Errors from building or sending the packet are shown in a message box rather than
        /// thrown.
        /// </summary>
        public void SearchOnlineDevices()
        {
            try
            {
                udpBuffer packet = new udpBuffer(IPAddress.Parse("255.255.255.255"), udpCommand.READ, (byte)0, (byte)1);	// Wunsch-Adresse Alle Adressen, aktuelle Konfig, 1 x rausgehen
                udpSocket.OnReceiveEvent OnReceiveDelegate = new udpSocket.OnReceiveEvent(us_OnReceive);
                _s.OnReceive += OnReceiveDelegate;

                _s.SendPacket(packet);
                Thread.Sleep(SearchTimeOut);
                _s.OnReceive -= OnReceiveDelegate;
            }
            catch (Exception ex)
            {
                MessageBox.Show("Fehler beim Senden des UDP-Pakets: " + ex.ToString(), "Fehler", MessageBoxButtons.OK);
            }
        }

        /// <summary>
        /// Ignores replies other than Group 0 with Command 1, and repeated replies from one address
        /// add it only once.
        /// </summary>
        private void us_OnReceive(object sender, udpEventArgs e)
        {
            if (e.packetData.Group == 0 && e.packetData.Command == 1)
                AddDevice(e.packetData.ip, "Broadcast");
        }

        /// <summary>
        /// Returns the root name of each drive that reports ready, such as C:\; drives that are not
        /// ready are left out.
        /// </summary>
        public static string[] GetActiveDrives()
        {
            List<string> list = new List<string>();
            DriveInfo[] allDrives = DriveInfo.GetDrives();
            foreach (DriveInfo d in allDrives)
            {
                if (d.IsReady)
                    list.Add(d.Name);
            }
            return list.ToArray();
        }
    }

    /// <summary>
    /// Same search and add logic as DeviceCollection, applied to the Items list, with fewer ways to
    /// add a device.
    /// </summary>
    public class Devices
    {
        public const string RensalinPath = "RENSALIN\\KST\\";
        public List<Device> Items = new List<Device>();

        public Int32 SearchTimeOut = 5000;
        private udpSocket us = new udpSocket(60928, 61183);
        public Device this[string id]
        {
            get
            {
                foreach (Device dev in Items)
                {
                    if (dev.device_id.Equals(id))
                        return dev;
                }
                return null;
            }
        }

        /// <summary>
        /// Returns the first device with the number and, unlike DeviceCollection, does not check
        /// for a second one.
        /// </summary>
        public Device this[ushort deviceno]
        {
            get
            {
                foreach (Device dev in Items)
                {
                    if (dev.DeviceNo == deviceno)
                        return dev;
                }
                return null;
            }
        }

        public void AddDevice(ushort deviceno)
        {
            if (Items.Exists(delegate(Device x)
                {
                    return x.DeviceNo == deviceno;
                }))
                return;
            Device d = new Device();
            d.IP = null;
            d.DeviceNo = deviceno;
            d.FoundHere = "\\rensalin\\kst";
            Items.Add(d);
        }
        /// <summary>
        /// Same duplicate check by address as DeviceCollection; new devices use this object's
        /// socket.
        /// </summary>
        public void AddDevice(IPAddress ip, string sFound)
        {
            if (Items.Exists(delegate(Device x)
            {
                return x.IP != null && x.IP.Equals(ip);
            }))
                return;
            Device d = new Device(ip, us);
            d.IP = ip;
            d.FoundHere = sFound;
            Items.Add(d);
        }

        public void SearchOnlineDevices(Int32 timeout)
        {
            SearchTimeOut = timeout;
            SearchOnlineDevices();
        }

        /// <summary>
        /// Blocks for SearchTimeOut milliseconds. Replies that arrive after the handler is removed
        /// are not recorded, and errors go to a message box.
        /// </summary>
        public void SearchOnlineDevices()
        {
            try
            {
                udpBuffer packet = new udpBuffer(IPAddress.Parse("255.255.255.255"), udpCommand.READ, (byte)0, (byte)1);	// Wunsch-Adresse Alle Adressen, aktuelle Konfig, 1 x rausgehen
                udpSocket.OnReceiveEvent OnReceiveDelegate = new udpSocket.OnReceiveEvent(us_OnReceive);
                us.OnReceive += OnReceiveDelegate;

                us.SendPacket(packet);
                Thread.Sleep(SearchTimeOut);
                us.OnReceive -= OnReceiveDelegate;
            }
            catch (Exception ex)
            {
                MessageBox.Show("Fehler beim Senden des UDP-Pakets: " + ex.ToString(), "Fehler", MessageBoxButtons.OK);
            }
        }

        /// <summary>
        /// Adds the sender only for replies with Group 0 and Command 1.
        /// </summary>
        private void us_OnReceive(object sender, udpEventArgs e)
        {
            if (e.packetData.Group == 0 && e.packetData.Command == 1)
                AddDevice(e.packetData.ip, "Broadcast");
        }

        public static string[] GetActiveDrives()
        {
            List<string> list = new List<string>();
            DriveInfo[] allDrives = DriveInfo.GetDrives();
            foreach (DriveInfo d in allDrives)
            {
                if (d.IsReady)
                    list.Add(d.Name);
            }
            return list.ToArray();
        }
    }
}

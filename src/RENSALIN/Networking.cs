/*
 * Finds hosts on the local IPv4 networks and reads local adapter data through the Windows IP
 * Helper API. SearchDevices.DoSearch takes the Ethernet and wireless adapters from
 * NetworkAdapterInfo.GetInterfaces and starts one ping thread per host address of each adapter's
 * subnet. Each thread that gets an echo reply adds the host to a list shared under lockObject,
 * looks up its MAC by ARP, and sends a UDP name query or an SNMP request depending on the MAC
 * prefix. Replies arrive asynchronously in _us_OnReceive and _ss_OnReceive, which fill in the
 * class and name of the listed host, so a host must be listed before its query goes out. DoSearch
 * then waits for the threads, merges the result with the previous scan to flag new and vanished
 * hosts, and returns them sorted. FloodPing is a separate raw-socket ICMP sweep with hand-built
 * packets, and the static helpers compare, convert and checksum addresses and bytes.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Net;
using System.Net.Sockets;
using System.Net.NetworkInformation;
using System.Text;
using System.Threading;
using System.Timers;
using System.Runtime.InteropServices;

namespace RENSALIN
{
    /// <summary>
    /// Groups the device search, the address helpers, the ICMP sweep and the adapter readers; the
    /// two DllImport functions declared inside it serve GetRemoteMAC and the adapter readers.
    /// </summary>
    public class Networking
    {
        // UDP, Ping Suche nach Geräten mit IP
        public class SearchDevices
        {
            /// <summary>
            /// One discovered host: its address, the class learned from UDP or SNMP replies, its
            /// MAC as 12 hex digits and a name built from replies. A new instance starts as Other,
            /// with an empty name and marked as newly added, until DoSearch or a reply handler
            /// changes it.
            /// </summary>
            public class IP_Info
            {
                // Werte
                public IPAddress IP;
                /// <summary>
                /// Set by the reply handlers on socket threads; stays Other when no reply for this
                /// host arrives.
                /// </summary>
                public DeviceClass deviceclass;

                // Programmspezifische Werte
                public bool RemovedIP = false;     // Flag, ob die IP nicht mehr vorhanden ist.
                static public int Compare(IP_Info x, IP_Info y)
                {
                    if (x == null && y == null)
                        return 0;
                    else if (y == null)
                        return 1;
                    else if (x == null)
                        return -1;                   
                    else
                        return Networking.Compare(x.IP, y.IP);
                }

                // GetSet für Value: FoundStatus (Readonly)
                public char FoundStatus
                {
                    // NewAddedIP is tested first, so an entry carrying both flags shows '!'. After
                    // DoSearch, an entry seen in the previous scan has NewAddedIP cleared and
                    // shows ' ', and a carried-forward missing one shows '?'. On the first search
                    // every found entry shows '!' because the previous list is empty.
                    get
                    {
                        if (this.NewAddedIP)
                            return '!';
                        else if (this.RemovedIP)
                            return '?';
                        else
                            return ' ';
                    }
                }

                public string MAC = "";                // MAC-Adresse des Geräts
                public string Name = "";               // Name des Geräts
                public bool NewAddedIP = true;         // Flag ob die IP neu hinzugefügt wurde.
            }
            /// <summary>
            /// Other is 0, the default value of a new IP_Info's deviceclass, so a host stays Other
            /// unless a UDP reply marks it RENSALIN or an SNMP reply with the printer OID answer
            /// marks it PrinterOrCopier.
            /// </summary>
            public enum DeviceClass
            {
                Other = 0,
                RENSALIN,
                PrinterOrCopier,
                PC
            }

            /// <summary>
            /// Runs one full scan and returns the found hosts sorted by address. The order is:
            /// snapshot the previous result, clear the list, build the SNMP request, start the ping
            /// threads, wait for them and for pending RENSALIN names, then merge in hosts from the
            /// previous scan that no longer answer. Hosts added by threads still running after the
            /// wait limit are absent from the returned array.
            /// </summary>
            public IP_Info[] DoSearch()
            {
                // Wenn noch nicht initialisiert, Variablen anlegen
                if (this._found == null)
                    this._found = new List<IP_Info>();
                // The sockets and their handler subscriptions are created only on the first call
                // and reused by every later search, so each handler is attached once.
                if (_us == null)
                {
                    _us = new udpSocket();
                    _us.OnReceive += new udpSocket.OnReceiveEvent(_us_OnReceive);
                }
                if (_ss == null)
                {
                    _ss = new snmpSocket();
                    _ss.OnReceive += new snmpSocket.EventDelegate(_ss_OnReceive);
                }

                // Gefundene Geräte auflisten
                lock (lockObject)
                {
                    // This copy, taken under the lock, is what the merge step compares against
                    // once this scan's pings are done.
                    this._foundBefore = new List<IP_Info>(_found.ToArray());
                }
                // Emptied for the new scan; entries of the old list survive only in _foundBefore.
                _found.Clear();

                // Built before any ping thread starts, because PingThread sends these bytes to
                // every answering host that fails the MAC-prefix test. One GetNext request carries
                // three OIDs, whose answers _ss_OnReceive maps to class and name.
                _snmpRequest = new SNMPMessage(ASN_PDU.SNMP_GetNextRequest, new string[] { "1.3.6.1.2.1.43.10.2.1.4", "1.3.6.1.2.1.1.1", "1.3.6.1.2.1.43.5.1.1.16" }).Binary;

                // Adapter zum Pingen durchsuchen
                NetworkAdapterInfo.NetworkAdapterCollection adapter = NetworkAdapterInfo.GetInterfaces();
                // Kept so the wait loop below can poll IsAlive on every ping thread.
                List<Thread> threads = new List<Thread>();

                // Start time used only for the elapsed milliseconds that PingThread writes to the
                // console.
                this.dtStart = DateTime.Now;

                foreach (NetworkAdapterInfo.NetworkAdapter value in adapter)
                {
                    int maske_int = Tools.IP2Int32(value.SubnetMask);
                    int maske_not_int = -maske_int - 1;
                    for (int i = (Tools.IP2Int32(value.IP) & maske_int) + 1; ((i & maske_not_int) | maske_int) + 1 != 0; i++)
                    {
                        Thread t = new Thread(new ParameterizedThreadStart(PingThread));
                        t.IsBackground = true;
                        threads.Add(t);
                        t.Start(i);
                    }
                }
                // At most 1000 rounds with a 10 ms sleep each, so the wait lasts about ten seconds
                // plus polling time before it gives up on unfinished pings or missing names.
                int tick;
                for (tick = 1000; tick > 0; tick--)
                {
                    bool timeout = true;
                    // Any live ping thread means the scan is still running.
                    foreach (Thread t in threads)
                    {
                        if (t.IsAlive)
                        {
                            timeout = false;
                            break;
                        }
                    }
                    // When all pings are finished, the wait still goes on while any device classed
                    // RENSALIN has no name yet, because its UDP name reply arrives asynchronously.
                    if (timeout)
                    {
                        // Read as an array copy taken under the lock, since ping threads may still
                        // append to _found.
                        IP_Info[] snapshot;
                        lock (lockObject)
                        {
                            snapshot = this._found.ToArray();
                        }
                        foreach (IP_Info value in snapshot)
                        {
                            if (value.deviceclass == DeviceClass.RENSALIN)
                            {
                                if (value.Name == null || value.Name.Trim().Length == 0)
                                {
                                    timeout = false;
                                    break;
                                }
                            }
                        }
                    }
                    // Leaves the loop early once no ping thread is alive and every RENSALIN device
                    // has a name.
                    if (timeout)
                        break;
                    Thread.Sleep(10);
                }
                {
                    // The merge works on an array copy, but its elements are the same objects as
                    // in _found, so clearing NewAddedIP here changes the listed entries.
                    IP_Info[] snapshot;
                    lock (lockObject)
                    {
                        snapshot = this._found.ToArray();
                    }

                    // For each host from the previous scan: if it answered again, the new entry
                    // loses its new-flag; if not, the old entry itself is re-added with RemovedIP
                    // set. Example: previous {.5, .9} and current {.5, .7} give .5 as ' ', .7 as
                    // '!' and .9 as '?'.
                    foreach (IP_Info v2 in this._foundBefore)
                    {
                        bool foundAgain = false;
                        foreach (IP_Info value in snapshot)
                        {
                            if (value.IP.Equals(v2.IP))
                            {
                                value.NewAddedIP = false;
                                foundAgain = true;
                                break;
                            }
                        }
                        if (foundAgain == false)
                        {
                            // A device already marked removed stays in the list on every later
                            // scan, because it is carried forward from _foundBefore each time.
                            v2.RemovedIP = true;
                            // NewAddedIP is cleared so that FoundStatus reports '?' for this
                            // entry.
                            v2.NewAddedIP = false;
                            lock (lockObject)
                            {
                                this._found.Add(v2);
                            }
                        }
                    }
                    {
                        // A fresh copy is needed because removed entries were appended to _found
                        // after the earlier snapshot.
                        lock (lockObject)
                        {
                            snapshot = this._found.ToArray();
                        }
                        // Sorted with IP_Info.Compare, so the array is in numeric address order
                        // regardless of which ping thread answered first.
                        Array.Sort(snapshot, IP_Info.Compare);
                        return snapshot;
                    }
                }
            }

            // Threads
            private object lockObject = new object();
            /// <summary>
            /// UDP and SNMP sockets shared by all ping threads and created lazily in DoSearch;
            /// their receive handlers run as replies arrive and look up the sender in _found.
            /// </summary>
            private udpSocket _us = null;
            private snmpSocket _ss = null;
            // Gefundene Geräte
            List<IP_Info> _found;
            /// <summary>
            /// The result of the previous DoSearch, compared with the current one to set NewAddedIP
            /// and RemovedIP.
            /// </summary>
            List<IP_Info> _foundBefore;
            // Pingen der Geräte
            static byte[] PingBuffer = Encoding.Default.GetBytes("RENSALIN(R)FastHostDetectionPing");

            /// <summary>
            /// Encoded SNMP GetNext request, rebuilt on each DoSearch and sent unchanged to each
            /// host that gets an SNMP query.
            /// </summary>
            byte[] _snmpRequest;
            DateTime dtStart;

            /// <summary>
            /// Marks the sender as RENSALIN on any UDP reply; the name is taken only from a READ
            /// answer in group 0x00. The list is walked as a copy taken under the lock, because ping
            /// threads may still be adding to it.
            /// </summary>
            void _us_OnReceive(object sender, udpEventArgs e)
            {
                IP_Info[] snapshot;
                lock (lockObject) snapshot = this._found.ToArray();
                foreach (IP_Info value in snapshot)
                {
                    if (value.IP.Equals(e.packetData.ip))
                    {
                        value.deviceclass = DeviceClass.RENSALIN;
                        if (e.packetData.Group == 0x00 && e.packetData.Command == (byte)udpCommand.READ_NAME)
                        {
                            e.Handled = true;
                            value.Name = e.packetData.GetDataString(0x00);
                        }
                        break;
                    }
                }
            }

            /// <summary>
            /// Drops replies with a nonzero error status or error index. For the entry matching the
            /// sender's address, it sets Handled and walks the returned values. An answer to the
            /// first OID marks the host as printer or copier, and answers to the other two are
            /// appended to Name with one space between pieces, so "A" then "B" gives "A B". Replies
            /// from hosts not in the list are ignored, and Handled stays unset.
            /// </summary>
            void _ss_OnReceive(object sender, snmpEventArgs e)
            {
                SNMPMessage snmp = new SNMPMessage(e.Data);
                if (snmp.ErrorStatus != 0)
                    return;
                if (snmp.ErrorIndex != 0)
                    return;
                IP_Info[] snapshot;
                lock (lockObject) snapshot = this._found.ToArray();
                foreach (IP_Info value in snapshot)
                {
                    if (value.IP.Equals(e.ip))
                    {
                        e.Handled = true;
                        foreach (SNMPValue snmpvalue in snmp.Values)
                        {
                            if (snmpvalue.IsAnswer("1.3.6.1.2.1.43.10.2.1.4"))
                                value.deviceclass = DeviceClass.PrinterOrCopier;
                            else if (snmpvalue.IsAnswer("1.3.6.1.2.1.1.1"))
                                value.Name += (value.Name.Length > 0 ? " " : "") + snmpvalue.Value.Text;
                            else if (snmpvalue.IsAnswer("1.3.6.1.2.1.43.5.1.1.16"))
                                value.Name += (value.Name.Length > 0 ? " " : "") + snmpvalue.Value.Text;
                        }
                        break;
                    }
                }
            }

            /// <summary>
            /// Pings one address and adds it to _found on success, then reads its MAC and sends
            /// either a UDP name query or the SNMP request. Any exception ends the thread silently,
            /// and the Ping is disposed in every case.
            /// </summary>
            private void PingThread(object uint_ip)
            {
                Int64 uint_ip_int64 = Convert.ToInt64(uint_ip);
                IPAddress ip = new IPAddress(new byte[] { (byte)(uint_ip_int64 >> 24), (byte)(uint_ip_int64 >> 16), (byte)(uint_ip_int64 >> 8), (byte)uint_ip_int64 });
                // Each thread its own Ping: one Ping refuses a Send while another is in progress.
                Ping p = new Ping();
                try
                {
                    for (int i = 0; i < 5; i++) // mehrere Versuche, da unter ICMP Last erfahrungsgemäß Pakete verloren gehen.
                    {
                        // The first two tries wait 1000 ms and the last three 333 ms, so an absent
                        // host holds its thread for about three seconds. The options set TTL 64
                        // and the don't-fragment flag.
                        PingReply reply = p.Send(ip, ((i <= 1) ? 1000 : 333), PingBuffer, new System.Net.NetworkInformation.PingOptions(64, true));
                        if (reply != null && reply.Status == System.Net.NetworkInformation.IPStatus.Success)
                        {
                            reply = null;
                            Console.WriteLine(ip + " after " + (DateTime.Now - this.dtStart).TotalMilliseconds + " ms at " + (i + 1) + ". try");
                            IP_Info found = new IP_Info();
                            found.IP = ip;
                            lock (lockObject)
                            {
                                // The device is listed before the MAC lookup and the UDP or SNMP
                                // query, so replies arriving for it can find it in _found.
                                _found.Add(found);
                            }

                            // Zero stands for no MAC; the second ARP lookup runs only when the
                            // first returned zero or threw.
                            long remote_mac = 0;
                            try
                            {
                                remote_mac = Networking.GetRemoteMAC(ip);
                            }
                            catch { }
                            try
                            {
                                if (remote_mac == 0)
                                    remote_mac = Networking.GetRemoteMAC(ip);
                            }
                            catch { }
                            // Formatted as 12 uppercase hex digits with leading zeros, so
                            // 0x001122334455 becomes "001122334455", and an unknown MAC becomes
                            // "000000000000".
                            found.MAC = remote_mac.ToString("X012");
                            // The 48-bit MAC holds its first byte in the top bits, so >> 24 leaves
                            // the first three bytes and >> 16 the first four. Hosts matching
                            // either prefix get a UDP READ query on group 0x00, whose reply
                            // _us_OnReceive turns into class and name; all other hosts get the
                            // SNMP request.
                            if (remote_mac >> 24 == 0x000050C2 || remote_mac >> 16 == 0x0000ACDE48FC)
                            {
                                // Wenn TCP, dann UDP Abfrage
                                if (_us != null)
                                    _us.SendPacket(new udpBuffer(found.IP, udpCommand.READ, 0x00, 0x01));
                            }
                            else if (_ss != null)
                            {
                                // Also reached by hosts whose MAC could not be read, since their
                                // zero MAC matches neither prefix.
                                _ss.SendPacket(found.IP, _snmpRequest);
                            }
                            // break for (int i = 0; i < 5; i++)
                            break;
                        }
                    }
                }
                catch { }
                finally { p.Dispose(); }
            }
        }

        // WINAPI Funktionen
        [DllImport("iphlpapi.dll")]
        private static extern int GetAdaptersInfo(IntPtr pAdapterInfo, ref Int64 pBufOutLen);
        /// <summary>
        /// Native ARP lookup: dest and host are IPv4 addresses in IPAddress.Address layout, and mac
        /// receives up to len bytes of the hardware address.
        /// </summary>
        [DllImport("Iphlpapi.dll")]
        private static extern int SendARP(Int32 dest, Int32 host, ref Int64 mac, ref Int32 len);

        // IP Handling

        // Funktion, welche prüft ob die angefragte IP null oder leer ist.
        public static bool IsNullOrEmpty(IPAddress ip)
        {
            if (ip == null)
                return true;
            foreach (byte b in ip.GetAddressBytes())
            {
                if (b != 0x00)
                    return false;
            }
            return true;
        }

        // Funktion zum Sortieren der IP-Adressen
        public static int Compare(IPAddress x, IPAddress y)
        {
            // Null sorts before any address, and two nulls are equal.
            if (x == null && y == null)
                return 0;
            else if (y == null)
                return 1;
            else if (x == null)
                return -1;
            byte[] x_bytes = x.GetAddressBytes();
            byte[] y_bytes = y.GetAddressBytes();
            // Shorter byte arrays sort first, so any IPv4 address comes before any IPv6 address.
            if (x_bytes.Length != y_bytes.Length) // könnte das überhaupt vorkommen?
                return x_bytes.Length - y_bytes.Length;
            for (int i = 0; i < x_bytes.Length; i++)
                if (x_bytes[i] != y_bytes[i])
                    return x_bytes[i] - y_bytes[i];
            return 0;
        }

        // Funktion zur Ermittlung der MAC Adresse einer Remote-IP
        public static Int64 GetRemoteMAC(IPAddress remoteIP)
        {
            return GetRemoteMAC(null, remoteIP);
        }
        /// <summary>
        /// Asks Windows for the ARP entry of remoteIP, from localIP when given and otherwise with
        /// source 0, leaving the choice to the system. SendARP writes the MAC bytes into the low
        /// memory bytes of macAddr, and its return code is not read, so the result depends only on
        /// macAddr. Non-IPv4 addresses make IPAddress.Address throw, which the catch turns into 0.
        /// </summary>
        public static Int64 GetRemoteMAC(IPAddress localIP, IPAddress remoteIP)
        {
            try
            {
                Int64 macAddr = 0;
                Int32 macAddrLen = 6;

                if (localIP != null)
                    SendARP((Int32)remoteIP.Address, (Int32)localIP.Address, ref macAddr, ref macAddrLen);
                else
                    SendARP((Int32)remoteIP.Address, 0, ref macAddr, ref macAddrLen);
                // Reversing the bytes moves the first MAC byte to the top of the 64-bit value, >>
                // 16 drops the two unused bytes, and the mask clears sign bits the shift may bring
                // in. MAC 00-11-22-33-44-55 gives 0x001122334455.
                return IPAddress.HostToNetworkOrder(macAddr) >> 16 & 0xffffffffffff;
            }
            catch (Exception) { }
            return 0;
        }

        // Ping-Floodings
        public static IPAddress[] FloodPing(IPAddress network, ushort maskbits)
        {
            // Sweeps a whole IPv4 network with hand-built ICMP echo requests on a raw socket, then
            // collects replies until a receive times out. Returns the replying addresses sorted,
            // minus the local adapters' own addresses, or an empty array when the raw socket
            // cannot be created.
            List<IPAddress> existingIPs = new List<IPAddress>();

            Socket socket = null;
            try
            {
                socket = new Socket(AddressFamily.InterNetwork, SocketType.Raw, ProtocolType.Icmp);
            }
            catch (SocketException error)// direkt unter Microsoft Windows XP SP3 läuft der Code nicht, hier muss ist Raw Socket Access FulTrust notwendig
            {
                Console.WriteLine(error.Message);
            }
            if (socket != null)
            {
                socket.SendTimeout = 200;
                socket.ReceiveTimeout = 200;
                // Random base for the sequence number; the loop below sends six rounds with
                // sequence numbers ping_id to ping_id + 5.
                int ping_id = new Random().Next(51, 248);
                // The network address is converted into IPAddress.Address byte order so host
                // numbers can be ORed into it. maximalpointer is the block size, 2^(32 -
                // maskbits), which is 256 for a /24.
                uint startpointer = (uint)IPAddress.HostToNetworkOrder(Tools.IP2Int32(network));
                uint maximalpointer = Convert.ToUInt32(Math.Pow(2.0, System.Convert.ToDouble(32 - maskbits)));

                for (int k = ping_id; k <= ping_id + 5; k++)
                {
                    Tools.ByteList s = new Tools.ByteList(new byte[] { });
                    // ICMP echo header: type 8, code 0, two checksum bytes filled in below,
                    // identifier 0x0001, and sequence number k with its high byte first. The
                    // payload string follows, which the reply parser expects back as 32 ASCII
                    // bytes.
                    s.AddRange(new byte[] { 8, 0,/*Checksumme 2 Byte*/0, 0, 0, 1, (byte)(k >> 8), (byte)k });
                    s.AddRange("NetPingClassForFastHostDetection");
                    // The checksum is stored low byte first, the same order in which CalcChecksum
                    // read the 16-bit words from this packet.
                    int i = CalcChecksum(s);
                    s[2] = (byte)(i & 0xff);
                    s[3] = (byte)((i >> 8) & 0xff);
                    // Host numbers 1 to maximalpointer - 2 leave out the network and broadcast
                    // addresses: for a /24, j runs from 1 to 254.
                    for (int j = 1; j < maximalpointer - 1; j++)
                    {
                        try
                        {
                            SocketAsyncEventArgs pingEvents = new SocketAsyncEventArgs();
                            // HostToNetworkOrder(j) puts the host number into the byte order of
                            // IPAddress.Address, so it can be ORed into the network address, which
                            // startpointer holds in that order too.
                            pingEvents.RemoteEndPoint = new IPEndPoint((startpointer | IPAddress.HostToNetworkOrder(j)) & 0xFFFFFFFF, 0);
                            pingEvents.SocketFlags = SocketFlags.None;
                            pingEvents.SetBuffer(s.ToArray(), 0, s.Count);
                            // The event args are released once the send is done.
                            pingEvents.Completed += (sender, e) => e.Dispose();
                            // SendToAsync returns false when the send finished at once; Completed
                            // is then not raised, so the args are disposed here instead.
                            if (!socket.SendToAsync(pingEvents))
                                pingEvents.Dispose();
                        }
                        catch (SocketException)
                        {
                        }
                    }
                }

                try
                {
                    // Receives one datagram of up to 1024 bytes from any address per round; the
                    // loop ends when a receive yields no bytes or the socket throws.
                    while (true)
                    {
                        SocketAsyncEventArgs pingEvents = new SocketAsyncEventArgs();
                        pingEvents.SetBuffer(new byte[0x400], 0, 0x400);
                        pingEvents.RemoteEndPoint = new IPEndPoint(0, 0); // Jede IP
                        ManualResetEvent received = new ManualResetEvent(false);
                        pingEvents.Completed += delegate { received.Set(); };
                        bool pending = socket.ReceiveFromAsync(pingEvents);
                        if (pingEvents.LastOperation == SocketAsyncOperation.ReceiveFrom)
                        {
                            // A pending receive waits up to the receive timeout; no reply within it
                            // ends the sweep.
                            if (pending) received.WaitOne(socket.ReceiveTimeout);
                            // A receive that times out leaves BytesTransferred at 0, which ends
                            // the collection phase.
                            if (pingEvents.BytesTransferred == 0)
                                break;
                            // Only 60-byte datagrams are parsed: a 20-byte IPv4 header without
                            // options, an 8-byte ICMP header and the 32-byte payload sent above.
                            if (pingEvents.BytesTransferred == 60)
                            {
                                byte[] Buffer = pingEvents.Buffer;
                                int iptr = 0;
                                // The header is checked field by field: version and length byte
                                // 0x45, type of service 0, total length read big-endian into
                                // messagesize, identification and the flags byte skipped, fragment
                                // offset byte 0, TTL skipped, protocol 1 for ICMP, and header
                                // checksum skipped.
                                if (Buffer[iptr++] == 0x45) // IPv4, 20 Byte
                                if (Buffer[iptr++] == 0x00) // Type of Service
                                {
                                    ushort messagesize = (ushort)(Buffer[iptr++] << 8 | Buffer[iptr++]);
                                    iptr++; iptr++;
                                    iptr++;
                                    if (Buffer[iptr++] == 0x00)
                                    {
                                        iptr++;
                                        if (Buffer[iptr++] == 0x01) // ICMP
                                        {
                                            iptr++; iptr++;
                                            // The source address at offset 12 and the destination
                                            // at offset 16 are read in wire byte order, the layout
                                            // that new IPAddress(long) expects on a little-endian
                                            // machine.
                                            IPAddress reply_for_ip = new IPAddress(BitConverter.ToUInt32(Buffer, iptr));
                                            iptr += 4;
                                            IPAddress reply_from_ip = new IPAddress(BitConverter.ToUInt32(Buffer, iptr));
                                            iptr += 4;
                                            // Repeated answers from the six rounds are skipped
                                            // before the ICMP part is parsed.
                                            if (existingIPs.Contains(reply_for_ip) == false)
                                            {
                                                // The ICMP part runs from offset 20 to the total
                                                // length; for a 60-byte packet that is 40 bytes.
                                                Tools.ByteList newb = new Tools.ByteList(new Tools.ByteList(Buffer).GetRange(iptr, messagesize - iptr).ToArray());
                                                iptr = 0;
                                                // Accepted only as an echo reply, type 0 and code 0,
                                                // with identifier 0x0001 and the payload text sent
                                                // above. The sequence number is not checked, so a
                                                // reply to any of the six rounds counts.
                                                if (newb[iptr++] == 0x00) // ICMP Pingreply
                                                if (newb[iptr++] == 0x00)
                                                {
                                                    // Read low byte first to match the order
                                                    // CalcChecksum produces; CalcChecksum(newb) below
                                                    // recomputes it with the checksum field zeroed.
                                                    ushort checksum = (ushort)(newb[iptr++] | newb[iptr++] << 8);
                                                    if (newb[iptr++] == 0x00)
                                                    if (newb[iptr++] == 0x01)
                                                    {
                                                        iptr++; iptr++;
                                                        if ((new ASCIIEncoding()).GetString(newb.ToArray(), iptr, 32).Equals("NetPingClassForFastHostDetection"))
                                                        {
                                                            if (CalcChecksum(newb) == checksum)
                                                            {
                                                                if (existingIPs.Contains(reply_for_ip) == false)
                                                                {
                                                                    existingIPs.Add(reply_for_ip);
                                                                }
                                                            }
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                catch (SocketException)
                {
                }
                // Closed after the receive loop ends, whether by timeout or by SocketException.
                socket.Close();
            }

            // Sorted with Compare; then the machine's own adapter addresses are removed so that
            // only other hosts are returned.
            existingIPs.Sort(Compare);
            foreach (NetworkAdapterInfo.NetworkAdapter value in NetworkAdapterInfo.GetInterfaces())
            {
                if (existingIPs.Contains(value.IP))
                    existingIPs.Remove(value.IP);
            }
            return existingIPs.ToArray();
        }

        // Crypt
        static ushort CalcChecksum(List<Byte> data)
        {
            return CalcChecksum(data.ToArray());
        }
        static ushort CalcChecksum(Tools.ByteList data)
        {
            return CalcChecksum(data.ToArray());
        }
        /// <summary>
        /// Internet checksum: 16-bit words are summed as BitConverter reads them, an odd trailing
        /// byte is added alone, carries above 16 bits are folded back twice, and the result is
        /// complemented. Bytes 2 and 3 of the given array are zeroed first, so an existing checksum
        /// field is left out of the sum. Inputs shorter than 4 bytes give 0.
        /// </summary>
        static ushort CalcChecksum(byte[] data)
        {
            if (data.Length < 4)
                return 0;
            data[2] = 0;
            data[3] = 0;
            int i = 0;
            int j;
            for (j = 0; j < data.Length - 1; j +=2)
                i += BitConverter.ToUInt16(data, j);
            // With an odd length, j stops at the last index and that single byte is added; for 40
            // bytes j ends at 40 and nothing is added.
            if (j != data.Length)
                i += data[j];
            // The first fold can itself carry: 0x1FFFF folds to 0x10000, and the second step makes
            // it 0x10001, whose low 16 bits are then complemented.
            i = (i >> 16) + (i & 0xFFFF);
            i += (i >> 16);
            return (ushort)~i;
        }

        // Netzwerkadapter
        public class NetworkAdapterInfo
        {
            // Datendefinitionen laut MSDN
            private const int MAX_ADAPTER_ADDRESS_LENGTH = 8;
            private const int ERROR_BUFFER_OVERFLOW = 111;
            private const int MAX_ADAPTER_DESCRIPTION_LENGTH = 128;
            private const int MAX_ADAPTER_NAME_LENGTH = 256;
            private const int MIB_IF_TYPE_OTHER = 1;
            private const int MIB_IF_TYPE_ETHERNET = 6;
            private const int MIB_IF_TYPE_TOKENRING = 9;
            private const int MIB_IF_TYPE_FDDI = 15;
            private const int MIB_IF_TYPE_PPP = 23;
            private const int MIB_IF_TYPE_LOOPBACK = 24;
            private const int MIB_IF_TYPE_SLIP = 28;
            private const int IF_TYPE_IEEE80211 = 71;

            /* from Iphler.h */
            [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
            private struct IP_ADAPTER_INFO
            {
                /// <summary>
                /// Field order and sizes follow IP_ADAPTER_INFO from the IP Helper API so that
                /// Marshal.PtrToStructure can read each node; Next points to the following adapter
                /// and is zero at the end of the list.
                /// </summary>
                public IntPtr Next;
                public Int32 ComboIndex;
                [MarshalAs(UnmanagedType.ByValTStr, SizeConst = MAX_ADAPTER_NAME_LENGTH + 4)]
                public string AdapterName;
                [MarshalAs(UnmanagedType.ByValTStr, SizeConst = MAX_ADAPTER_DESCRIPTION_LENGTH + 4)]
                public string AdapterDescription;
                public UInt32 AddressLength;
                [MarshalAs(UnmanagedType.ByValArray, SizeConst = MAX_ADAPTER_ADDRESS_LENGTH)]
                public byte[] Address;
                public Int32 Index;
                public UInt32 Type;
                public UInt32 DhcpEnabled;
                public IntPtr CurrentIpAddress;
                public IP_ADDR_String IpAddressList;
                public IP_ADDR_String GatewayList;
                public IP_ADDR_String DhcpServer;
                public bool HaveWins;
                public IP_ADDR_String PrimaryWinsServer;
                public IP_ADDR_String SecondaryWinsServer;
                public Int32 LeaseObtained;
                public Int32 LeaseExpires;
            }

            [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
            private struct IP_ADDR_String
            {
                /// <summary>
                /// Address list node. Next links further addresses, but GetInterfaces and
                /// GetAdapters read only this first embedded entry.
                /// </summary>
                public IntPtr Next;
                public IP_ADDRESS_String IpAddress;
                public IP_ADDRESS_String IpMask;
                public Int32 Context;
            }

            [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
            private struct IP_ADDRESS_String
            {
                /// <summary>
                /// Dotted IPv4 text in a fixed 16-character field.
                /// </summary>
                [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 16)]
                public string Address;
            }

            // Class Netzwerkadapter
            public class NetworkAdapter
            {
                // NetAdapter Werte
                public IPAddress IP;
                /// <summary>
                /// Filled by GetInterfaces; DHCP_Server and the lease times are set only when DHCP
                /// is enabled, and otherwise the lease times keep their default DateTime value.
                /// </summary>
                public IPAddress SubnetMask;
                public IPAddress DefaultGateway;
                public string MAC;
                public string Name;
                public string Description;
                public bool DHCP;
                public IPAddress DHCP_Server;
                public DateTime DHCP_LeaseObtained;     // Obtained & Expires
                public DateTime DHCP_LeaseExpires;
            }

            // Liste der Netzwerkadapter
            public class NetworkAdapterCollection : List<NetworkAdapter>
            {
                // Get IP-Info
                public NetworkAdapter this[IPAddress ip]
                {
                    get
                    {
                        foreach (NetworkAdapter value in this)
                        {
                            if (value.IP.Equals(ip))
                                return value;
                        }
                        foreach (NetworkAdapter value in this)
                        {
                            if ((value.IP.Address & value.SubnetMask.Address) == (ip.Address & value.SubnetMask.Address))
                                return value;
                        }
                        return null;
                    }
                }
            }

            /// <summary>
            /// Returns the local Ethernet and wireless adapters that have a nonzero IPv4 address
            /// and mask, taking only each adapter's first address. The buffer first holds one
            /// structure; on ERROR_BUFFER_OVERFLOW, GetAdaptersInfo has written the needed size
            /// into iBuflen, so the buffer grows once and the call is repeated. Any other nonzero
            /// result frees the buffer and throws InvalidOperationException.
            /// </summary>
            public static NetworkAdapterCollection GetInterfaces()
            {
                NetworkAdapterCollection ac = new NetworkAdapterCollection();

                // GetAdaptersInfo retrieves adapter information for the local computer. 
                Int64 iBuflen = Marshal.SizeOf(typeof(IP_ADAPTER_INFO));
                IntPtr pIpAdapterInfo = Marshal.AllocHGlobal(new IntPtr(iBuflen));
                
                int lRet=GetAdaptersInfo(pIpAdapterInfo, ref iBuflen);
                
                if (lRet == ERROR_BUFFER_OVERFLOW)
                {
                    pIpAdapterInfo = Marshal.ReAllocHGlobal(pIpAdapterInfo, new IntPtr(iBuflen));
                    lRet = GetAdaptersInfo(pIpAdapterInfo, ref iBuflen);
                }
                if (lRet == 0)
                {
                    IntPtr next = pIpAdapterInfo;
                    do
                    {
                        IP_ADAPTER_INFO pAdapterInfo = (IP_ADAPTER_INFO)Marshal.PtrToStructure(next, typeof(IP_ADAPTER_INFO));

                        // Only types 6 and 71 are kept, so loopback, PPP and other adapters never
                        // reach DoSearch's sweep.
                        if (pAdapterInfo.Type == MIB_IF_TYPE_ETHERNET || 
                            pAdapterInfo.Type == IF_TYPE_IEEE80211)
                        {
                            // A parse failure, such as an unparsable address string, skips only
                            // this adapter.
                            try
                            {
                                NetworkAdapter value = new NetworkAdapter();
                                value.IP = IPAddress.Parse(pAdapterInfo.IpAddressList.IpAddress.Address);
                                value.SubnetMask = IPAddress.Parse(pAdapterInfo.IpAddressList.IpMask.Address);
                                value.DefaultGateway = IPAddress.Parse(pAdapterInfo.GatewayList.IpAddress.Address);
                                if (IP2UInt64(value.IP) != 0 && IP2UInt64(value.SubnetMask) != 0)
                                {
                                    value.DHCP = (pAdapterInfo.DhcpEnabled == 1);
                                    if (value.DHCP)
                                    {
                                        value.DHCP_Server = IPAddress.Parse(pAdapterInfo.DhcpServer.IpAddress.Address);
                                        // Lease times arrive as seconds since the Unix epoch and
                                        // are converted to local time.
                                        value.DHCP_LeaseObtained = new System.DateTime(1970, 1, 1).AddSeconds(pAdapterInfo.LeaseObtained).ToLocalTime();
                                        value.DHCP_LeaseExpires = new System.DateTime(1970, 1, 1).AddSeconds(pAdapterInfo.LeaseExpires).ToLocalTime();
                                    }
                                    else
                                        value.DHCP_Server = null;
                                    // Keeps the first 12 hex characters of the 8-byte address
                                    // field, which are the six MAC bytes when each byte gives two
                                    // characters.
                                    value.MAC = Tools.ConvertToHexString(pAdapterInfo.Address).Substring(0, 12);
                                    value.Name = pAdapterInfo.AdapterName;
                                    value.Description = pAdapterInfo.AdapterDescription;
                                    ac.Add(value);
                                }
                            }
                            catch (Exception) { }
                        }
                        // Walks the linked list through Next until it is zero; the nodes lie in
                        // the one buffer, which is freed after the walk.
                        next = pAdapterInfo.Next;
                    } while (next != IntPtr.Zero);
                    Marshal.FreeHGlobal(pIpAdapterInfo);
                }
                else
                {
                    Marshal.FreeHGlobal(pIpAdapterInfo);
                    throw new InvalidOperationException("GetAdaptersInfo failed: " + lRet);
                }
                return ac;
            }
            public static UInt64 IP2UInt64(IPAddress ip)
            {
                if (ip == null)
                    return 0;
                byte[] ip_value = ip.GetAddressBytes();
                UInt64 value = 0;
                for (int i = 0; i < ip_value.Length; i++)
                    value = (value << 8) + ip_value[i];
                return value;
            }

            /// <summary>
            /// Writes every adapter, of any type, to the console, with the same buffer handling and
            /// the same exception as GetInterfaces, and returns nothing.
            /// </summary>
            public static void GetAdapters()
            {
                // GetAdaptersInfo retrieves adapter information for the local computer. 
                Int64 iBuflen = Marshal.SizeOf(typeof(IP_ADAPTER_INFO));
                IntPtr pIpAdapterInfo = Marshal.AllocHGlobal(new IntPtr(iBuflen));
                int lRet = GetAdaptersInfo(pIpAdapterInfo, ref iBuflen);
                if (lRet == ERROR_BUFFER_OVERFLOW)
                {
                    pIpAdapterInfo = Marshal.ReAllocHGlobal(pIpAdapterInfo, new IntPtr(iBuflen));
                    lRet = GetAdaptersInfo(pIpAdapterInfo, ref iBuflen);
                }
                if (lRet == 0)
                {
                    IntPtr next = pIpAdapterInfo;
                    do
                    {
                        IP_ADAPTER_INFO pAdapterInfo = (IP_ADAPTER_INFO)Marshal.PtrToStructure(next, typeof(IP_ADAPTER_INFO));
                        Console.WriteLine("\n");
                        Console.WriteLine("Index: {0}", pAdapterInfo.Index.ToString());
                        string sAdapterType = string.Empty;
                        // Types without a case here, including IF_TYPE_IEEE80211, print as
                        // Other/Unknown.
                        switch ((int)pAdapterInfo.Type)
                        {
                            case MIB_IF_TYPE_ETHERNET:
                                sAdapterType = "Ethernet";
                                break;
                            case MIB_IF_TYPE_TOKENRING:
                                sAdapterType = "Token Ring";
                                break;
                            case MIB_IF_TYPE_FDDI:
                                sAdapterType = "FDDI";
                                break;
                            case MIB_IF_TYPE_PPP:
                                sAdapterType = "PPP";
                                break;
                            case MIB_IF_TYPE_LOOPBACK:
                                sAdapterType = "Loopback";
                                break;
                            case MIB_IF_TYPE_SLIP:
                                sAdapterType = "Slip";
                                break;
                            default:
                                sAdapterType = "Other/Unknown";
                                break;
                        }
                        Console.WriteLine("Adapter Type: {0}", sAdapterType);
                        Console.WriteLine("Name: {0}", pAdapterInfo.AdapterName);
                        Console.WriteLine("Desc: {0}\n", pAdapterInfo.AdapterDescription);
                        Console.WriteLine("DHCP Enabled: {0}", ((pAdapterInfo.DhcpEnabled == 1) ? "Yes" : "No"));
                        if (pAdapterInfo.DhcpEnabled == 1)
                        {
                            Console.WriteLine("DHCP Server : {0}", pAdapterInfo.DhcpServer.IpAddress.Address);
                            System.DateTime SystemStart = new System.DateTime(1970, 1, 1);
                            System.DateTime UTCTime = SystemStart.AddSeconds(pAdapterInfo.LeaseObtained);
                            System.DateTime LocalTime = UTCTime.ToLocalTime();
                            Console.WriteLine("Lease Obtained: {0}", LocalTime.ToString());
                            LocalTime = new System.DateTime(1970, 1, 1).AddSeconds(pAdapterInfo.LeaseExpires).ToLocalTime();
                            Console.WriteLine("Lease Expires : {0}\n", LocalTime.ToString());
                        }
                        Console.WriteLine("IP Address     : {0}", pAdapterInfo.IpAddressList.IpAddress.Address);
                        Console.WriteLine("Subnet Mask    : {0}", pAdapterInfo.IpAddressList.IpMask.Address);
                        Console.WriteLine("Default Gateway: {0}", pAdapterInfo.GatewayList.IpAddress.Address);
                        string sMACAddress = string.Empty;
                        // Joins all but the last MAC byte with dashes and appends the last without
                        // one, giving for example 00-11-22-33-44-55.
                        for (int i = 0; i < pAdapterInfo.AddressLength - 1; i++)
                        {
                            sMACAddress += string.Format("{0:X2}-", pAdapterInfo.Address[i]);
                        }
                        Console.WriteLine("MAC Address    : {0}{1:X2}\n", sMACAddress, pAdapterInfo.Address[pAdapterInfo.AddressLength - 1]);
                        Console.WriteLine("Has WINS: {0}", pAdapterInfo.HaveWins ? "Yes" : "No");
                        if (pAdapterInfo.HaveWins)
                        {
                            Console.WriteLine("Primary WINS Server  : {0}", pAdapterInfo.PrimaryWinsServer.IpAddress.Address);
                            Console.WriteLine("Secondary WINS Server: {0}", pAdapterInfo.SecondaryWinsServer.IpAddress.Address);
                        }
                        next = pAdapterInfo.Next;
                    } while (next != IntPtr.Zero);
                    Marshal.FreeHGlobal(pIpAdapterInfo);
                }
                else
                {
                    Marshal.FreeHGlobal(pIpAdapterInfo);
                    throw new InvalidOperationException("GetAdaptersInfo failed: " + lRet);
                }
            }
        }
    }
}

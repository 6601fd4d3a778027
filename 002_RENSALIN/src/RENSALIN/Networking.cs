/*
 * Finds hosts on the local IPv4 networks and reads details about them and about this machine's own
 * adapters. FloodPing sends hand-built ICMP echo requests over a raw socket to every host address
 * of one network and collects the senders of matching replies. SearchDevices instead starts one
 * thread per host address of every adapter, pings with Ping, resolves each responder's MAC through
 * SendARP, then asks it for a name over udpSocket or SNMP depending on its MAC prefix. Replies
 * arrive on socket events that update the shared found list, which is guarded by a lock.
 * NetworkAdapterInfo reads the adapter list from GetAdaptersInfo, which supplies SearchDevices'
 * address ranges and the local addresses FloodPing drops.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Net;
using System.Net.Sockets;
using System.Net.NetworkInformation;
using System.Runtime.InteropServices;
using System.Threading;
namespace RENSALIN
{
    /// <summary>
    /// Static helpers for IPv4 host discovery; only the nested SearchDevices keeps state between
    /// calls.
    /// </summary>
    public class Networking
    {
        // The GetAdaptersInfo function retrieves adapter information for the local computer.
        // DWORD GetAdaptersInfo(

        // PIP_ADAPTER_INFO pAdapterInfo,  // adapter information structure buffer
        // PULONG pOutBufLen  // pointer to the size of buffer returned
        // );
        [DllImport("iphlpapi.dll", ExactSpelling = true)]
        private static extern int GetAdaptersInfo(IntPtr pAdapterInfo, ref Int64 pBufOutLen);

        /// <summary>
        /// SendARP resolves DestIP to a hardware address and writes the bytes into pMacAddr;
        /// PhyAddrLen goes in as the buffer size and comes back as the count written. Both
        /// addresses are 32-bit values in network byte order, and a SrcIP of 0 lets the system pick
        /// the interface.
        /// </summary>
        [DllImport("iphlpapi.dll")]
        private extern static int SendARP(Int32 DestIP, Int32 SrcIP, [Out] out Int64 pMacAddr, ref Int32 PhyAddrLen);

        public static bool IsNullOrEmpty(IPAddress ip)
        {
            if (ip != null)
            {
                foreach (byte b in ip.GetAddressBytes())
                    if (b != 0) return false;
            }
            return true;
        }

        public static int Compare(IPAddress x, IPAddress y)
        {
            if (x == null && y == null) return 0;
            if (y == null) return 1;
            if (x == null) return -1;
            byte[] ipx = x.GetAddressBytes();
            byte[] ipy = y.GetAddressBytes();
            if (ipx.Length != ipy.Length) return ipx.Length - ipy.Length;
            for (int i = 0; i < ipx.Length; i++)
                if (ipx[i] != ipy[i])
                    return ipx[i] - ipy[i];
            return 0;
        }

        /// <summary>
        /// Passes no local address, so the system picks the interface for the ARP request.
        /// </summary>
        public static Int64 GetRemoteMAC(IPAddress remoteIP)
        {
            return GetRemoteMAC(null, remoteIP);
        }
        /// <summary>
        /// Returns the MAC as a 48-bit number with the first MAC byte highest, or 0 when an
        /// exception is thrown, as IPAddress.Address does for IPv6. Callers treat 0 as no answer.
        /// </summary>
        public static Int64 GetRemoteMAC(IPAddress localIP, IPAddress remoteIP)
        {
            try
            {
                Int64 mac;
                int len = 6;
                if (localIP == null)
                    SendARP((int)remoteIP.Address, 0, out mac, ref len);
                else
                    SendARP((int)remoteIP.Address, (int)localIP.Address, out mac, ref len);
                // SendARP writes the six MAC bytes aa bb cc dd ee ff to the start of mac, which on
                // a little-endian host reads as 0x0000FFEEDDCCBBAA. HostToNetworkOrder reverses
                // that to 0xAABBCCDDEEFF0000, the unsigned shift by 16 gives 0x0000AABBCCDDEEFF,
                // and the mask keeps those 48 bits.
                return (Int64)(((ulong)IPAddress.HostToNetworkOrder(mac)) >> 16) & 0xffffFFFFffff;
            }
            catch (Exception)
            {
                return 0;
            }
        }
        /// <summary>
        /// Sweeps one IPv4 network, given as network address and prefix length, with raw ICMP echo
        /// requests. It then reads replies until the socket goes quiet and returns the repliers
        /// sorted, minus this machine's own adapter addresses. If the raw socket can't be created,
        /// the error text goes to the console and nothing is sent or read.
        /// </summary>
        public static IPAddress[] FloodPing(IPAddress network, ushort maskbits)
        {
            List<IPAddress> ipaddresses = new List<IPAddress>();

            Socket icmpScan = null;
            try
            {
                icmpScan = new Socket(AddressFamily.InterNetwork, SocketType.Raw, ProtocolType.Icmp);
            }
            catch (SocketException e)
            {
                Console.WriteLine(e.Message);
            }

            if (icmpScan != null)
            {
                // ReceiveTimeout is also the Monitor.Wait limit in the read loop below, so it sets
                // how long the sweep keeps listening after the last reply.
                icmpScan.SendTimeout = 200;
                icmpScan.ReceiveTimeout = 200;
                // Random.Next's upper bound is exclusive, so rnd is 51 to 247 and the six rounds
                // use sequence numbers rnd to rnd + 5.
                int rnd = new Random().Next(51, 248);
                uint net = (uint)IPAddress.HostToNetworkOrder(Tools.IP2Int32(network));
                // Number of addresses in the network: maskbits 24 gives 256, 30 gives 4. For 31 or
                // 32 the send loop below never runs. For 0 the value 2^32 doesn't fit in uint, and
                // Convert.ToUInt32 throws OverflowException.
                uint ipcount = Convert.ToUInt32(Math.Pow(2, (32 - maskbits)));
                for (int identsend = rnd; identsend <= rnd + 5; identsend++)
                {
                    // ICMP echo request header: type 8, code 0, two checksum bytes filled in
                    // below, identifier 0x0001, then the round's sequence number, high byte first.
                    // The 32-character marker text follows as payload and is checked again on each
                    // reply.
                    Tools.ByteList PingBuffer = new Tools.ByteList(new byte[] { 8, 0, 0, 0, 0, 1, 
                    (byte)(identsend >> 8), (byte)(identsend), });
                    PingBuffer.AddRange("NetPingClassForFastHostDetection");
                    // The checksum is a host-order ushort summed from little-endian words, so its
                    // low byte is stored first. For a bare header 8 0 0 0 0 1 0 60 the sum is
                    // 0x0008 + 0x0100 + 0x3C00 = 0x3D08, whose complement 0xC2F7 goes in as F7
                    // then C2.
                    int checksum = CalcChecksum(PingBuffer);
                    PingBuffer[2] = (byte)(checksum & 0xff);
                    PingBuffer[3] = (byte)((checksum >> 8) & 0xff);
                    for (uint cnt = 1; cnt < ipcount - 1; cnt++)
                    {
                        try
                        {
                            SocketAsyncEventArgs saea = new SocketAsyncEventArgs();
                            // cnt is turned to network order so it lands in the host bits of net,
                            // which holds the network address in that order too.
                            // Counting runs from 1 to ipcount - 2, which skips the network and
                            // broadcast addresses. For maskbits 24, ipcount is 256 and the range
                            // is 1 to 254.
                            saea.RemoteEndPoint = new IPEndPoint((uint)((int)net | IPAddress.HostToNetworkOrder((int)cnt)), 0);

                            saea.SocketFlags = SocketFlags.None;
                            saea.SetBuffer(PingBuffer.ToArray(), 0, PingBuffer.Count);
                            // The event args are released once the send is done.
                            saea.Completed += (sender, e) => e.Dispose();
                            // SendToAsync returns false when the send finished at once; Completed
                            // is then not raised, so the args are disposed here instead.
                            if (!icmpScan.SendToAsync(saea))
                                saea.Dispose();
                        }
                        catch (SocketException) { continue; }
                    }
                }

                // Replies are read until the socket stays quiet. An accepted reply is a 60-byte
                // datagram: a 20-byte IPv4 header, an 8-byte ICMP header and the 32-character
                // marker.
                try
                {
                    // A pending read is waited for up to ReceiveTimeout. This loop ends only when a
                    // read returns 0 bytes (none came in that time) or a SocketException is thrown.
                    SocketAsyncEventArgs saea = null;
                    while (true)
                    {
                        // The last read's event args are done with.
                        if (saea != null)
                            saea.Dispose();
                        saea = new SocketAsyncEventArgs();
                        saea.SetBuffer(new byte[1024], 0, 1024);
                        // ReceiveFromAsync needs a RemoteEndPoint of the right family to fill with
                        // the sender; this any-address endpoint only serves as that slot.
                        saea.RemoteEndPoint = new IPEndPoint(0, 0);
                        saea.Completed += (sender, e) => { lock (e) Monitor.Pulse(e); };
                        // The lock is taken before the receive starts. Completed must take the
                        // same lock to pulse, so it can't pulse before Wait begins, and Wait
                        // releases the lock while it waits. When ReceiveFromAsync returns false
                        // the data is already there and no wait is done.
                        lock (saea)
                            if (icmpScan.ReceiveFromAsync(saea))
                                Monitor.Wait(saea, icmpScan.ReceiveTimeout);
                        if (saea.LastOperation == SocketAsyncOperation.ReceiveFrom)
                        {
                            Thread.Sleep(10);
                            if (saea.BytesTransferred == 0) break;
                            // Only 60-byte datagrams are parsed; a datagram of any other size is
                            // passed over and the loop goes on.
                            if (saea.BytesTransferred == 60)
                            {
                                byte[] data = saea.Buffer;
                                int index = 0;
                                // Byte 0x45 means IPv4 with a 20-byte header, so the ICMP message
                                // starts at offset 20. Byte 1, the service type, must be 0.
                                if (data[index++] != 0x45) continue;
                                if (data[index++] != 0) continue;
                                // Total length, high byte first, used below to cut the ICMP
                                // message out of the buffer.
                                ushort len = (ushort)(data[index++] << 8 | data[index++]);
                                // Bytes 4 to 6 are skipped; byte 7, the low fragment-offset byte,
                                // must be 0.
                                index++;
                                index++;
                                index++;
                                if (data[index++] != 0) continue;
                                // TTL at byte 8 is skipped, and the protocol at byte 9 must be 1,
                                // ICMP. The header checksum at bytes 10 and 11 is skipped.
                                index++;
                                if (data[index++] != 1) continue;
                                index++;
                                index++;
                                // Source address from bytes 12 to 15. ToUInt32 reads them
                                // little-endian, and the IPAddress long constructor takes the
                                // first octet from the low byte, so on a little-endian host the
                                // octets keep their order.
                                IPAddress sip = new IPAddress(BitConverter.ToUInt32(data, index)); index += 4;
                                IPAddress dip = new IPAddress(BitConverter.ToUInt32(data, index));
                                index += 4;
                                // A host already listed is skipped, so the six rounds give at most
                                // one entry per host.
                                if (ipaddresses.Contains(sip)) continue;

                                // Cuts out the ICMP part from offset 20 up to the total length: 40
                                // bytes for a 60-byte datagram.
                                Tools.ByteList ICMP_MSG = new Tools.ByteList(new Tools.ByteList(data).GetRange(index, len - index).ToArray());
                                index = 0;
                                // Type 0 and code 0 mark an echo reply.
                                if (ICMP_MSG[index++] != 0) continue;
                                if (ICMP_MSG[index++] != 0) continue;
                                // The checksum is read low byte first, the same order it was
                                // stored in when sending, so it compares directly with
                                // CalcChecksum's result.
                                ushort cscheck = (ushort)(ICMP_MSG[index++] | (ICMP_MSG[index++] << 8));
                                // Identifier must be 0x0001 as sent. The sequence number at bytes
                                // 6 and 7 is skipped, so a reply to any of the six rounds is
                                // accepted.
                                if (ICMP_MSG[index++] != 0) continue;
                                if (ICMP_MSG[index++] != 1) continue;
                                index++;
                                index++;

                                // The payload starts at offset 8 and must be exactly the marker
                                // sent.
                                if (new ASCIIEncoding().GetString(ICMP_MSG.ToArray(), index, 32) != "NetPingClassForFastHostDetection")
                                {
                                    continue;
                                }

                                // CalcChecksum zeroes the checksum bytes of the array it sums, so
                                // the sum is taken the same way as on the sending side.
                                if (CalcChecksum(ICMP_MSG) != cscheck) continue;
                                if (!ipaddresses.Contains(sip))
                                    ipaddresses.Add(sip);
                            }
                        }
                    }
                    // Reached only through the break on an empty read; a SocketException skips it
                    // and goes straight to the catch.
                    saea.Dispose();
                }
                catch (SocketException) { }
                icmpScan.Close();
            }
            //Clean up ip addresses
            ipaddresses.Sort(Compare);
            // The sweep also reaches this machine's own addresses, so addresses of its Ethernet
            // and wireless adapters are removed. If GetInterfaces can't read the adapter list, it
            // throws InvalidOperationException, and that exception leaves this method.
            foreach (NetworkAdapterInfo.NetworkAdapter a in NetworkAdapterInfo.GetInterfaces())
            {
                if (ipaddresses.Contains(a.IP))
                    ipaddresses.Remove(a.IP);
            }
            return ipaddresses.ToArray();
        }
        private static ushort CalcChecksum(List<byte> data) { return CalcChecksum(data.ToArray()); }
        private static ushort CalcChecksum(Tools.ByteList data) { return CalcChecksum(data.ToArray()); }
        /// <summary>
        /// Internet checksum: 16-bit words are added as BitConverter reads them in host order, and
        /// a trailing odd byte is added as a low byte. Carries are folded and the sum is
        /// complemented. Bytes 2 and 3 of the given array are zeroed first, so a stored checksum
        /// never counts itself; arrays under 4 bytes give 0.
        /// </summary>
        private static ushort CalcChecksum(byte[] data)
        {
            if (data.Length < 4) return 0;

            data[2] = 0;
            data[3] = 0;
            int chksm = 0;
            int i = 0;

            for (; i < data.Length - 1; i += 2)
                chksm += BitConverter.ToUInt16(data, i);

            if (i != data.Length)
                chksm += data[i];

            // Folding example: 0x1FFFE becomes 0x0001 + 0xFFFE = 0xFFFF. The second step adds any
            // carry this first fold produces.
            chksm = ((chksm >> 16) + (chksm & 0xffff));
            chksm += (chksm >> 16);
            return (ushort)~chksm;
        }

        /// <summary>
        /// Finds hosts on every local adapter's network and classes them by their answers. Results
        /// persist between DoSearch calls, so each call can mark hosts as new or gone.
        /// </summary>
        public class SearchDevices
        {
            /// <summary>
            /// Created once by DoSearch. Their OnReceive handlers fill in the class and name of
            /// entries in _found.
            /// </summary>
            udpSocket _us;
            snmpSocket _ss;
            /// <summary>
            /// Guards _found: ping threads add to it, and the receive handlers and DoSearch read
            /// it.
            /// </summary>
            private object lockObject = new Object();
            /// <summary>
            /// Hosts of the current search; _foundBefore holds the previous call's result for
            /// comparison.
            /// </summary>
            List<IP_Info> _found;
            List<IP_Info> _foundBefore;
            /// <summary>
            /// SNMP GetNext request, built by each DoSearch and sent to every responder whose MAC
            /// prefix doesn't match.
            /// </summary>
            byte[] _snmpRequest;
            /// <summary>
            /// Blocks until every ping thread has ended and every RENSALIN-class host has a name,
            /// or until about ten seconds of 10 ms polls pass. It returns this search's hosts plus
            /// the previous call's hosts that didn't answer, sorted by IP.
            /// </summary>
            public IP_Info[] DoSearch()
            {
                if (_found == null) _found = new List<IP_Info>();
                if (_us == null)
                {
                    _us = new udpSocket();
                    _us.OnReceive += _us_OnReceive;
                }
                if (_ss == null)
                {
                    _ss = new snmpSocket();
                    _ss.OnReceive += _ss_OnReceive;
                }

                // The last result is copied before _found is cleared, so it can be compared with the
                // new scan below.
                lock (lockObject)
                {
                    _foundBefore = new List<IP_Info>(_found.ToArray());
                    _found.Clear();
                }
                // GetNext returns the first object after each OID, so these prefixes without
                // instance numbers each get the first instance under them.
                _snmpRequest = new SNMPMessage(ASN_PDU.SNMP_GetNextRequest, new string[] { "1.3.6.1.2.1.43.10.2.1.4", "1.3.6.1.2.1.1.1", "1.3.6.1.2.1.43.5.1.1.16" }).Binary;
                NetworkAdapterInfo.NetworkAdapterCollection c = NetworkAdapterInfo.GetInterfaces();
                List<Thread> th = new List<Thread>();
                // Start time for the per-reply log line in PingThread.
                dtStart=DateTime.Now;
                foreach (NetworkAdapterInfo.NetworkAdapter a in c)
                {
                    // msk2 is -msk - 1, which is ~msk in two's complement: the host-bit mask.
                    int msk = Tools.IP2Int32(a.SubnetMask);
                    int msk2 = -msk - 1;
                    for (int i = (Tools.IP2Int32(a.IP) & msk) + 1; (i & msk2 | msk) + 1 != 0; i++)
                    {
                        // Background threads don't keep the process alive if it ends mid-search.
                        Thread t = new Thread(new ParameterizedThreadStart(PingThread));
                        t.IsBackground = true;
                        th.Add(t);
                        t.Start(i);
                    }
                }
                // 1000 polls of about 10 ms each bound the wait to roughly ten seconds.
                int tick = 1000;
               
                while (tick>0)
                {
                    bool isready = true;
                    foreach (Thread t in th)
                        if (t.IsAlive)
                        {
                            isready = false;
                            break;
                        }
                    // With all threads ended, the wait goes on while any RENSALIN-class host still
                    // has no name, since its hostname reply arrives later on _us.
                    if (isready)
                    {
                        IP_Info[] list;
                        lock (lockObject)
                        {
                            list = _found.ToArray();
                        }
                        foreach (IP_Info info in list)
                            if (info.deviceclass == DeviceClass.RENSALIN)
                                if (info.Name == null || info.Name.Trim().Length == 0)
                                {
                                    isready = false;
                                    break;
                                }
                    }
                    if (isready) break;
                    --tick;
                    Thread.Sleep(10);
                }
                IP_Info[] il;
                lock (lockObject)
                {
                    il = _found.ToArray();
                }
                List<IP_Info> li = new List<IP_Info>(il);
                // An earlier host that is still found clears NewAddedIP on its new entry. One not
                // found is added back with RemovedIP set, so it is returned flagged as gone and
                // also stays in _found for the next call's comparison.
                foreach (IP_Info i in _foundBefore)
                {
                    bool f=false;
                    foreach (IP_Info n in il)
                        if (n.IP.Equals(i.IP)) { n.NewAddedIP = false; f = true; break; }
                    if (!f) { i.RemovedIP = true; i.NewAddedIP = false; lock (lockObject) { _found.Add(i); } }
                }
                lock (lockObject)
                {
                    il = _found.ToArray();
                }
                // Sorted by IP through IP_Info.Compare, nulls first.
                Array.Sort<IP_Info>(il, IP_Info.Compare);
                return il;
            }
            
            DateTime dtStart;
            /// <summary>
            /// Pings one address, passed as a boxed int, up to five times. On the first success it
            /// records the host, reads its MAC and sends it one class or name request.
            /// </summary>
            void PingThread(object uint_ip)
            {
                long ip = Convert.ToInt64(uint_ip);
                IPAddress dest = new IPAddress(new byte[] { (byte)(ip >> 24), (byte)(ip >> 16), (byte)(ip >> 8), (byte)ip });
                try
                {
                    // Each thread pings with its own Ping, which takes one request at a time.
                    using (Ping ping = new Ping())
                    for (int pingcount = 0; pingcount < 5; pingcount++)
                    {
                        // The first two tries wait 1000 ms and the last three 333 ms, with TTL 64
                        // and don't-fragment set.
                        PingReply p = ping.Send(dest, pingcount <= 1 ? 1000 : 333, PingBuffer, new PingOptions(64, true));
                        if (p != null)
                            if (p.Status == IPStatus.Success)
                            {
                                p = null;
                                System.Console.WriteLine(dest + " after " + (DateTime.Now-dtStart).TotalMilliseconds + " ms at "+(pingcount+1)+". try");
                                IP_Info i = new IP_Info();
                                i.IP = dest;
                                // The host is listed before any request goes out, so the reply
                                // handlers, which look it up in _found, can find it.
                                lock (lockObject)
                                {
                                    _found.Add(i);
                                }
                                // Two ARP tries, where 0 counts as no answer; a MAC of 0 ends up
                                // as twelve zeros.
                                Int64 MAC = 0;
                                try { MAC = GetRemoteMAC(dest); } catch { }
                                try { if (MAC == 0) MAC = GetRemoteMAC(dest); } catch { }
                                // X012 pads to 12 upper-case hex digits: 0x001122AABBCC gives
                                // 001122AABBCC.
                                i.MAC = MAC.ToString("X012");
                                // MAC >> 24 leaves the top 24 bits and MAC >> 16 the top 32 bits,
                                // compared with the prefixes in the comment. A match is asked over
                                // _us; any other host gets the SNMP request.
                                if ((MAC >> 24) == 0x50b2 || (MAC >> 16) == 0xacde48fcL) //OUI: 00-50-B2, AC-DE-48-FC
                                {
                                    if (_us != null)
                                        _us.SendPacket(new udpBuffer(i.IP, udpCommand.READ, (byte)0, (byte)1));
                                }
                                else
                                {
                                    if (_ss != null)
                                    {
                                        _ss.SendPacket(i.IP, _snmpRequest);
                                    }
                                }
                                // Stops after the first success. Failed or timed-out tries just go
                                // on, and an exception ends the thread with nothing more recorded.
                                break;
                            }
                    }
                }
                catch { }
            }

            /// <summary>
            /// Payload of SearchDevices' pings, shared by all threads.
            /// </summary>
            static byte[] PingBuffer = Encoding.Default.GetBytes("RENSALIN(R)FastHostDetectionPing");
            
            /// <summary>
            /// A vendor-protocol reply marks the host's class whatever its command. Only a hostname
            /// reply sets the name. The list is walked as a copy taken under the lock, because ping
            /// threads may still be adding to it.
            /// </summary>
            void _us_OnReceive(object sender, udpEventArgs e)
            {
                IP_Info[] snapshot;
                lock (lockObject) snapshot = _found.ToArray();
                foreach (IP_Info i in snapshot)
                {
                    if (i.IP.Equals(e.packetData.ip))
                    {
                        i.deviceclass = DeviceClass.RENSALIN;
                        if (e.packetData.Group != (byte)udpGroup.Rensalin || e.packetData.Command != (byte)udpGroup.Rensalin_Command.Hostname)
                            break;
                        e.Handled = true;
                        i.Name = e.packetData.GetDataString(0);
                        break;
                    }
                }
            }
            /// <summary>
            /// Parses an SNMP reply and ignores it if it reports any error. On the entry with the
            /// sender's IP, an answer under the first OID marks a printer or copier, and answers
            /// under the other two are joined to Name with a space: "" then "A" then "B" gives "A
            /// B".
            /// </summary>
            void _ss_OnReceive(object sender, snmpEventArgs e)
            {
                SNMPMessage m = new SNMPMessage(e.Data);
                if (m.ErrorStatus != ASN_ERROR.noError) return;
                if (m.ErrorIndex != 0) return;
                IP_Info[] snapshot;
                lock (lockObject) snapshot = _found.ToArray();
                foreach (IP_Info i in snapshot)
                {
                    if (i.IP.Equals(e.ip ))
                    {
                        e.Handled = true;
                        foreach (SNMPValue v in m.Values)
                        {
                            if (v.IsAnswer("1.3.6.1.2.1.43.10.2.1.4"))
                                i.deviceclass = DeviceClass.PrinterOrCopier;
                            else if (v.IsAnswer("1.3.6.1.2.1.1.1"))
                                i.Name = i.Name + (i.Name.Length > 0 ? " " : "") + v.Value.Text;
                            else if (v.IsAnswer("1.3.6.1.2.1.43.5.1.1.16"))
                                i.Name = i.Name + (i.Name.Length > 0 ? " " : "") + v.Value.Text;
                        }
                        break;
                    }
                }
            }
            public enum DeviceClass { Other=0, RENSALIN=1, PrinterOrCopier=2, PC=3 };
            /// <summary>
            /// One found host. Its fields are set by the ping thread and the receive handlers
            /// without locking.
            /// </summary>
            public class IP_Info
            {
                public IPAddress IP;
                public string MAC = "";
                public string Name = "";
                /// <summary>
                /// Stays Other (0), the enum default, until a reply sets a class.
                /// </summary>
                public DeviceClass deviceclass;
                public bool RemovedIP = false;
                /// <summary>
                /// Stays true until a DoSearch finds the IP in the previous result too.
                /// </summary>
                public bool NewAddedIP = true;
                public static int Compare(IP_Info x, IP_Info y)
                {
                    if (x == null && y == null) return 0;
                    if (y == null) return 1;
                    if (x == null) return -1;
                    return Networking.Compare(x.IP, y.IP);

                }
                /// <summary>
                /// Returns '!' for new, '?' for gone and a blank for found again. NewAddedIP is
                /// checked first, and a gone entry has it cleared.
                /// </summary>
                public char FoundStatus { get { if (NewAddedIP) return '!'; if (RemovedIP) return '?'; return ' '; } }
            }
        }

        /// <summary>
        /// Reads the local adapters through GetAdaptersInfo and marshals its native linked list
        /// into managed structs.
        /// </summary>
        public class NetworkAdapterInfo
        {
            /// <summary>
            /// First IPv4 address, mask and gateway of one adapter, plus DHCP details when DHCP is
            /// on; otherwise the lease times stay DateTime.MinValue.
            /// </summary>
            public class NetworkAdapter
            {
                public IPAddress IP = null;
                public IPAddress SubnetMask = null;
                public IPAddress DefaultGateway = null;
                public string MAC;
                public string Name = null;
                public string Description = null;
                public bool DHCP = false;
                public IPAddress DHCP_Server=null;
                public DateTime DHCP_LeaseObtained = DateTime.MinValue;
                public DateTime DHCP_LeaseExpires = DateTime.MinValue;
            }
            public class NetworkAdapterCollection : List<NetworkAdapter>
            {
                public NetworkAdapter this[IPAddress ip]
                {
                    get
                    {
                        foreach (NetworkAdapter na in this)
                            if (na.IP.Equals(ip)) return na;
                        foreach (NetworkAdapter na in this)
                            if ((na.IP.Address & na.SubnetMask.Address) == (ip.Address & na.SubnetMask.Address)) return na;
                        return null;
                    }
                }
            }

            /// <summary>
            /// Returns the Ethernet and IEEE 802.11 adapters with a non-zero IP and mask; others,
            /// and any whose strings fail to parse, are left out. Throws InvalidOperationException
            /// with the error code if GetAdaptersInfo fails.
            /// </summary>
            public static NetworkAdapterCollection GetInterfaces()
            {
                NetworkAdapterCollection na = new NetworkAdapterCollection();
                // The number of bytes needed.
                Int64 structSize = Marshal.SizeOf(typeof(IP_ADAPTER_INFO));
                IntPtr pArray = Marshal.AllocHGlobal(new IntPtr(structSize));
                // The first call is sized for one adapter. With more, it fails with
                // ERROR_BUFFER_OVERFLOW and sets structSize to the needed byte count, which the
                // retry below uses.
                int ret = GetAdaptersInfo(pArray, ref structSize);

                if (ret == ERROR_BUFFER_OVERFLOW)
                {
                    // Allocate enough memory 
                    // and call GetAdaptersInfo again.
                    pArray = Marshal.ReAllocHGlobal(pArray,
                                                 new IntPtr(structSize));
                    ret = GetAdaptersInfo(pArray, ref structSize);
                }

                if (ret == 0)
                {
                    // Call Succeeded
                    IntPtr pEntry = pArray;
                    // Next points to the following entry inside the same buffer, so the whole list
                    // is read before the buffer is freed.
                    do
                    {

                        IP_ADAPTER_INFO adapterInfo;

                        // Copy the pointer into the 
                        // structure.

                        adapterInfo = (IP_ADAPTER_INFO)Marshal.PtrToStructure(pEntry, typeof(IP_ADAPTER_INFO));
                        if (adapterInfo.Type == MIB_IF_TYPE_ETHERNET || adapterInfo.Type == IF_TYPE_IEEE80211)
                        {
                            try
                            {
                                NetworkAdapter ne = new NetworkAdapter();
                                // Only the head of each address list is read, so an adapter with
                                // several IPs yields its first.
                                ne.IP = IPAddress.Parse(adapterInfo.IpAddressList.IpAddress.Address);
                                ne.SubnetMask = IPAddress.Parse(adapterInfo.IpAddressList.IpMask.Address);
                                ne.DefaultGateway = IPAddress.Parse(adapterInfo.GatewayList.IpAddress.Address);
                                if (IP2UInt64(ne.IP) != 0 && IP2UInt64(ne.SubnetMask) != 0)
                                {
                                    ne.DHCP = adapterInfo.DhcpEnabled == 1;
                                    if (ne.DHCP)
                                    {
                                        ne.DHCP_Server = IPAddress.Parse(adapterInfo.DhcpServer.IpAddress.Address);
                                        // Lease times are seconds since the Unix epoch, turned
                                        // into local time.
                                        ne.DHCP_LeaseObtained = new System.DateTime(1970, 1, 1).AddSeconds(adapterInfo.LeaseObtained).ToLocalTime();
                                        ne.DHCP_LeaseExpires = new System.DateTime(1970, 1, 1).AddSeconds(adapterInfo.LeaseExpires).ToLocalTime();
                                    }
                                    else
                                        ne.DHCP_Server = null;
                                    // Keeps the first 12 characters of the hex text of the 8-byte
                                    // address buffer.
                                    ne.MAC = Tools.ConvertToHexString(adapterInfo.Address).Substring(0, 12);
                                    ne.Name = adapterInfo.AdapterName;
                                    ne.Description = adapterInfo.AdapterDescription;
                                    na.Add(ne);
                                }
                            }
                            catch (Exception) { }
                        }
                        // Copy the next pointer.
                        pEntry = adapterInfo.Next;

                    } while (pEntry != System.IntPtr.Zero);

                    Marshal.FreeHGlobal(pArray);
                }
                else
                {
                    Marshal.FreeHGlobal(pArray);
                    throw new InvalidOperationException(
                                           "GetAdaptersInfo failed: " + ret);
                }
                return na;
            }

            public static UInt64 IP2UInt64(IPAddress ip)
            {
                if (ip == null) return 0;
                byte[] b = ip.GetAddressBytes();
                UInt64 x = 0;
                for (int i = 0; i < b.Length; i++)
                {
                    x = (x << 8) + b[i];
                }
                return x;
            }
            /// <summary>
            /// Writes every adapter GetAdaptersInfo returns to the console, whatever its type, with
            /// the same buffer sizing and list walk as GetInterfaces.
            /// </summary>
            public static void GetAdapters()
            {

                // The number of bytes needed.
                Int64 structSize = Marshal.SizeOf(typeof(IP_ADAPTER_INFO));
                IntPtr pArray = Marshal.AllocHGlobal(new IntPtr(structSize));
                int ret = GetAdaptersInfo(pArray, ref structSize);

                if (ret == ERROR_BUFFER_OVERFLOW)
                {
                    // Allocate enough memory 
                    // and call GetAdaptersInfo again.
                    pArray = Marshal.ReAllocHGlobal(pArray,
                                                 new IntPtr(structSize));
                    ret = GetAdaptersInfo(pArray, ref structSize);
                }

                if (ret == 0)
                {
                    // Call Succeeded
                    IntPtr pEntry = pArray;
                    do
                    {

                        IP_ADAPTER_INFO adapterInfo;

                        // Copy the pointer into the 
                        // structure.

                        adapterInfo = (IP_ADAPTER_INFO)Marshal.PtrToStructure(pEntry, typeof(IP_ADAPTER_INFO));

                        // Do something with the data in 
                        // adapter info.

                        Console.WriteLine("\n");
                        Console.WriteLine("Index: {0}", adapterInfo.Index.ToString());
                        string tmpString = string.Empty;
                        // Type 71, IF_TYPE_IEEE80211, has no case here and prints as
                        // Other/Unknown.
                        switch (adapterInfo.Type)
                        {
                            case MIB_IF_TYPE_ETHERNET:
                                tmpString = "Ethernet";
                                break;
                            case MIB_IF_TYPE_TOKENRING:
                                tmpString = "Token Ring";
                                break;
                            case MIB_IF_TYPE_FDDI:
                                tmpString = "FDDI";
                                break;
                            case MIB_IF_TYPE_PPP:
                                tmpString = "PPP";
                                break;
                            case MIB_IF_TYPE_LOOPBACK:
                                tmpString = "Loopback";
                                break;
                            case MIB_IF_TYPE_SLIP:
                                tmpString = "Slip";
                                break;
                            default:
                                tmpString = "Other/Unknown";
                                break;
                        }
                        Console.WriteLine("Adapter Type: {0}", tmpString);
                        Console.WriteLine("Name: {0}", adapterInfo.AdapterName);
                        Console.WriteLine("Desc: {0}\n", adapterInfo.AdapterDescription);

                        Console.WriteLine("DHCP Enabled: {0}",
                                  adapterInfo.DhcpEnabled == 1 ? "Yes" : "No");
                        if (adapterInfo.DhcpEnabled == 1)
                        {
                            Console.WriteLine("DHCP Server : {0}",
                                           adapterInfo.DhcpServer.IpAddress.Address);
                            System.DateTime epoch = new System.DateTime(1970, 1, 1);

                            System.DateTime leaseObtained = epoch.AddSeconds(
                                (double)adapterInfo.LeaseObtained);
                            System.DateTime lo = leaseObtained.ToLocalTime();
                            Console.WriteLine("Lease Obtained: {0}", lo.ToString());

                            System.DateTime leaseExpires = new System.DateTime(1970, 1, 1).AddSeconds(
                                            (double)adapterInfo.LeaseExpires).ToLocalTime();

                            Console.WriteLine("Lease Expires : {0}\n", leaseExpires.ToString());
                        }
                        Console.WriteLine("IP Address     : {0}",
                                   adapterInfo.IpAddressList.IpAddress.Address);

                        Console.WriteLine("Subnet Mask    : {0}",
                                  adapterInfo.IpAddressList.IpMask.Address);

                        Console.WriteLine("Default Gateway: {0}",
                                   adapterInfo.GatewayList.IpAddress.Address);

                        tmpString = string.Empty;
                        // Every byte but the last gets a trailing hyphen, and the last is appended
                        // without one: 00-11-22-33-44-55.
                        for (int i = 0;
                            i < adapterInfo.AddressLength - 1;
                            i++)
                        {

                            tmpString +=
                               string.Format("{0:X2}-", adapterInfo.Address[i]);
                        }

                        Console.WriteLine("MAC Address    : {0}{1:X2}\n",
                                        tmpString,
                                        adapterInfo.Address[adapterInfo.AddressLength - 1]);

                        Console.WriteLine("Has WINS: {0}",
                                          adapterInfo.HaveWins ? "Yes" : "No");
                        if (adapterInfo.HaveWins)
                        {
                            Console.WriteLine("Primary WINS Server  : {0}",
                                         adapterInfo.PrimaryWinsServer.IpAddress.Address);
                            Console.WriteLine("Secondary WINS Server: {0}",
                                         adapterInfo.SecondaryWinsServer.IpAddress.Address);
                        }

                        // Copy the next pointer.
                        pEntry = adapterInfo.Next;

                    } while (pEntry != System.IntPtr.Zero);

                    Marshal.FreeHGlobal(pArray);
                }
                else
                {
                    Marshal.FreeHGlobal(pArray);
                    throw new InvalidOperationException(
                                           "GetAdaptersInfo failed: " + ret);
                }
            }

            /// <summary>
            /// Sizes of the fixed inline strings and arrays in IP_ADAPTER_INFO, which
            /// PtrToStructure relies on to find each later field.
            /// </summary>
            private const int MAX_ADAPTER_ADDRESS_LENGTH = 8;
            /// <summary>
            /// Returned when the buffer given to GetAdaptersInfo is too small.
            /// </summary>
            private const int ERROR_BUFFER_OVERFLOW = 111;
            private const int MAX_ADAPTER_DESCRIPTION_LENGTH = 128;
            private const int MAX_ADAPTER_NAME_LENGTH = 256;
            /// <summary>
            /// Adapter type codes as they appear in the Type field.
            /// </summary>
            private const int MIB_IF_TYPE_OTHER = 1;
            private const int MIB_IF_TYPE_ETHERNET = 6;
            private const int MIB_IF_TYPE_TOKENRING = 9;
            private const int MIB_IF_TYPE_FDDI = 15;
            private const int MIB_IF_TYPE_PPP = 23;
            private const int MIB_IF_TYPE_LOOPBACK = 24;
            private const int MIB_IF_TYPE_SLIP = 28;
            private const int IF_TYPE_IEEE80211 = 71;

            [StructLayout(LayoutKind.Sequential)]
            private struct IP_ADDRESS_String
            {
                [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 16)]
                public string Address;
            }

            /// <summary>
            /// Node of a native linked list of address and mask strings; only the first node of
            /// each list is read here.
            /// </summary>
            [StructLayout(LayoutKind.Sequential)]
            private struct IP_ADDR_String
            {
                public IntPtr Next;
                public IP_ADDRESS_String IpAddress;
                public IP_ADDRESS_String IpMask;
                public Int32 Context;
            }


            /// <summary>
            /// Field order and sizes mirror the native adapter record, since PtrToStructure copies
            /// it by position.
            /// </summary>
            [StructLayout(LayoutKind.Sequential)]
            private struct IP_ADAPTER_INFO
            {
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
                /// <summary>
                /// By default, bool marshals as a 4-byte BOOL.
                /// </summary>
                public bool HaveWins;
                public IP_ADDR_String PrimaryWinsServer;
                public IP_ADDR_String SecondaryWinsServer;
                public Int32 LeaseObtained;
                public Int32 LeaseExpires;
            }


        }
    }
}

/*
 * Adds request and reply matching over UDP on top of SocketTemplate. An outgoing udpBuffer is
 * encoded, stamped with its send time and kept in a pending list; each received packet is passed
 * to OwnOnReceive, which looks for a pending request from the same address with the same command
 * and copies the reply into it, setting GotAnswer. DoPacket sends and then polls that flag until
 * it is set or a timeout passes, so the caller finds the reply in the object it passed. Other
 * handlers attached to OnReceive see every packet that does not come from this host.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Net.NetworkInformation;
using System.Collections.Generic;

namespace RENSALIN
{
	public class udpSocket : SocketTemplate
	{
		public delegate void OnReceiveEvent(object sender, udpEventArgs e);
		
		/// <summary>
		/// Requests sent and still awaiting a reply; shared by the sending thread and the receive
		/// callback, so each access locks the list.
		/// </summary>
		private List<udpBuffer> ubufs = new List<udpBuffer>();
		
		public udpSocket()
		{
			// The default constructor binds the first free port from 60970, the port that the send
			// overloads target by default.
			this.ConnectSocket(60970, 61183);
			this.OnReceive+= new OnReceiveEvent(this.OwnOnReceive);
		}

		/// <summary>
		/// Binds exactly this port; if it is busy, no socket is bound and Port reads -1.
		/// </summary>
		public udpSocket(int Port)
		{
			this.ConnectSocket(Port);
			this.OnReceive+= new OnReceiveEvent(this.OwnOnReceive);
		}

		public udpSocket(int minPort, int maxPort)
		{
			this.ConnectSocket(minPort, maxPort);
			this.OnReceive+= new OnReceiveEvent(this.OwnOnReceive);
		}
		
		/// <summary>
		/// Packets from any of this host's own addresses are dropped here, so something this socket
		/// broadcasts is never matched against its own pending requests.
		/// </summary>
		protected override void PacketReceived(IPEndPoint ep,bool OwnIP, byte[] packetdata)
		{
			if((receiveHandlers != null) && (OwnIP == false))
			{
				try
				{
					receiveHandlers.Invoke(this, new udpEventArgs(ep, packetdata));
				}
				catch (System.Exception error)
				{
					Console.WriteLine("Exception while processing udp packet:\r\n" + error.Message);
				}
			}
		}

		public event OnReceiveEvent OnReceive
		{
			// A lock-free add: the combined delegate is swapped in only if receiveHandlers has not changed, and
			// the attempt repeats until that holds.
			add
			{
				OnReceiveEvent _preValue;
				OnReceiveEvent _newValue;
				do
				{
					_preValue = this.receiveHandlers;
					_newValue = (OnReceiveEvent)Delegate.Combine(_preValue, value);
				}
				while (System.Threading.Interlocked.CompareExchange(ref this.receiveHandlers, _newValue, _preValue) != _preValue);
			}
			remove
			{
				OnReceiveEvent _preValue;
				OnReceiveEvent _newValue;
				do
				{
					_preValue = this.receiveHandlers;
					_newValue = (OnReceiveEvent)Delegate.Remove(_preValue, value);
				}
				while (System.Threading.Interlocked.CompareExchange(ref this.receiveHandlers, _newValue, _preValue) != _preValue);
			}
		}
		private OnReceiveEvent receiveHandlers;

		/// <summary>
		/// Works on a copy of the pending list so matching runs without holding the lock. A
		/// candidate needs the sender's address, the same command and no answer yet; the request is
		/// then decoded, the reply is decoded with the request's SiteCode, and only a successful
		/// decode reaches the per-command check.
		/// </summary>
		private void OwnOnReceive(object sender, udpEventArgs e)
		{
			List<udpBuffer> Buffers;
			lock (ubufs) Buffers = new List<udpBuffer>(ubufs.ToArray());
			foreach (udpBuffer b in Buffers)
			{
				if (e.packetData.ip.Equals(b.ip) && (e.packetData.GetCommand() == b.GetCommand()) && !b.GotAnswer)
				{
					b.DecodePacket();
					if(e.packetData.DecodePacket(b.SiteCode))
					{
						// The switch chooses by command how much must agree: GetData(0, n) of
						// reply and request are compared with n from 1 to 4, the first group also
						// joins when the request has no data, and some commands join without any
						// comparison.
						bool join = false;
						switch (b.GetCommand())
						{
							case udpBuffer.mtPaperCounter:	// 4416
							case udpBuffer.mtLockSCardsToClient:// 4161
							case udpBuffer.mtExplicitStatusReq:	// 4353
							case udpBuffer.mtChanCol1on2_o:	// 4097
								if (b.DataLength == 0)
								{
									join = true;
								}
								else if (e.packetData.GetData(0, 1) == b.GetData(0, 1))
								{
									join = true;
								}
								break;
							case 4384:
							case udpBuffer.mtDeviceStatus:		// 16400
							case udpBuffer.mtInitReq_r:			// 16384
								if (e.packetData.GetData(0, 1) == b.GetData(0, 1))
								{
									join = true;
								}
								break;
							case udpBuffer.mtGetSecurityLine:	// 4801
								if (e.packetData.GetData(0, 3) == b.GetData(0, 3))
								{
									join = true;
								}
								break;
							case udpBuffer.mtModuleStatus:	// 4993
							case udpBuffer.mtLogOffSmartCards: // 5057
							case udpBuffer.mtLogOffSmartCards_r: // 5058
							case udpBuffer.mtClrSecurityLine:	// 4802
							case udpBuffer.mtGetToPreace:		// 4929
							case udpBuffer.mtQtySCard:			// 4850
							case udpBuffer.mtCountCache:		// 4865
							case udpBuffer.mtQttCcd_r:			// 4866
							case udpBuffer.mtCntQttOfPaper:		// 4896
								if (e.packetData.GetData(0, 2) == b.GetData(0, 2))
								{
									join = true;
								}
								break;
							case udpBuffer.mtRem2:						// 57473
								if (e.packetData.GetData(0, 4) == b.GetData(0, 4))
								{
									join = true;
								}
								break;
							case udpBuffer.mtFwUpdate:					// 57345
								join = true;
								break;
							case udpBuffer.mtExit:
							case udpBuffer.mtCheckScreen:				// 57377
							case udpBuffer.mtReqSc:					// 57379
							case udpBuffer.mtRem1:						// 57360
							case udpBuffer.mtRem3:						// 53297
								for(uint i=b.DataStart;i<= b.DataStart + 4; i++)
								{
									if(e.packetData.buffer[i] != b.buffer[i]) break;
								}
								join = true;
								break;
							default:
								join = true;
								break;
						}
						// The first matching request takes the reply and the search stops: it
						// leaves the pending list, receives a copy of the reply buffer, and only
						// then is GotAnswer set, so a waiting DoPacket sees the flag after the
						// buffer is in place.
						if(join)
						{
							try
							{
								lock (ubufs) ubufs.Remove(b);	
							}catch{}
							b.buffer= (byte[]) e.packetData.buffer.Clone();
							b.GotAnswer = true;
							return;
						}
					}
				}
			}
		}
		
		public bool SendPacket(udpBuffer packet)
		{
			return SendPacket(packet.ip, packet);
		}

		public bool SendPacket(IPAddress ip, udpBuffer packet)
		{
			return SendPacket(packet.ip, 60970, packet);
		}

		/// <summary>
		/// Pending entries older than five seconds are dropped first, walking backwards so removals
		/// do not shift entries not yet visited. The packet is added before it is sent so a quick
		/// reply already finds it pending.
		/// </summary>
		public bool SendPacket(IPAddress ip, int port, udpBuffer packet)
		{
			packet.EncodePacket();
			//removeing outdated packets
			lock (ubufs)
			for (int i = ubufs.Count-1; i >= 0; i--)
			{
				try
				{
					if ((ubufs[i] == null) || (ubufs[i].SendTime == null) || (ubufs[i].SendTime < DateTime.Now - TimeSpan.FromSeconds(5d)))
					{
						ubufs.Remove(ubufs[i]);
					}
				}catch{}
			}
			try
			{
				packet.SendTime = DateTime.Now;
				packet.GotAnswer = false;
				lock (ubufs) ubufs.Add(packet);
				SendPacket(ip, port, packet.buffer); 
			}
			catch (SocketException error)
			{
				Console.WriteLine("SocketException caught!!!");
				Console.WriteLine("Source : " + error.Source);
				Console.WriteLine("Message : " + error.Message);
				return false;
			}
			catch(System.Exception error)
			{
				Console.WriteLine("Error: Failed to retrieve the required data from the DataBase.\n{0}", error.Message);
				return false;
			}
			return true;
		}

		public bool DoPacket(ref udpBuffer packet)
		{
			return DoPacket(packet.ip, ref packet);
		}

		public bool DoPacket(IPAddress ip,ref udpBuffer packet)
		{
			return DoPacket(ip, 60970, ref packet);
		}

		public bool DoPacket(IPAddress ip, ref udpBuffer packet, int timeout)
		{
			return DoPacket(ip, 60970, ref packet, timeout);
		}

		public bool DoPacket(IPAddress ip, int port, ref udpBuffer packet)
		{
			return DoPacket(ip, 60970, ref packet, 500);
		}

		/// <summary>
		/// Sleeps 10 ms per turn and gives up, removing the request from the pending list, once the
		/// counter passes timeout/10: with 500 the check fails on the 52nd turn, about 520 ms; with
		/// 0 it fails on the second. ip is stored on the packet first because SendPacket(packet)
		/// takes the address from there.
		/// </summary>
		public bool DoPacket(IPAddress ip, int port, ref udpBuffer packet, int timeout)
		{
			packet.ip = ip;
			if(SendPacket(packet) == false) return false;
			int i= 0;
			while(!packet.GotAnswer)
			{
				System.Threading.Thread.Sleep(10);
				if((i++) > timeout/10)
				{
					try{lock (ubufs) ubufs.Remove(packet);}catch{}
					return false;
				}
			}
			return true;
		}
	}
}

/*
 * Keeps one UDP broadcast socket bound to a local port and turns its incoming datagrams into calls
 * to the abstract PacketReceived, which subclasses implement. Binding tries ports in a range until
 * one is free; a receive is then started, and each completion callback hands the packet on and
 * queues the next receive, so the loop runs for as long as the socket does. Sending goes out
 * through the same socket.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Net.NetworkInformation;

namespace RENSALIN
{
	public abstract class SocketTemplate
	{
		protected Socket _s = null;
		
		/// <summary>
		/// Local port of the bound socket, or -1 when none is bound; the range scan uses this to
		/// tell whether a bind worked.
		/// </summary>
		public int Port{ 
			get{ 
				if(_s != null) return ((IPEndPoint)_s.LocalEndPoint).Port;
				return -1;
		}}
		
		public void Close()
		{
			if(_s != null){ if(_s.Connected) _s.Disconnect(false); _s.Close(); }
			_s = null;
		}

		/// <summary>
		/// Tries each port from startport to maxport inclusive and returns true at the first bind
		/// that leaves a socket on a port in that range; an already bound in-range socket counts at
		/// once without rebinding. Returns false when every port fails, leaving _s null.
		/// </summary>
		protected bool ConnectSocket(int startport, int maxport)
		{
			for(int i = startport; i <= maxport; i++)
			{
				if((_s != null) && (Port >= startport) && (Port <= maxport))
				{
					return true;
				}
				else ConnectSocket(i);
				if((_s != null) && (Port >= startport) && (Port <= maxport))
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Any earlier socket is closed first. A busy port raises AddressAlreadyInUse, which is not
		/// logged so a range scan stays quiet; that failure, like a failed receive start, leaves _s
		/// null for the caller to check.
		/// </summary>
		protected void ConnectSocket(int port)
		{
			Close();
			try
			{
				_s = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
				_s.EnableBroadcast = true;
				// Mono sets SO_REUSEADDR on every socket, which lets each socket bind the first port
				// of the scan, where the one bound last takes the others' replies.
				_s.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, false);
				_s.Bind(new IPEndPoint(IPAddress.Any, port));
				byte[] bytes = new byte[4];
				bytes[bytes.Length-1] = 1;
				// Passes a 4-byte value of 1 to IOControl code 0x9800000C; Mono lacks it and throws.
				try { _s.IOControl(unchecked((int) 0x9800000C), bytes, null); } catch (SocketException) { }
				_rem = new IPEndPoint(IPAddress.Any, port);
				try
				{
					_s.BeginReceiveFrom(_buf, 0, _buf.Length, SocketFlags.None, ref _rem,
						new AsyncCallback(_OnReceive), null);
				}
				catch (System.Exception error)
				{
					System.Console.Write(error.Message);
					Close();
				}

			}
			catch (System.Net.Sockets.SocketException error)
			{
				_s = null;
				if(error.SocketErrorCode != System.Net.Sockets.SocketError.AddressAlreadyInUse) System.Console.WriteLine("SocketException caught!!!" + "\r\nSource: " +
					error.Source + "\r\nMessage: " + error.Message);
			}
		}

		/// <summary>
		/// Returns the byte count from SendTo, or -1 after logging any exception, including the one
		/// raised when no socket is bound.
		/// </summary>
		public int SendPacket(IPAddress ip, int port,params byte[] packetdata)
		{
			try
			{
				return _s.SendTo(packetdata, packetdata.Length, SocketFlags.None, new IPEndPoint(ip, port));
			}
			catch (System.Net.Sockets.SocketException error)
			{
				System.Console.WriteLine("SocketException caught!!!" + "\r\nSource : " +
					error.Source + "\r\nMessage : " + error.Message);
				return -1;
			}
			catch (Exception error)
			{
				System.Console.WriteLine("Exception!!!" + "\r\nSource : " +
					error.Source + "\r\nMessage : " + error.Message);
				return -1;
			}
		}

		private EndPoint _rem;
		private byte[] _buf = new byte[ 4096 ];
		private object _lObj = new object();
		
		/// <summary>
		/// The lock serializes completion callbacks, so the shared _buf and PacketReceived are
		/// never used by two of them at once.
		/// </summary>
		private void _OnReceive( IAsyncResult ar )
		{
		  lock(_lObj)
		  {
			EndPoint tempRemoteEP = new IPEndPoint(IPAddress.Any,0);
			try{
				int read = _s.EndReceiveFrom(ar, ref tempRemoteEP);
				bool OwnIP = false;
				// OwnIP is true when the sender's address is one of this host's own addresses,
				// looked up by host name for each packet.
				IPHostEntry IPHOSTEntry = Dns.GetHostEntry(Dns.GetHostName());
				foreach(IPAddress ip in IPHOSTEntry.AddressList){
					if(ip.Equals(((IPEndPoint)tempRemoteEP).Address)) {
						OwnIP = true;
						break;
					}
				}
				try
				{
					// The received bytes are copied out of _buf before the next receive reuses it;
					// exceptions from PacketReceived are swallowed so the receive loop continues.
					byte[] data = new byte[read];
					for(int i=0; i<((_buf.Length < read)?_buf.Length:read); i++) 
					{
						data[i] = _buf[i];
					}
					PacketReceived((IPEndPoint)tempRemoteEP, OwnIP, data);
				}
				catch {}
			}
			catch (System.Net.Sockets.SocketException error)
			{
				System.Console.WriteLine("SocketException caught!!!" + "\r\nSource: " +
					error.Source + "\r\nMessage: " + error.Message);
			}
			catch(System.Exception error)
			{
				Console.WriteLine("Error: " + error.Message);
			}
			try
			{
				// queue next receive
				_s.BeginReceiveFrom(_buf, 0, _buf.Length,
					SocketFlags.None, ref _rem, new AsyncCallback( _OnReceive ), new IPEndPoint(IPAddress.Any, 0));
			}
			catch (System.Net.Sockets.SocketException error)
			{
				System.Console.WriteLine("SocketException caught!!!" + "\r\nSource: " +
					error.Source + "\r\nMessage: " + error.Message);
				// Port is read before closing because it depends on the socket's local endpoint;
				// the same port is then bound again so receiving restarts there.
				var port = Port;
				_s.Close();
				ConnectSocket(port);
			}
			catch(System.Exception error)
			{
				Console.WriteLine("Error: " + error.Message);
			}
		  }
		}
		
		abstract protected void PacketReceived(IPEndPoint ep, bool OwnIP, byte[] packetdata);
	}
}

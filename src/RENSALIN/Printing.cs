/*
 * Sends print jobs to a network printer by IP address, either as raw bytes over TCP port 9100 or
 * as an LPD job on port 515. The combined entry points try raw first and use LPD only when raw
 * reports a failure. Results are strings: empty on success, a short message otherwise, and each
 * call opens and closes its own connection.
 */
using System;
using System.Reflection;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.IO;

namespace RENSALIN
{
	public class Printing
	{
		public Printing()
		{
		}

		public enum PrintingType { RAW, LPR, IPP }

		public const string A4sw = "\x1b&l26A\x1b*r1U\x1b*v1S-A4-bw";
		public const string A3sw = "\x1b&l27A\x1b*r1U\x1b*v1S-A3-bw";
		public const string A4cl = "\x1b&l26A\x1b*r3U-A4-\x1b*v1Sc\x1b*v2So\x1b*v3Sl\x1b*v4So\x1b*v5Sr";
		public const string A3cl = "\x1b&l27A\x1b*r3U-A3-\x1b*v1Sc\x1b*v2So\x1b*v3Sl\x1b*v4So\x1b*v5Sr";

		/// <summary>
		/// A non-empty raw result means failure, so LPD is then tried and its result replaces the
		/// raw message.
		/// </summary>
		public static string PrintText(IPAddress ip, string text)
		{
			string ret;
			ret = PrintTextRaw(ip, text);
			if(ret != null && ret.Length > 0) ret = PrintTextLpr(ip, text);
			return ret;
		}

		/// <summary>
		/// Reads every manifest resource whose name ends with resourcename; when several match,
		/// data keeps the last one read without error. A read error is only logged, so "Resource
		/// not found" means no read succeeded. The bytes then go raw first with LPD as fallback, as
		/// in PrintText.
		/// </summary>
		public static string PrintResourceFile(IPAddress ip, Assembly ass, string resourcename)
		{
			string ret = null;
			byte[] data = null;
			foreach(string s in ass.GetManifestResourceNames())
			{
				if(s.EndsWith(resourcename))
				{
					Stream stream;
					stream = ass.GetManifestResourceStream(s);
					try
					{
						data = new BinaryReader(stream).ReadBytes((int)stream.Length);		
					}
					catch(System.Exception x)
					{
						Console.WriteLine("Error: {0}\n", x);
					}
					stream.Close();
				}				
			}
			if(data == null) return "Resource not found";
			ret = PrintTextRaw(ip, data);
			if(ret != null && ret.Length > 0) ret = PrintTextLpr(ip, data);
			return ret;
		}
		
		/// <summary>
		/// ASCIIEncoding turns each character outside 0 to 127 into '?', so such text is not
		/// printed as written.
		/// </summary>
		public static string PrintTextRaw(IPAddress ip, string text)
		{
			return PrintTextRaw(ip, new ASCIIEncoding().GetBytes(text));
		}
		
		/// <summary>
		/// Streams the file in 1024-byte chunks until Read returns 0, so a large file is never held
		/// in memory whole; any read, write or flush error yields "Can't print file", and the
		/// stream and client are still closed afterwards.
		/// </summary>
		public static string PrintFileRaw(IPAddress ip, string filename)
		{
			if(!File.Exists(filename)) return "File not found";
			TcpClient tcp = new TcpClient();
			// A failed connect is swallowed here; tcp.Connected then decides the "Can't connect"
			// result.
			try { tcp.Connect(ip, 9100); } catch (SocketException) { }
			if(!tcp.Connected) return "Can't connect";
			NetworkStream str = tcp.GetStream();
			if(!str.CanWrite)
			{
				str.Close();
				tcp.Close();
				return "Can't write";
			}
			int num;
			string ret = "";
			byte[] data = new byte[1024];
			try{
				using (BinaryReader reader = new BinaryReader(File.OpenRead(filename))) 
				{
					do
					{
						num = reader.Read(data, 0, data.Length);
						str.Write(data, 0, num);
					}while(num>0);
				}
				str.Flush();
			}catch{ ret = "Can't print file"; }
			str.Close();
			tcp.Close();
			return ret;
		}
		
		public static string PrintTextRaw(IPAddress ip, byte[] data)
		{
			TcpClient tcp = new TcpClient();
			try { tcp.Connect(ip, 9100); } catch (SocketException) { }
			if(!tcp.Connected) return "Can't connect";
			NetworkStream str = tcp.GetStream();
			if(!str.CanWrite)
			{
				str.Close();
				tcp.Close();
				return "Can't write";
			}
			str.Write(data, 0, data.Length);
			str.Flush();
			str.Close();
			tcp.Close();
			return "";
		}

		public static string PrintTextLpr(IPAddress ip, string text)
		{
			return PrintTextLpr(ip, new ASCIIEncoding().GetBytes(text));
		}

		/// <summary>
		/// Submits one LPD job: command byte 2 naming the queue, a control-file header, the control
		/// file with a zero byte, a data-file header, then the data with a zero byte. Each step
		/// waits for a reply whose first byte must be zero, otherwise the method returns a message
		/// naming that step.
		/// </summary>
		public static string PrintTextLpr(IPAddress ip, byte[] data)
		{
			//lpr von ip
			var queue = "print";
			// These control lines are 72 bytes long, so controlheader reads "72 cName-ClicksData";
			// the count excludes the zero byte sent after the control file.
			var control = "HClicks-Scanner\nPclicks\nfdName-ClicksData\nUdName-ClicksData\nNTest-Print\n";
			var controlheader = $"{control.Length} cName-ClicksData";
			// For 100 data bytes this is "100 dName-ClicksData", while 101 bytes are written later
			// because of the trailing zero.
			var dataheader = $"{(data.Length)} dName-ClicksData";
			TcpClient tcp = new TcpClient();
			try { tcp.Connect(ip, 515); } catch (SocketException) { }
			if(!tcp.Connected) return "Can't connect";
			NetworkStream str = tcp.GetStream();
			if(!str.CanWrite)
			{
				str.Close();
				tcp.Close();
				return "Can't write";
			}
			ASCIIEncoding enc = new ASCIIEncoding();
			byte[] send = enc.GetBytes('\x02' + queue + '\n');				//start print queue
			str.Write(send, 0, send.Length);
			str.Flush();
			byte[] buffer = new byte[4];
			str.Read(buffer, 0, buffer.Length);
			if(buffer[0] != 0)
			{
				str.Close();
				tcp.Close();
				return "No acknowledge for 'printer queue'";
			}
			send = enc.GetBytes('\x02' + controlheader + '\n');			// send control header
			str.Write(send, 0, send.Length);
			str.Flush();
			str.Read(buffer, 0, buffer.Length);
			if(buffer[0] != 0)
			{
				str.Close();
				tcp.Close();
				return "No acknowledge for 'control header'";
			}
			send = enc.GetBytes(control + '\0');							// send control data
			str.Write(send, 0, send.Length);
			str.Flush();
			str.Read(buffer, 0, buffer.Length);
			if(buffer[0] != 0)
			{
				str.Close();
				tcp.Close();
				return "No acknowledge for 'control data'";
			}
			send = enc.GetBytes('\x03' + dataheader + '\n');			// data header
			str.Write(send, 0, send.Length);
			str.Flush();
			str.Read(buffer, 0, buffer.Length);
			if(buffer[0] != 0)
			{
				str.Close();
				tcp.Close();
				return "No acknowledge for 'data header'";
			}
			// The data is copied into an array one byte longer so the terminating zero byte goes
			// out in the same write.
			byte[] datax = new byte[data.Length + 1];
			data.CopyTo(datax,0);
			datax[datax.Length-1] = 0;
			str.Write(datax, 0, datax.Length);								// start print
			str.Flush();
			str.Read(buffer, 0, buffer.Length);
			if(buffer[0] != 0)
			{
				str.Close();
				tcp.Close();
				return "No acknowledge for 'data'";
			}
			str.Close();
			tcp.Close();
			return "";
		}
	}
}

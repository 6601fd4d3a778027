/*
 * Talks to a Canon copier two ways: SNMP over UDP through an snmpSocket, and HTTP requests to the
 * copier's web pages. The constructor sends lock-state GetRequests with id 123 and a GetNext for
 * the counter table with snmpCntID. so_OnReceive sorts replies by request id: it sets snmpLock,
 * decides between SNMP and a fixed HTTP port, or turns counter values into a CanonEventArgs for
 * OnCounterAnswer. DoRequestSNMP and DoRequest both ask for counters and both end in that event;
 * DoRequest also reads the popup state into the copier's cbRelOn. EnableCopierHttp and
 * EnableCopier write the enable flag and popup texts by form POST or SNMP Set, sharing Port,
 * FixedPort, the cookie strings and snmpCD.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Net;
using System.Threading;
using System.Net.Sockets;
using System.IO;
using System.Text;
using System.Globalization;

namespace RENSALIN {
	public class CanonEventArgs: EventArgs {
		/// <summary>
		/// Counter id mapped to its value, filled by the SNMP reply handler or by DoRequest.
		/// </summary>
		public Dictionary<int,long> Data;
		public bool Handled;
	}

	// Diese Klasse ist für die Kommunikation mit den Canon-Kopierern zuständig
	public class Canon {
		public bool SetEnable = false;
		private string[] mes;		// Kopierer Popups

		public bool FastLockSNMP { get { return snmpLock; } }
		private snmpSocket so;
		private bool snmpLock = false;	// Wurde für diesen (Terminal-) Thread der Request geblockt
		/// <summary>
		/// Set by the counter-table reply: false when a counter entry names port 8080 or 8000, true
		/// otherwise.
		/// </summary>
		public bool snmpCounterRequests = false;
		/// <summary>
		/// Copier whose counter strings are read and which is passed as sender of counter events
		/// from SNMP replies. DoRequestSNMP replaces it.
		/// </summary>
		private CopierData snmpCD;	// aktulle Standgröße

		public IPAddress ip;			// Kopierer IP

		private string cookies = "";
		private string cookies_lock = "";
		/// <summary>
		/// Prefix for the four popup text entries, which EnableCopier completes with arcs 3 to 6
		/// and ".1.1".
		/// </summary>
		private const string oid = "1.3.6.1.4.1.1602.1.4.3.4.3.1.";

		private const string snmpCntOID = "1.3.6.1.4.1.1602.1.11.1.4.1.4";
		/// <summary>
		/// Request id that marks the counter-table GetNext reply in so_OnReceive.
		/// </summary>
		private const int snmpCntID = 665048162;
		private bool FixedPort = false;	// ist die Portnummer schon ermittelt?
		/// <summary>
		/// Changed by the port cycle in DoRequest, by a refresh redirect in DoRequest_Helper_POST,
		/// and by the SNMP counter-table reply.
		/// </summary>
		public uint Port = 80;		// Kopierer Port
		/// <summary>
		/// Cleared after the sysmonitor request in DoRequest gives no lines; after that, calls on
		/// port 8000 ask the bare address.
		/// </summary>
		private bool UseSysMonitor = true;

		#region Event Delegates
		// Verteiler zum Aufruf der Callback Funktionen
		public Thread DoRequest_Thread;
		public Thread Look_Thread;

		// Auflisten aller Delegaten für EventArgs-Argumente
		public delegate void CanonEventDelegate(CopierData sender, CanonEventArgs e);
		#endregion

		public Canon(IPAddress IP, CopierData copier, string[] Messages) {
			ip = IP;
			snmpCD = copier;
			// Always holds four entries, with missing messages as empty strings, so the later
			// loops over indexes 0 to 3 stay in range.
			this.mes = new string[4];
			for(int i=0; i < mes.Length; i++) {
				if(Messages.Length < i + 1)
					mes[i] = "";
				else
					mes[i] = Messages[i];
			}

			#region UDP-SNMP: initialisieren und anstoßen

			so = new snmpSocket();
			// Attached before any packet is sent, so replies to the packets below reach
			// so_OnReceive.
			so.OnReceive += new snmpSocket.EventDelegate(so_OnReceive);

			// Sende 3-mal einen UDP-SNMP-Paket, ob der Lock-Status gesetzt ist
			// Ohne das zweite Packet zu senden kann der line-busy Status auftauchen
			// der zwischenzeitlich verschwunden ist (Fall: Delay etwa 50 ms!?)
			// zu testen mit KO 5033
			System.Threading.Thread.Sleep(25);
			CheckEnabledState(so, 123);

			System.Threading.Thread.Sleep(25);	// Wenn man den Delay entfernt, dann kommte der Busy Status raus
			CheckEnabledState(so, 123);

			System.Threading.Thread.Sleep(25);
			CheckEnabledState(so, 123);

			// Asks for the entry after snmpCntOID. so_OnReceive uses the reply to decide whether
			// counters go by SNMP or by HTTP on a fixed port.
			SNMPMessage msg = new SNMPMessage();
			msg.Command = ASN_PDU.SNMP_GetNextRequest;
			msg.RequestId = snmpCntID;
			msg.Values.Add(new SNMPValue(snmpCntOID));
			so.SendPacket(ip, msg.Binary);

			#endregion
		}

		// Das ist der Rückgabeweg für die counter-requests, die über UDP kommen
		private void so_OnReceive(object sender, snmpEventArgs e) {
			// Packets that do not parse are dropped without notice.
			SNMPMessage msg;
			try {
				msg = new SNMPMessage(e.Data);
			} catch(Exception) {
				// Paket nicht lesbar
				return;
			}
			if(msg.Values == null)
				return;

			// Lock State - ziemlich wertlos aber nett
			if(msg.RequestId == 123 && msg.Values.Count == 1 && msg.Values[0].OID.Text.Equals("OID: 1.3.6.1.4.1.1602.1.4.3.4.3.1.2.1.1")) {
				// OID.Text carries an "OID: " prefix, hence the compared string. Only a reply with
				// id 123 naming the lock-state OID sets the flag.
				snmpLock = true;
			}

			// Dies soll den fallweise geschlossenen HTTP-port (Requests mit Port 8000) vermeiden
			if(msg.RequestId == snmpCntID && msg.Values.Count == 1 && msg.Values[0].OID.Text.StartsWith("OID: " + snmpCntOID + ".")) {
				// Each counter string holds ';'-separated entries of comma-separated fields. An
				// entry with four fields whose fourth is "8080" or "8000" fixes Port to that
				// number, e.g. "a,b,c,8080" gives 8080. The return then ends the whole handler.
				foreach(string s in new string[] { snmpCD.CntTotal, snmpCD.CntA3, snmpCD.CntCP_1CL, snmpCD.CntCP_FCL, snmpCD.CntPrt_SW, snmpCD.CntPrt_FCL, snmpCD.CntScn })
					foreach(string c in s.Split(';')) {
						string[] d = c.Split(',');
						if(d.Length == 4)
							if(d[3] == "8080" || d[3] == "8000") {
								uint.TryParse(d[3], out Port);
								FixedPort = true;
								snmpCounterRequests = false;
								Global.Log(4, "snmpCounterRequests = false");
								return;
							}
					}

				Global.Log(4, "snmpCounterRequests = true");
				snmpCounterRequests = true;

			} else {
				Global.Log(4, "Else " + snmpCntID);
			}

			// Counter update
			if(msg.RequestId == 665048167 && msg.Values.Count >= 1) {
				// Only replies to DoRequestSNMP's request id under the 1.3.6.1.4.1.1602.1.11.1
				// subtree become a counter event.
				if(msg.Values[0].OID.Text.StartsWith("OID: 1.3.6.1.4.1.1602.1.11.1.")) {

					CanonEventArgs ev = new CanonEventArgs();
					ev.Data = new Dictionary<int, long>();

					foreach(SNMPValue v in msg.Values) {
						string s = v.OID.Text;
						// The last OID arc becomes the counter id, e.g. "OID:
						// 1.3.6.1.4.1.1602.1.11.1.3.1.4.101" gives 101. Arcs outside the short
						// range are skipped, and of ids repeated with another colour digit the
						// first is kept, as the HTTP counters do.
						s = s.Substring(s.LastIndexOf('.') + 1);
						short id;
						if(short.TryParse(s, out id) && !ev.Data.ContainsKey(id)) {
							// ToInteger turns content longer than four bytes into 0.
							ev.Data.Add(id, v.Value.ToInteger());
						}
					}

					// Event auslösen
					if(OnCounterAnswer != null)
						OnCounterAnswer(snmpCD, ev);
				}
			}
		}

		/// <summary>
		/// Builds one SNMP message with an OID per counter entry and sends it with request id
		/// 665048167. so_OnReceive turns the reply into OnCounterAnswer with this copier as sender.
		/// </summary>
		public void DoRequestSNMP(CopierData sender) {
			this.snmpCD = sender;

			// SNMP-Paket erstellen
			SNMPMessage msg = new SNMPMessage();
			msg.RequestId = 665048167;
			foreach(string s in new string[] { snmpCD.CntTotal, snmpCD.CntA3, snmpCD.CntCP_1CL, snmpCD.CntCP_FCL, snmpCD.CntPrt_SW, snmpCD.CntPrt_FCL, snmpCD.CntScn })
				foreach(string c in s.Split(';'))
					if(c.Split(',').Length >= 2) {
						decimal val_res;
						// The first field is a decimal like "101.2", with '.' swapped for the
						// current culture's separator before parsing. Its integer part 101 is the
						// counter and its first decimal digit 2 picks the table, giving
						// ...1.11.1.2.1.4.101. With no decimal digit, table 3 is used.
						if(decimal.TryParse(c.Split(',')[0].Replace(".", CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator), out val_res)) {
							int size = (int)val_res;
							int color = (int)((val_res - size) * 10);
							if(color > 0)
								msg.Values.Add(new SNMPValue("1.3.6.1.4.1.1602.1.11.1." + color + ".1.4." + size));
							else
								msg.Values.Add(new SNMPValue("1.3.6.1.4.1.1602.1.11.1.3.1.4." + size));
						}
					}

			// Das Paket abschicken
			so.SendPacket(ip, msg.Binary);
		}

		// Die Funktion, die nach irgendeiner Schei... erstmal alle Zeilenumbrüche rausnimmt. Wer programmiert denn sowas?
		private string[] DoRequest_Helper_POST(string address, ref string cookies, string regex_filter, byte[] data) {
			// Unlike DoRequest_Helper, this returns whole matching lines and never null. Errors
			// are swallowed, and whatever was collected by then is returned, possibly nothing.
			List<string> output = new List<string>();

			if(address == null || address.Trim().Length == 0) {
				return output.ToArray();
			}

			HttpWebRequest rq = null;
			try {
				rq = (HttpWebRequest)WebRequest.Create(address);
				rq.ServicePoint.Expect100Continue = false;
				rq.Method = "POST";
				rq.Accept = "*/*";
				rq.ContentType = "application/x-www-form-urlencoded";
				rq.ContentLength = data.Length;
				rq.Timeout = 3000; // ***
				rq.KeepAlive = false;

				// Each ';'-separated piece of the cookie string goes out as its own Cookie header.
				foreach(string s in cookies.Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries))
					rq.Headers.Add(HttpRequestHeader.Cookie, s);

				using(Stream w = rq.GetRequestStream()) {
					w.Write(data, 0, data.Length);
					w.Flush();
					w.Close();
				}

				HttpWebResponse response = (HttpWebResponse)rq.GetResponse(); ;
				// Received cookies replace the caller's string, which is passed by ref.
				if(response.Headers["Set-Cookie"] != null)
					cookies = String.Join(";", response.Headers["Set-Cookie"].Split(';'));

				// REDIRECT bekommen
				if(response.ContentLength == 0)
					return output.ToArray();

				Stream stream = response.GetResponseStream();
				using(StreamReader reader = new StreamReader(stream)) {
					// With no filter the body is not split into lines, and the result stays empty.
					if(regex_filter != null && regex_filter.Length > 0) {
						foreach(string line in reader.ReadToEnd().Split(new char[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries)) {
							if(line.StartsWith("<HTML><HEAD><META http-equiv=Refresh")) {
								try {
									string hostname = address.Split(':')[0];
									string adress_white = hostname + ":" + address.Split(':')[1];
									if(line.Contains(adress_white + ":8000")) {
										Port = 8000;
										return new string[] { "Redirect" };
									}
									if(line.Contains(adress_white + ":8080")) {
										Port = 8080;
										return new string[] { "Redirect" };
									}
								} catch { }
							}

							Regex rx = new Regex(regex_filter, RegexOptions.IgnoreCase);

							if(rx.IsMatch(line))
								output.Add(line);
						}
					}
					reader.Close();
				}
			} catch {
			}
			finally {
				// Drops the service point's default connection group after every request, in line
				// with KeepAlive false.
				if(rq != null)
					rq.ServicePoint.CloseConnectionGroup(null);
			}
			return output.ToArray();
		}

		// Sendet einen DoRequest mit der angegebenen Adresse.
		// Gibt bei Fehlern 'null' zurück.
		private string[] DoRequest_Helper(string address, ref string cookies, string regex_filter) {
			// Returns null only when the request or the reading throws. An empty address, an empty
			// body or an empty filter give an empty array. Each match adds just the matched text,
			// not the whole line.
			List<string> output = new List<string>();
			if(address == null || address.Trim().Length == 0)
				return output.ToArray();

			HttpWebRequest rq = null;
			try {
				rq = (HttpWebRequest)WebRequest.Create(address);
				rq.Accept = "*/*";
				rq.Method = "GET";
				rq.ContentLength = 0;
				rq.Timeout = 3000; // ***
				rq.KeepAlive = false;

				foreach(string s in cookies.Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries))
					rq.Headers.Add(HttpRequestHeader.Cookie, s);

				// eine Antwort erhalten
				HttpWebResponse response = (HttpWebResponse)rq.GetResponse();

				// Set-Cookie is split on ';' and ',', so each attribute and each of several
				// cookies becomes its own Cookie header next time.
				if(response.Headers["Set-Cookie"] != null)
					cookies = String.Join(";", response.Headers["Set-Cookie"].Split(new char[] { ';', ',' } ));
				if(response.ContentLength == 0)
					return output.ToArray();
				Stream stream = response.GetResponseStream();
				StreamReader reader = new StreamReader(stream);

				if(regex_filter != null && regex_filter.Length > 0)
					foreach(string s in reader.ReadToEnd().Split(new char[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries)) {
						Regex rx = new Regex(regex_filter, RegexOptions.IgnoreCase);
						if(rx.IsMatch(s)) {
							output.Add(rx.Match(s).Value);
						}
					}
			} catch(Exception) {
				return null;
			}
			finally {
				if(rq != null)
					rq.ServicePoint.CloseConnectionGroup(null);
			}
			return output.ToArray();
		}

		/// <summary>
		/// Collects each run of consecutive digits as one string, e.g. "a12b345" gives
		/// {"12","345"}.
		/// </summary>
		private string[] GetNumbersOfString(string s) {
			bool Digit = false;
			List<string> r = new List<string>();
			for(int i = 0; i < s.Length; i++)
				if(Char.IsDigit(s[i])) {
					if(!Digit) r.Add("");
					Digit = true;
					r[r.Count - 1] += s[i];
				} else Digit = false;
			return r.ToArray();
		}

		// Auflisten aller Events
		public event CanonEventDelegate OnCounterAnswer;

		private enum RequestTypes { None, SNMP, OldHTML, NewHTML };
		/// <summary>
		/// Remembers which counter page answered. It is set from None on the first non-null result.
		/// </summary>
		private RequestTypes RequestType = RequestTypes.None;
		/// <summary>
		/// When true, the popup calls send nothing (EnableCopier still returns true) and DoRequest
		/// marks the copier released.
		/// </summary>
		public bool PopupDisabled = false;

		#region Anfrage: Zähler
		private DateTime InstantiatedAt = DateTime.Now;
		/// <summary>
		/// Start time of the last DoRequest run. The next run waits until 5 s have passed since
		/// then.
		/// </summary>
		public DateTime LastHttpRequest = new DateTime(0);
		/// <summary>
		/// Reads the counter page over HTTP, trying pages and ports, and raises OnCounterAnswer
		/// with the parsed id/value pairs. It then reads the popup state into cbRelOn. Nothing is
		/// raised when the last try still returns null.
		/// </summary>
		public void DoRequest(object sender) {
			// In den ersten 2 Sekunden nach der Instanzierung abbrechen
			TimeSpan dts = DateTime.Now - InstantiatedAt;
			if(dts.TotalMilliseconds < 2000)
				return;

			// Calculate time since last http request

			TimeSpan ts = DateTime.Now - LastHttpRequest;
			// Blocks the caller in 50 ms steps until 5 s after the previous run, which spaces the
			// HTTP requests to one copier.
			while(ts.TotalMilliseconds < 5000) {
				Thread.Sleep(50);
				ts = DateTime.Now - LastHttpRequest;
			}
			Global.Log(4, "DoRequest 1: " + Port);

			LastHttpRequest = DateTime.Now;

			if(ip == null) {
				Console.WriteLine("keine IP-Adresse angegeben");
				return;
			}
			if(cookies == null)
				cookies = "";


			string[] output;
			CanonEventArgs Output;
			string Address;
			string tmp_cookies;

			for(int tries = 1; ; tries++) {
				// Counter requests work on a copy of the cookies. Cookies they receive last only
				// for this attempt and for the popup request at the end.
				tmp_cookies = cookies.Clone() as string;
				Output = new CanonEventArgs();

				Address = "http://" + ip.ToString() + ":" + Port.ToString() + (Port == 8000 ? "" : "");
				if(RequestType == RequestTypes.OldHTML) {
					output = DoRequest_Helper(Address + "/dcounter.cgi?Dummy=4", ref tmp_cookies, "write_value[^;]+;");
					if(RequestType == RequestTypes.None && output != null && output.Length >= 0) {
						RequestType = RequestTypes.OldHTML;
					}
				}
				else {
					output = DoRequest_Helper(Address + "/rps/dcounter.cgi", ref tmp_cookies, "write_value[^;]+;");
					if(RequestType == RequestTypes.None && output != null && output.Length >= 0) {
						RequestType = RequestTypes.NewHTML;
					}
				}

				// Methode 2 - 8000 über SysMonitor verwenden, wenn der Request fehlgeschlagen ist.
				if(output == null || output.Length == 0) {
					// With an empty filter the helper gives an empty array on success and null on
					// failure, so this request adds no counter lines. Through ref it updates the
					// cookies field itself.
					output = DoRequest_Helper(Address + (Port == 8000 ? (UseSysMonitor ? "/sysmonitor" : "") : ""), ref cookies, "");
					if(output == null || output.Length == 0)
						UseSysMonitor = false; // SysMonitor klappt nicht auf diesem Kopierer, die weiteren Versuche überspringen

				}

				// Methode 1 - alten HTML-Request verwenden
				if(output == null || output.Length == 0) {
					output = DoRequest_Helper(Address + "/dcounter.cgi?Dummy=4", ref tmp_cookies, "write_value[^;]+;");
					if(RequestType == RequestTypes.None && output != null && output.Length >= 0) {
						RequestType = RequestTypes.OldHTML;
					}
				}

				// der Seitenaufbau vom Kopierer ist hier folgendermassen:

				// http://ip -> Zählerseite
				// http://ip:8000 -> Übersicht, völlig tot wenn der Kopierer daneben ist.
				// http://ip:8000/sysmonitor -> SysMonitor

				// Loop, wenn output null ist und der Port nicht über SNMP ermittelt wurde
				if(output != null || FixedPort || tries == 3)
					break;

				// ACHTUNG: Port 8000 ist SysMonitor!
				switch(Port) {
					// Cycles 80 -> 8080 -> 8000 -> 80. The loop ends when a request returns
					// non-null, SNMP has fixed the port or all three ports failed.
					case 80:	Port = 8080;	continue;
					case 8080:	Port = 8000;	continue;
					default:	Port = 80;		continue;
				}
			}
			if(output == null)
				return;

			Output.Data = new Dictionary<int, long>();
			// Each line with exactly two digit runs becomes an entry: "write_value(101,12345);"
			// gives 101 -> 12345. A duplicate id, or a number that does not fit, throws in Add or
			// Convert, and that line is skipped.
			foreach(string line in output) {
				string[] n = GetNumbersOfString(line);
				if(n.Length == 2)
					try { Output.Data.Add(Convert.ToInt32(n[0]), Convert.ToInt64(n[1])); }
					catch { }
			}
			// Fires even when no line parsed, with an empty Data.
			if(OnCounterAnswer != null)
				OnCounterAnswer((sender as CopierData), Output);

			if(PopupDisabled) {
				(sender as CopierData).cbRelOn = true;
				return;
			}

			// Popup Status bestimmen
			output = DoRequest_Helper(Address + "/cadinf1.cgi?Flag=Init_Data&FuncTypeFlag=DspInf_Page&PageFlag=c_a_inf1.tpl&Dummy=" + DateTime.Now.Ticks.ToString(), ref tmp_cookies, "copier is enabled|Benutzung");

			// Needs exactly one match. "copier is enabled", the AdMes1 text EnableCopierHttp sends
			// when enabling, marks the copier released, and any other single match clears it. Any
			// other result leaves cbRelOn unchanged.
			if(output != null && output.Length == 1)
				if(output[0].Contains("copier is enabled")) {
					(sender as CopierData).cbRelOn = true;
				}
				else {
					(sender as CopierData).cbRelOn = false;
				}
		}
		/// <summary>
		/// Posts the copier's settings form to set or clear the enable popup. A redirect makes it
		/// retry at once, and an empty answer makes it retry for up to 5 s. Any matching reply sets
		/// cbRelOn to SetEnable.
		/// </summary>
		public void EnableCopierHttp(object sender) {
			if(PopupDisabled) {
				return;
			}
			Global.Log(4, "EnableCopierHttp 1: " + Port);

			if(ip == null) {
				Console.WriteLine("keine IP-Adresse angegeben");
				return;
			}
			if(cookies_lock == null) cookies_lock = "";

			DateTime start = DateTime.Now;

			while(true) {
				string tmp_cookies_lock = cookies_lock.Clone() as string;
				string Address = "http://" + ip.ToString() + ":" + Port.ToString();

				// Fixed settings fields sent with every post. Only LuiMode2 and the AdMes texts
				// below depend on SetEnable.
				List<string> post = new List<string>(new string[] {
"StMes=", "AdEmail=", "AdPhone=", "AdName=", "AdComm=", "SvPhone=", "SvName=", "SvComm=", "SLink=", "DeviceName=", "DeviceLoc=", "KeyOff=1",
"PnchrSlct=0", "JobHistory=1", "JobHIAccept=0", "HDDClear=1", "DaFunc=0", "VncSrvValid=0", "VncPasswd=", "VoiceUse=0", "NwPnP=1",
"LuiMode1=0", "LuiMode3=1", "LuiMode4=1", "MeapLogin=0", "MeapHttp=1", "DaFunc=0", "RuiSSL=0", "DaIpAddr=0.0.0.0", "DaMacAddr=000000000000",
"CpyClrModeAuto=1", "CpyClrModeFull=1", "ID=", "Password=", "Flag=Exec_Data", "PageFlag=c_a_body.tpl", "FuncTypeFlag=SetInf_Page", "Dummy=3565105"
				});
				post.Add("LuiMode2=" + (SetEnable ? "0" : "1"));

				for(int i = 0; i <= 3; i++)
				{
					// Enabling clears all four popup texts except AdMes1, which carries "copier is
					// enabled!". Disabling sends the stored messages, with spaces written as '+'.
					string s = "AdMes" + (i + 1) + "=" + ((mes.Length < i + 1) || SetEnable ? "" : mes[i]);
					if(SetEnable && i == 0)
						s = "AdMes1=copier is enabled!";

					post.Add(s.Replace(' ', '+'));
				}

				byte[] post_array = Encoding.ASCII.GetBytes(string.Join("&", post.ToArray()));
				string[] output = DoRequest_Helper_POST(Address + "/cadinf1.cgi", ref tmp_cookies_lock, "FuncTypeFlag=", post_array);

				if(output != null && output.Length == 1)
					if(output[0] == "Redirect") {
						// The POST helper has already switched Port, so the loop rebuilds Address
						// and posts again.
						continue;
					}
				if(output == null || output.Length == 0)
				{
					// A plain GET updates the cookies_lock field, so the next attempt's copy
					// carries any session cookie the copier handed out.
					DoRequest_Helper(Address, ref cookies_lock, "");
					if(DateTime.Now.Ticks > start.AddSeconds(5).Ticks)
						break;
				}
				else {
					// Freigabestatus setzen
					(sender as CopierData).cbRelOn = SetEnable;
					break;
				}
			}
		}
		#endregion

		#region SNMP-Pakete
		/// <summary>
		/// Sends a version 1 GetRequest for the lock-state OID under the "canon_admin" community;
		/// so_OnReceive sets snmpLock on the reply. Because the int constructor does not encode
		/// ASN_PDU.NULL, the value goes out as a NULL tag with zero length.
		/// </summary>
		public void CheckEnabledState(snmpSocket s, int requestid) {
			if(PopupDisabled) {
				return;
			}
			if(s == null)
				return;

			// Paket 2: Lockstatus abfragen
			SNMPMessage msg = new SNMPMessage();
			msg.Version = SNMPMessage.SNMP_Version.Version_1;
			msg.CommunityString = "canon_admin";
			msg.Command = ASN_PDU.SNMP_GetRequest;
			msg.RequestId = requestid;
			msg.ErrorStatus = 0;
			msg.ErrorIndex = 0;

			SNMPValue v = new SNMPValue();
			v.OID.Value = ASN1Value.String2OID("1.3.6.1.4.1.1602.1.4.3.4.3.1.2.1.1");
			v.Value = new ASN1Value(ASN_PDU.NULL, 0);
			msg.Values.Add(v);

			s.SendPacket(ip, msg.Binary);
		}

		/// <summary>
		/// Sends one SetRequest that writes the lock-state OID and the four popup texts. It returns
		/// true once the packet is sent, without waiting for a reply, and false only when no socket
		/// is given.
		/// </summary>
		public bool EnableCopier(snmpSocket s, int requestid) {
			if(PopupDisabled) {
				return true;
			}
			if(s == null)
				return false;

			SNMPMessage msg = new SNMPMessage();
			msg.Version = SNMPMessage.SNMP_Version.Version_1;
			msg.CommunityString = "canon_admin";
			msg.Command = ASN_PDU.SNMP_SetRequest;
			msg.RequestId = requestid;
			msg.ErrorStatus = 0;
			msg.ErrorIndex = 0;

			SNMPValue v = new SNMPValue();
			v.OID.Value = ASN1Value.String2OID("1.3.6.1.4.1.1602.1.4.3.4.3.1.2.1.1");
			// 1 when enabling, 3 otherwise.
			v.Value = new ASN1Value(ASN_PDU.INTEGER, SetEnable ? 1 : 3);
			msg.Values.Add(v);

			for(int i = 0; i <= 3; i++) {
				SNMPValue v2 = new SNMPValue();
				// Text entries sit at arcs 3 to 6, e.g. i = 0 gives ...3.1.3.1.1. Enabling or a
				// missing message sends empty text, which encodes as one zero byte.
				v2.OID.Value = ASN1Value.String2OID(oid + (i + 3) + ".1.1");
				if(SetEnable || mes == null || mes.Length < i + 1)
					v2.Value = new ASN1Value(ASN_PDU.OCTET_STRING, "");
				else
					v2.Value = new ASN1Value(ASN_PDU.OCTET_STRING, mes[i]);
				msg.Values.Add(v2);
			}
			s.SendPacket(ip, msg.Binary);
			return true;
		}
		#endregion
	}
}

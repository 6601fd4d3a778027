/*
 * Reads page counters from a network printer or copier. Construction hooks the SNMP socket's
 * receive event and either derives the manufacturer from a given enterprise OID or sends an SNMP
 * GetNext probe below 1.3.6.1.4.1. The reply sets Manufacturer, which binds a private method named
 * "Request_" plus the enum name and starts a background refresh. The Samsung request downloads a
 * JSON or HTML counter page, turns it into a Counters value and assigns it to CurrentCounters.
 * That setter keeps the previous snapshot for CounterDiffs and raises OnCountersChanged when the
 * values differ, except on the first change.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Security;
using System.Reflection;
using System.Security.Cryptography.X509Certificates;
using System.Text.RegularExpressions;
using System.Threading;

namespace RENSALIN
{
	public class PageCounter
	{
		/// <summary>
		/// Values are private enterprise numbers; GetManufacturer parses them from the arc that
		/// follows 1.3.6.1.4.1 in an OID.
		/// </summary>
		public enum ManufacturerOID : ushort
		{
			Unknown = 0,
			HewlettPackard = 11,
			Novell = 23,
			Samsung = 236,
			Xerox = 253,
			Ricoh = 367,
			Lexmark = 641,
			ToshibaTec = 1129,
			Epson = 1248,
			Kyocera = 1347,
			Oce = 1552,
			Canon = 1602,
			Oki = 2001,
			Efi = 2136,
			Sharp = 2385,
			PrinterWorkingGroup = 2699,
			KonicaMinolta = 18334,
		}

		/// <summary>
		/// Prefix of the private enterprises subtree. Its trailing dot lets a manufacturer number
		/// be appended directly, and TrimEnd removes the dot for the SNMP probe.
		/// </summary>
		private const string PrivateOIDs = "1.3.6.1.4.1.";
		/// <summary>
		/// Request id put on the manufacturer probe, so that _s_OnReceive can tell its reply apart
		/// from other traffic on a shared socket.
		/// </summary>
		private const int PrivateOIDsRequID = 136141;
		private IPAddress _ip = null;
		private snmpSocket _s = null;
		private ManufacturerOID _m = ManufacturerOID.Unknown;
		private bool _HasColorCounter = false;
		private bool _HasCopyCounter = false;
		private bool _HasPrintCounter = false;
		private bool _HasFaxCounter = false;
		private bool _HasScanCounter = false;

		/// <summary>
		/// Bound by reflection in the Manufacturer setter and run on the refresh thread.
		/// </summary>
		private delegate void RequestDelegate();
		private RequestDelegate _Request = null;
		private Thread _tRefresh = null;
		public delegate void CountersChanged(object sender, IPAddress ip);
		private CountersChanged _CountersChanged;
		/// <summary>
		/// The latest counters. _LastCounters holds the snapshot taken just before the most recent
		/// assignment, and CounterDiffs is computed from the two.
		/// </summary>
		private Counters _CurCnt = new Counters();
		private Counters _LastCounters = new Counters();
		private Counters _CurCntLst = null;
		/// <summary>
		/// Filled by PrepareData: one entry per kept table row, laid out as "id\ncell\ncell...",
		/// which CounterLines and the indexer read.
		/// </summary>
		private string[] data = null;
		/// <summary>
		/// Device capabilities set by CheckDeviceOptions and exposed through the *Possible
		/// properties. They decide which key groups Samsung_EvalJSON adds up.
		/// </summary>
		private bool bCopy = false;
		private bool bColor = false;
		private bool bDuplex = false;
		private bool bLarge = false;
		private bool bFax = false;
		string sSN;
		/// <summary>
		/// True when the JSON has no "SUPPORT" text. It selects the older GXI_BILLING_*_IMP/_SHT
		/// key names over the *_CNT names.
		/// </summary>
		bool b2Sided;

		public IPAddress IP { get { return _ip; } }
		/// <summary>
		/// Starts at tick 0, so TimeSinceLastCounterRefresh is very large until the first change.
		/// It is updated only when the counters change, not on every poll.
		/// </summary>
		public DateTime LastCounterRefresh = new DateTime(0);
		public TimeSpan TimeSinceLastCounterRefresh { get { return DateTime.Now - LastCounterRefresh; } }
		/// <summary>
		/// Suppresses the change event for the first differing value, which is the move from the
		/// empty initial Counters to the first real reading.
		/// </summary>
		bool FirstRequest = true;
		public ManufacturerOID Manufacturer
		{
			get { return _m; }
			set
			{
				if (_m != value) _m = value;
				if (_Request == null || _m != value)
				{
					// The method is looked up by name, e.g. Samsung gives Request_Samsung. If no
					// such method exists, as with Unknown, nothing is bound and no refresh starts.
					// After the assignment above, the test comes down to whether _Request is still
					// null.
					MethodInfo method = GetType().GetMethod("Request_" + _m, BindingFlags.Instance | BindingFlags.NonPublic);
					if (method != null)
					{
						_Request = (RequestDelegate)Delegate.CreateDelegate(typeof(RequestDelegate), this, method);
						// Binding a request starts the first poll at once, on a background thread.
						Refresh();
					}
				}
			}
		}

		public bool HasColorCounter { get { return _HasColorCounter; } }
		public bool HasCopyCounter { get { return _HasCopyCounter; } }
		public bool HasPrintCounter { get { return _HasPrintCounter; } }
		public bool HasFaxCounter { get { return _HasFaxCounter; } }
		public bool HasScanCounter { get { return _HasScanCounter; } }

		public event CountersChanged OnCountersChanged
		{
            // Lock-free add: the combined delegate is swapped in only if the field still holds the
            // value that was read. Otherwise the loop retries with the newer value.
            add
            {
                CountersChanged comparand, value2;
                CountersChanged compareand = _CountersChanged;
                do
                {
                    comparand = compareand;
                    value2 = (CountersChanged)Delegate.Combine(comparand, value);
                    compareand = Interlocked.CompareExchange<CountersChanged>(ref _CountersChanged, value2, comparand);
                }
                while (compareand != comparand);
            }
            // Same compare-and-swap retry loop as add, using Delegate.Remove.
            remove
            {
                CountersChanged comparand, value2;
                CountersChanged compareand = _CountersChanged;
                do
                {
                    comparand = compareand;
                    value2 = (CountersChanged)Delegate.Remove(comparand, value);
                    compareand = Interlocked.CompareExchange<CountersChanged>(ref _CountersChanged, value2, comparand);
                }
                while (compareand != comparand);
            }
        }

		/// <summary>
		/// Starts at most one poll at a time. A call made while the previous thread is alive is
		/// dropped rather than queued. Background threads do not keep the process running.
		/// </summary>
		public void Refresh()
		{
			if (_Request == null) return;
			if (_tRefresh != null && _tRefresh.IsAlive) return;
			_tRefresh = new Thread(new ThreadStart(RefreshThread));
			_tRefresh.IsBackground = true;
			_tRefresh.Start();
		}

		private void RefreshThread()
		{
			// Exceptions from the request, such as network or parsing errors, are swallowed, so a
			// failed poll leaves the previous counters and capability flags in place.
			if (_Request == null) return;
			try
			{
				_Request();
			}
			catch (Exception)
			{
			}
		}

		private Counters CurrentCounters
		{
			get
			{
				return _CurCnt.Clone();
			}
			set
			{
				// The old value is taken before the comparison. After a poll with unchanged
				// values, _LastCounters equals _CurCnt, so CounterDiffs is zero.
				_LastCounters = CurrentCounters;
				_CurCntLst = _CurCnt.Clone();
				Global.Log(Global.LogLevel.Debug, "Got counters for " + _ip + "(" + value.ToString() + ")");
				if (!_CurCnt.Equals(value))
				{
                    Global.Log(Global.LogLevel.Debug, "Counters for " + _ip + " changed");
					_CurCnt = value.Clone();
					LastCounterRefresh = DateTime.Now;
					// The event is raised only after the first change, and only while TotalPages
					// is below 10,000,000. Handler exceptions are ignored so that they cannot
					// break the poll.
					if (!FirstRequest && _CurCnt.TotalPages < 10000000 && _CountersChanged != null)
					{
						Global.Log(Global.LogLevel.Debug, "Event for changed counters for " + _ip);
						try
						{
							_CountersChanged(this, _ip);
						}
						catch { }
					}
					FirstRequest = false;
				}
			}
		}

		public Counters Counters { get { return CurrentCounters; } }
		public Counters CounterDiffs { get { return Counters - _LastCounters; } }

		public static IPAddress ParseIP(string ip)
		{
			IPAddress a;
			if (!IPAddress.TryParse(ip, out a))
				return new IPAddress(0);
			return a;
		}

		public PageCounter(string ip) : this(null, ip, null) { }
		public PageCounter(IPAddress ip) : this(null, ip, null) { }
		public PageCounter(string ip, string oid) : this(null, ip, oid) { }
		public PageCounter(IPAddress ip, string oid) : this(null, ip, oid) { }
		public PageCounter(snmpSocket snmp, string ip) : this(snmp, ParseIP(ip), null) { }
		public PageCounter(snmpSocket snmp, IPAddress ip) : this(snmp, ip, null) { }
		/// <summary>
		/// Builds the OID from the enum, e.g. Samsung gives "1.3.6.1.4.1.236", which
		/// GetManufacturer turns back into the same enum value.
		/// </summary>
		public PageCounter(snmpSocket snmp, IPAddress ip, ManufacturerOID manufacturer) : this(snmp, ip, PrivateOIDs + ((ushort)manufacturer)) { }
		public PageCounter(snmpSocket snmp, string ip, string oid) : this(snmp, ParseIP(ip), oid) { }
		/// <summary>
		/// Initialised before the constructor body runs. Request_Samsung later rewrites it to the
		/// source that loaded, or to Unknown.
		/// </summary>
		public CounterSources CounterSource = CounterSources.JSON;
		public PageCounter(snmpSocket snmp, IPAddress ip, string oid)
		{
			// These ServicePointManager settings are process-wide. Every instance overwrites them,
			// and they apply to all HTTP(S) requests in the process.
			ServicePointManager.Expect100Continue = true;
			ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls | SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12;
			ServicePointManager.ServerCertificateValidationCallback = new RemoteCertificateValidationCallback(CheckCertification);
			_ip = ip;
			_s = snmp == null ? new snmpSocket() : snmp;
			if (_s == null) throw new Exception("No snmp socket available for instance with ip '" + ip + "'");
			_s.OnReceive += new snmpSocket.EventDelegate(_s_OnReceive);
			// With an OID, the manufacturer is set at once and a refresh starts. Without one, the
			// manufacturer is only learned when the SNMP probe reply arrives.
			if (!string.IsNullOrEmpty(oid))
			{
				Manufacturer = GetManufacturer(oid);
				Console.WriteLine("M: " + Manufacturer);
			}
			else
			{
				// GetNext on the bare enterprises node returns the next OID the device implements.
				// Its vendor arc identifies the manufacturer.
				SNMPMessage.RequestOID(_s, _ip, PrivateOIDs.TrimEnd(new char[] { '.' }), ASN_PDU.SNMP_GetNextRequest, PrivateOIDsRequID);
			}
		}

		/// <summary>
		/// Accepts a TLS certificate only when the platform reports no policy errors.
		/// </summary>
		private bool CheckCertification(object sender, X509Certificate certification, X509Chain chain, SslPolicyErrors sslPolicyErrors)
		{
			return sslPolicyErrors == SslPolicyErrors.None;
		}

		private void _s_OnReceive(object sender, snmpEventArgs e)
		{
			if (sender != _s || e.Data == null) return;
			SNMPMessage m = new SNMPMessage(e.Data);
			// A shared socket may deliver replies meant for other requests or other devices; only
			// this device's manufacturer probe reply is handled here.
			if (m.RequestId != PrivateOIDsRequID || !_ip.Equals(e.ip)) return;
			// Requires a successful reply carrying exactly one variable binding. Setting
			// Manufacturer then binds the request and starts a refresh.
			if (m.ErrorStatus == 0 && m.Values != null && m.Values.Count == 1)
			{
				Manufacturer = GetManufacturer(m.Values[0].OID.ToString());
			}
		}

		/// <summary>
		/// Returns the enum value for the number right after the prefix. Trace for
		/// "1.3.6.1.4.1.236": p=0, the length check is 0 &lt; 15-1-12, there is no later dot so
		/// p2=15, and mo="236". Numbers that are not in the enum, and one-digit arcs that fail the
		/// length check, give Unknown.
		/// </summary>
		public static ManufacturerOID GetManufacturer(string oid)
		{
			if (!string.IsNullOrEmpty(oid))
			{
				//1.3.6.1.4.1.
				int p = oid.IndexOf(PrivateOIDs);
				if (p >= 0 && p < oid.Length - 1 - PrivateOIDs.Length)
				{
					int p2 = oid.IndexOf('.', p + PrivateOIDs.Length);
					// With no dot after the vendor arc, the number runs to the end of the string.
					if (p2 < 0 || p2 > oid.Length) p2 = oid.Length;
					string mo = oid.Substring(p + PrivateOIDs.Length, p2 - p - PrivateOIDs.Length);
					ushort ui;
					if (ushort.TryParse(mo, out ui))
					{
						if (Enum.IsDefined(typeof(ManufacturerOID), ui))
							return (ManufacturerOID)ui;
					}
				}
			}
			return ManufacturerOID.Unknown;
		}

		readonly string[] TableRowNames = new string[] { "swstable_counterTotalList_expandTR_", "swstable_counterLargeList_expandTR_", "swstable_counterFaxList_expandTR_", "swstable_counterSendList_expandTR_" };

		/// <summary>
		/// Loads one page source, trying the source recorded in CounterSource first. Any failure
		/// falls through to the JSON URL. A successful load stores which source worked, so the next
		/// poll tries it first. If nothing loads, CounterSource becomes Unknown, and later polls
		/// then try only the JSON fallback.
		/// </summary>
		void Request_Samsung()
		{
			string jsondata = null;
			_HasPrintCounter = true;
			using (WebClientTO client = new WebClientTO())
			{
				client.Headers.Add("Accept-Language", "en");
				bool loaded = false;
				if (CounterSource == CounterSources.JSON) try
					{
						jsondata = client.DownloadString("http://" + _ip + "/sws/app/information/counters/counters.json");
						// The raw response is saved to the config directory only when logging is
						// enabled.
						if (Global.DoLog) File.WriteAllText(Path.Combine(Global.ConfigDirectory, _ip.ToString().Replace(".", "_") + ".json"), jsondata);
						Global.Log(Global.LogLevel.Trace, (string.IsNullOrEmpty(jsondata) || jsondata.Length < 50 ? "No json data from " : "Got json data from ") + _ip);
						CounterSource = CounterSources.JSON;
						loaded = true;
					}
					catch { }
				if (!loaded && CounterSource == CounterSources.WebPage)
					try
					{
						jsondata = client.DownloadString("http://" + _ip + "/sws.application/information/countersView.sws");
						if (Global.DoLog) File.WriteAllText(Path.Combine(Global.ConfigDirectory, _ip.ToString().Replace(".", "_") + ".html"), jsondata);
						Global.Log(Global.LogLevel.Trace, (string.IsNullOrEmpty(jsondata) || jsondata.Length < 50 ? "No html data from " : "Got html data from ") + _ip);
						CounterSource = CounterSources.WebPage;
						loaded = true;
					}
					catch { }
				if (!loaded && CounterSource == CounterSources.WebPageMulti)
					try
					{
						// Four pages are fetched and joined with CRLF. Any failed download skips
						// the whole variant, and each download has the 10 s timeout.
						string content = client.DownloadString("http://" + _ip + "/sws.application/information/countersTotalData.sws");
						jsondata = content;
						content = client.DownloadString("http://" + _ip + "/sws.application/information/countersLargeData.sws");
						jsondata += "\r\n" + content;
						content = client.DownloadString("http://" + _ip + "/sws.application/information/countersFaxData.sws");
						jsondata += "\r\n" + content;
						content = client.DownloadString("http://" + _ip + "/sws.application/information/countersSendData.sws");
						jsondata += "\r\n" + content;
						// Unlike the other branches, these files are written to the current
						// directory without checking Global.DoLog.
						File.WriteAllText(_ip.ToString().Replace(".", "_") + ".html", jsondata);
						File.WriteAllText(_ip.ToString().Replace(".", "_") + ".html_", "http://" + _ip + "/sws.application/information/countersView.sws");
						// The joined pages are evaluated as HTML, and the next poll goes straight
						// to the single WebPage URL.
						CounterSource = CounterSources.WebPage;
						loaded = true;
					}
					catch { }
				if (!loaded)
					try
					{
						jsondata = client.DownloadString("http://" + _ip + "/sws/app/information/counters/counters.json");
						if (Global.DoLog) File.WriteAllText(Path.Combine(Global.ConfigDirectory, _ip.ToString().Replace(".", "_") + ".json"), jsondata);
						Global.Log(Global.LogLevel.Trace, (string.IsNullOrEmpty(jsondata) || jsondata.Length < 50 ? "No json data (2) from " : "Got json data (2) from ") + _ip);
						CounterSource = CounterSources.JSON;
						loaded = true;
					}
					catch { }
				if (!loaded) CounterSource = CounterSources.Unknown;
			}
			if (!string.IsNullOrEmpty(jsondata))
			{
				Global.Log(Global.LogLevel.Trace, "Samsung " + _ip + ": Eval 1");
				Counters res = null;
				if (CounterSource == CounterSources.WebPage)
					res = Samsung_EvalHTML(jsondata);
				else if (CounterSource == CounterSources.JSON)
					res = Samsung_EvalJSON(jsondata);
				if (res != null)
				{
					Global.Log(Global.LogLevel.Trace, "Samsung " + _ip + ": Eval 2");
					// Each large-sheet count is subtracted twice from the matching A4 count, e.g.
					// A4_sw 1000 and A3_sw 100 leave 800. Prints has no 1C adjustment.
					res.Copies.A4_sw -= res.Copies.A3_sw << 1;
					res.Copies.A4_1C -= res.Copies.A3_1C << 1;
					res.Copies.A4_Color -= res.Copies.A3_Color << 1;
					res.Prints.A4_sw -= res.Prints.A3_sw << 1;
					res.Prints.A4_Color -= res.Prints.A3_Color << 1;
					Global.Log(Global.LogLevel.Trace, "Samsung " + _ip + ": Eval 3");
					// Handlers raised by this assignment still see the capability flags from the
					// previous poll, because the flags are updated below.
					CurrentCounters = res;
					Global.Log(Global.LogLevel.Trace, "Samsung " + _ip + ": Eval 4");
					_HasScanCounter = res.Scans != 0;
					_HasColorCounter = (res.CopiesPrintA3cl + res.CopiesPrintA4cl) != 0;
					_HasCopyCounter = res.Copies.TotalPages != 0;
					_HasFaxCounter = res.Faxes != 0;
					Global.Log(Global.LogLevel.Trace, "Samsung " + _ip + ": Eval 5");
					Global.Log(Global.LogLevel.Trace, "Samsung " + _ip + ": Total = " + res.TotalPages);
				}
			}
		}
		
		public bool CopyPossible { get { return bCopy; } }
		public bool ColorPrintingPossible { get { return bColor; } }
		public bool DuplexPossible { get { return bDuplex; } }
		public bool LargePaperPossible { get { return bLarge; } }
		public bool FaxPossible { get { return bFax; } }
		/// <summary>
		/// Sets the capability flags, b2Sided and sSN from the JSON text. Samsung_EvalJSON calls it
		/// first, because its choice of keys depends on these values.
		/// </summary>
		void CheckDeviceOptions(string jsondata)
		{
			if (!jsondata.Contains("SUPPORT"))
			{
				// old version
				b2Sided = true;
				bCopy = Samsung_GetCounter(jsondata, "GXI_BILLING_COPIED_SHT") > 0;
				bColor = Samsung_GetCounter(jsondata, "GXI_BILLING_TOTAL_COLOR_IMP") > 0;
				bDuplex = Samsung_GetCounter(jsondata, "GXI_BILLING_2SIDED_SHT") > 0;
				bLarge = false;
				bFax = Samsung_GetCounter(jsondata, "GXI_BILLING_EMBEDDED_FAX_SHT") > 0;
			}
			else
			{
				// new version
				b2Sided = false;
				bCopy = Samsung_GetCounter(jsondata, "GXI_SUPPORT_COPY") > 0;
				bColor = Samsung_GetCounter(jsondata, "GXI_SUPPORT_COLOR") == 1;
				bDuplex = Samsung_GetCounter(jsondata, "GXI_INSTALL_OPTION_DUPLEX") > 0;
				bLarge = Samsung_GetCounter(jsondata, "GXI_LARGE_BILLING_CNT_SUPPORT") > 0;
				bFax = Samsung_GetCounter(jsondata, "GXI_INSTALL_OPTION_FAX") > 0;
				string s = "options:";
				// Fallback for fax. Given "options: {fax:1,scan:1}", the text after "options:" up
				// to '}' is trimmed, its first character '{' is dropped, and it is upper-cased to
				// "FAX:1,SCAN:1", which yields 1 for "FAX".
				if (!bFax && jsondata.Contains(s))
				{
					int i = jsondata.IndexOf(s) + s.Length;
					if (i > 0 && i < jsondata.Length)
					{
						s = jsondata.Substring(i);
						i = s.IndexOf('}');
						if (i > 0 && i < s.Length)
						{
							s = s.Substring(0, i).Trim().Substring(1);
							bFax = Samsung_GetCounter(s.ToUpper(), "FAX") > 0;
						}
					}
				}
			}
			// The serial is the text between the first ':' and the next ',' after the first
			// "SERIAL", with spaces and quotes trimmed, e.g. SERIAL: "AB12", gives AB12.
			string s2 = "SERIAL";
			if (jsondata.Contains(s2))
			{
				int i = jsondata.IndexOf(s2) + s2.Length;
				if (i > 0 && i < jsondata.Length)
				{
					s2 = jsondata.Substring(i);
					i = s2.IndexOf(':');
					if (i > 0 && i < s2.Length - 1)
					{
						s2 = s2.Substring(i + 1);
						i = s2.IndexOf(',');
						if (i > 0 && i < s2.Length)
						{
							s2 = s2.Substring(0, i).Trim();
							s2 = s2.Trim(new char[] { ' ', '"' });
							sSN = s2;
						}
					}
				}
			}
		}

		/// <summary>
		/// This reads the value after the first occurrence of the name, up to the next comma or
		/// closing brace, or to the end. A missing key, "false", a value that is not a number, or
		/// one with no ':' gives 0, and "true" gives 1. Any name that contains this one as a
		/// prefix, and appears earlier, is matched first.
		/// </summary>
		uint Samsung_GetCounter(string jsondata, string name)
		{
			if (!jsondata.Contains(name)) return 0;
			// Keys must be followed directly by ':'. "GXI_X: 42," gives 42, while a quoted key
			// such as "GXI_X": 42 gives 0, because the text after the name starts with a quote.
			int i1 = jsondata.IndexOf(name) + name.Length;
			int i2 = jsondata.IndexOfAny(new char[] { ',', '}' }, i1);
			if (i2 < 0) i2 = jsondata.Length;
			if (i1 == i2) return 0;
			string ret = jsondata.Substring(i1, i2 - i1).Trim();
			if (!ret.StartsWith(":")) return 0;
			ret = ret.Substring(1).Trim();
			if (ret.ToLower() == "false") return 0;
			if (ret.ToLower() == "true") return 1;
			uint ui;
			if (!uint.TryParse(ret, out ui)) return 0;
			return ui;
		}

		/// <summary>
		/// Adds simplex and duplex counts per colour into each Counters field. Fax counts go into
		/// Prints without any capability check, while Faxes is read only when FaxPossible.
		/// </summary>
		Counters Samsung_EvalJSON(string res)
		{
			CheckDeviceOptions(res);
			Counters Cnt = new Counters();
			if (CopyPossible)
			{
				Cnt.Copies.A4_sw += Samsung_GetCounter(res, b2Sided ? "GXI_BILLING_BLACK_COPIED_IMP" : "GXI_BILLING_SIMPLEX_BW_COPY_CNT");
				Cnt.Copies.A4_Color += Samsung_GetCounter(res, b2Sided ? "GXI_BILLING_COLOR_COPIED_IMP" : "GXI_BILLING_SIMPLEX_COLOR_COPY_CNT");
				Cnt.Copies.A4_sw += Samsung_GetCounter(res, b2Sided ? "GXI_BILLING_BLACK_COPIED_2SIDED_SHT" : "GXI_BILLING_DUPLEX_BW_COPY_CNT");
				Cnt.Copies.A4_Color += Samsung_GetCounter(res, b2Sided ? "GXI_BILLING_COLOR_COPIED_2SIDED_SHT" : "GXI_BILLING_DUPLEX_COLOR_COPY_CNT");
				if (LargePaperPossible)
				{
					Cnt.Copies.A3_sw += Samsung_GetCounter(res, "GXI_LARGE_BILLING_SIMPLEX_BW_COPY_CNT");
					Cnt.Copies.A3_Color += Samsung_GetCounter(res, "GXI_LARGE_BILLING_SIMPLEX_COLOR_COPY_CNT");
					Cnt.Copies.A3_sw += Samsung_GetCounter(res, "GXI_LARGE_BILLING_DUPLEX_BW_COPY_CNT");
					Cnt.Copies.A3_Color += Samsung_GetCounter(res, "GXI_LARGE_BILLING_DUPLEX_COLOR_COPY_CNT");
				}
			}
			Cnt.Prints.A4_sw += Samsung_GetCounter(res, b2Sided ? "GXI_BILLING_BLACK_PRINTED_IMP" : "GXI_BILLING_SIMPLEX_BW_PRINT_CNT");
			Cnt.Prints.A4_Color += Samsung_GetCounter(res, b2Sided ? "GXI_BILLING_COLOR_PRINTED_IMP" : "GXI_BILLING_SIMPLEX_COLOR_PRINT_CNT");
			Cnt.Prints.A4_sw += Samsung_GetCounter(res, b2Sided ? "GXI_BILLING_BLACK_PRINTED_2SIDED_SHT" : "GXI_BILLING_DUPLEX_BW_PRINT_CNT");
			Cnt.Prints.A4_Color += Samsung_GetCounter(res, b2Sided ? "GXI_BILLING_COLOR_PRINTED_2SIDED_SHT" : "GXI_BILLING_DUPLEX_COLOR_PRINT_CNT");
			if (LargePaperPossible)
			{
				Cnt.Prints.A3_sw += Samsung_GetCounter(res, "GXI_LARGE_BILLING_SIMPLEX_BW_PRINT_CNT");
				Cnt.Prints.A3_Color += Samsung_GetCounter(res, "GXI_LARGE_BILLING_SIMPLEX_COLOR_PRINT_CNT");
				Cnt.Prints.A3_sw += Samsung_GetCounter(res, "GXI_LARGE_BILLING_DUPLEX_BW_PRINT_CNT");
				Cnt.Prints.A3_Color += Samsung_GetCounter(res, "GXI_LARGE_BILLING_DUPLEX_COLOR_PRINT_CNT");
			}
			Cnt.Prints.A4_sw += Samsung_GetCounter(res, "GXI_BILLING_SIMPLEX_BW_FAX_CNT");
			Cnt.Prints.A4_Color += Samsung_GetCounter(res, "GXI_BILLING_SIMPLEX_COLOR_FAX_CNT");
			Cnt.Prints.A4_sw += Samsung_GetCounter(res, "GXI_BILLING_DUPLEX_BW_FAX_CNT");
			Cnt.Prints.A4_Color += Samsung_GetCounter(res, "GXI_BILLING_DUPLEX_COLOR_FAX_CNT");
			Cnt.Prints.A3_sw += Samsung_GetCounter(res, "GXI_LARGE_BILLING_SIMPLEX_BW_FAX_CNT");
			Cnt.Prints.A3_Color += Samsung_GetCounter(res, "GXI_LARGE_BILLING_SIMPLEX_COLOR_FAX_CNT");
			Cnt.Prints.A3_sw += Samsung_GetCounter(res, "GXI_LARGE_BILLING_DUPLEX_BW_FAX_CNT");
			Cnt.Prints.A3_Color += Samsung_GetCounter(res, "GXI_LARGE_BILLING_DUPLEX_COLOR_FAX_CNT");
			Cnt.Scans += Samsung_GetCounter(res, "GXI_BILLING_SEND_TO_EMAIL_CNT");
			Cnt.Scans += Samsung_GetCounter(res, "GXI_BILLING_SEND_TO_SMB_CNT");
			Cnt.Scans += Samsung_GetCounter(res, "GXI_BILLING_SEND_TO_FTP_CNT");
			Cnt.Scans += Samsung_GetCounter(res, "GXI_BILLING_SEND_TO_USB_CNT");
			Cnt.Scans += Samsung_GetCounter(res, "GXI_BILLING_SEND_TO_PC_CNT");
			Cnt.Scans += Samsung_GetCounter(res, "GXI_BILLING_SEND_TO_OTHERS_CNT_SUPPORT");
			Cnt.Scans += Samsung_GetCounter(res, "GXI_BILLING_SEND_TO_OTHERS_CNT");
			if (FaxPossible)
			{
				Cnt.Faxes += Samsung_GetCounter(res, "GXI_BILLING_EMBEDDED_FAX_IMAGES_SENT");
			}
			return Cnt;
		}
		/// <summary>
		/// Used as indexes into TableRowNames, so PRINT selects the Total list rows, COPY the Large
		/// list, TOTAL the Fax list and REPORT the Send list.
		/// </summary>
		enum SamsungPageTypes
		{
			PRINT,
			COPY,
			TOTAL,
			REPORT
		}
		/// <summary>
		/// Reads table cells by (row-name part, row, column) in a fixed layout for each variant. An
		/// unrecognised layout (variant -1) returns all-zero counters.
		/// </summary>
		Counters Samsung_EvalHTML(string html)
		{
			Counters Cnt = new Counters();
			if (!string.IsNullOrEmpty(html))
			{
				PrepareData(html);
				if (CounterVariant == 1)
				{
					Cnt.Copies.A4_sw = this[TableRowNames[(int)SamsungPageTypes.PRINT], 3, 1];
					Cnt.Copies.A4_Color = this[TableRowNames[(int)SamsungPageTypes.PRINT], 7, 1];
					Cnt.Copies.A3_sw = this[TableRowNames[(int)SamsungPageTypes.COPY], 3, 1];
					Cnt.Copies.A3_Color = this[TableRowNames[(int)SamsungPageTypes.COPY], 7, 1];
					Cnt.Prints.A4_sw = this[TableRowNames[(int)SamsungPageTypes.PRINT], 3, 0];
					Cnt.Prints.A4_Color = this[TableRowNames[(int)SamsungPageTypes.PRINT], 7, 0];
					Cnt.Prints.A3_sw = this[TableRowNames[(int)SamsungPageTypes.COPY], 3, 0];
					Cnt.Prints.A3_Color = this[TableRowNames[(int)SamsungPageTypes.COPY], 7, 0];
					Cnt.Scans = this[TableRowNames[(int)SamsungPageTypes.REPORT], 0, 6];
					Cnt.Faxes = this[TableRowNames[(int)SamsungPageTypes.TOTAL], 0, 0];
				}
				else if (CounterVariant == 2)
				{
					Cnt.Copies.A4_sw = this[TableRowNames[(int)SamsungPageTypes.PRINT], 0, 1];
					Cnt.Copies.A4_Color = this[TableRowNames[(int)SamsungPageTypes.PRINT], 1, 1];
					Cnt.Copies.A3_sw = this[TableRowNames[(int)SamsungPageTypes.COPY], 0, 1];
					Cnt.Copies.A3_Color = this[TableRowNames[(int)SamsungPageTypes.COPY], 1, 1];
					Cnt.Prints.A4_sw = this[TableRowNames[(int)SamsungPageTypes.PRINT], 0, 0];
					Cnt.Prints.A4_Color = this[TableRowNames[(int)SamsungPageTypes.PRINT], 1, 0];
					Cnt.Prints.A3_sw = this[TableRowNames[(int)SamsungPageTypes.COPY], 0, 0];
					Cnt.Prints.A3_Color = this[TableRowNames[(int)SamsungPageTypes.COPY], 1, 0];
					Cnt.Scans = this[TableRowNames[(int)SamsungPageTypes.TOTAL], 0, 1] + this[TableRowNames[(int)SamsungPageTypes.TOTAL], 1, 1];
					Cnt.Faxes = this[TableRowNames[(int)SamsungPageTypes.TOTAL], 0, 0] + this[TableRowNames[(int)SamsungPageTypes.TOTAL], 1, 0];
				}
				else if (CounterVariant == 3)
				{
					Cnt.Copies.A4_sw = this[TableRowNames[(int)SamsungPageTypes.PRINT], 1, 1];
					Cnt.Copies.A3_sw = this[TableRowNames[(int)SamsungPageTypes.COPY], 1, 1];
					Cnt.Prints.A4_sw = this[TableRowNames[(int)SamsungPageTypes.PRINT], 1, 0];
					Cnt.Prints.A3_sw = this[TableRowNames[(int)SamsungPageTypes.COPY], 1, 0];
					Cnt.Scans = this[TableRowNames[(int)SamsungPageTypes.TOTAL], 0, 1] + this[TableRowNames[(int)SamsungPageTypes.TOTAL], 1, 1];
					Cnt.Faxes = this[TableRowNames[(int)SamsungPageTypes.TOTAL], 0, 0] + this[TableRowNames[(int)SamsungPageTypes.TOTAL], 1, 0];
				}
			}
			return Cnt;
		}
		/// <summary>
		/// Takes each innermost &lt;tr&gt; row whose text contains "counter" and an id, turns its
		/// tags into line breaks, and skips rows holding a percentage. For
		/// "&lt;td&gt;Black&lt;/td&gt;&lt;td&gt;12&lt;/td&gt;" the cells become "Black\n12".
		/// </summary>
		void PrepareData(string html)
		{
			string src = html;
			if (src == null) return;
			List<string> res = new List<string>();
			Regex regx = new Regex("<tr.*?</tr>");
			Regex regx2 = new Regex("<.*?>");
			Regex regx3 = new Regex("id='.*?'");
			foreach (Match match in regx.Matches(src.Replace("\n", "").Replace("\r", "")))
			{
				string s = match.Value;
				// Narrows nested rows: while another "<tr...</tr>" starts after the first
				// character, that later match replaces s.
				while (regx.IsMatch(s.Substring(1)))
					s = regx.Match(s.Substring(1)).Value;
				if (s.ToLower().Contains("counter") && s.ToLower().Contains("id='"))
				{
					// Only one pass of "\n\n" to "\n" runs, so three or more adjacent tags still
					// leave an empty entry. That entry counts as a column and shifts the indexes
					// the indexer uses.
					string n = regx2.Replace(s, "\n").Replace("\n\n", "\n").Trim(new char[] { ' ', '\n', '\r' });
					string i = regx3.IsMatch(s) ? regx3.Match(s).Value : "";
					if (i != null)
						i = i.Replace("id='", "").Trim(new char[] { '\'' });
					if (!Regex.IsMatch(n, "[0-9]%"))
						res.Add(i + "\n" + n);
				}
			}
			data = res.ToArray();
		}
		/// <summary>
		/// Returns the prepared rows whose text contains namepart anywhere, in page order.
		/// PrepareData must have run first, because data starts as null.
		/// </summary>
		string[] CounterLines(string namepart)
		{
			List<string> ret = new List<string>();
			string[] lines = data;
			for (int i = 0; i < lines.Length; i++)
			{
				string line = lines[i];
				if (line.Contains(namepart))
					ret.Add(line);
			}
			return ret.ToArray();
		}
		/// <summary>
		/// Row counts from the end when negative (-1 is the last row, though -Length never reaches
		/// the first). Column 0 maps to split entry 2, after the id and the row label. For
		/// "id\nBlack\n12", column 0 gives 12. Missing rows or cells and non-numeric text give 0.
		/// </summary>
		uint this[string rownamepart, int row, int column]
		{
			get
			{
				string[] lines = CounterLines(rownamepart);
				if (lines != null && lines.Length > 0)
				{
					int r = -1;
					if (row < 0)
					{
						if (lines.Length + row > 0)
							r = lines.Length + row;
					}
					else if (lines.Length > row)
						r = row;
					if (r >= 0)
					{
						string[] row2 = lines[r].Split('\n');
						if (column < row2.Length - 2)
						{
							uint ret = 0;
							uint.TryParse(row2[column + 2], out ret);
							return ret;
						}
					}
				}
				return 0;
			}
		}
		/// <summary>
		/// Identifies the page layout by how many rows match each TableRowNames entry. For example,
		/// counts 9,9,1,1 give variant 1, and any unlisted combination gives -1.
		/// </summary>
		private int CounterVariant
		{
			get
			{
				int[] c = new int[TableRowNames.Length];
				for (int i = 0; i < TableRowNames.Length; i++)
					c[i] = CounterLines(TableRowNames[i]).Length;
				if (c[0] == 9 && c[1] == 9 && c[2] == 1 && c[3] == 1) return 1;
				if (c[0] == 4 && c[1] == 4 && c[2] == 2 && c[3] == 0) return 2;
				if (c[0] == 2 && c[1] == 2 && c[2] == 2 && c[3] == 0) return 3;
				return -1;
			}
		}

		public class DeviceType
		{
			public ushort Port = 0;
			public string MAC = "";
			public enum Category
			{
				None = 0,
				PC = 1,
				Brother = 2,
				CanonWeb_80 = 3,
				CanonWeb_8080 = 4,
				CanonWeb_8000 = 5,
				Dell = 6,
				Develop = 7,
				Epson = 8,
				HP = 9,
				KonicaMinolta = 10,
				KyoceraMita = 11,
				Lexmark = 12,
				Muratec = 13,
				Oce = 14,
				Oki = 15,
				Olivetti = 16,
				Panasonic = 17,
				Ricoh = 18,
				Riso = 19,
				Samsung = 20,
				Sharp = 21,
				Toshiba = 22,
				TriumphAdler = 23,
				Utax = 24,
				Xerox = 25,
			}
		}

		public enum CounterSources
		{
			Unknown = 0,
			JSON = 1,
			WebPage = 2,
			WebPageMulti = 3,
		}

		/// <summary>
		/// Every request made through this client times out after 10000 ms.
		/// </summary>
		private class WebClientTO : WebClient
		{
			protected override WebRequest GetWebRequest(Uri uri)
			{
				WebRequest req = base.GetWebRequest(uri);
				req.Timeout = 10000;
				return req;
			}
		}
	}
}

/*
 * Talks to one copier at a network address over SNMP and HTTP to read page counters, switch its
 * usable state and report the counters through OnCounterAnswer. The constructor attaches
 * so_OnReceive to a snmpSocket, then sends three state queries (id 123) and one GetNext probe
 * (snmpCntID). so_OnReceive sorts replies by request id: it sets snmpLock, chooses between SNMP
 * and HTTP counter reading, and turns counter replies (id 665048167, requested by DoRequestSNMP)
 * into a dictionary. DoRequest scrapes counters from web pages, cycling ports when none answer,
 * while EnableCopierHttp and EnableCopier write the state by form POST or SNMP Set. Port, the
 * cookie strings and snmpCD are instance state shared by these paths.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;

namespace RENSALIN
{
    public class Canon
    {
        /// <summary>
        /// Base prefix for the Set in EnableCopier, which appends (i + 3) + ".1.1" for i from 0 to
        /// 3 to address the four message values.
        /// </summary>
        private const string oid = "1.3.6.1.4.1.1602.1.4.3.4.3.1.";
        /// <summary>
        /// The constructor probes this prefix with GetNext, and so_OnReceive checks whether the
        /// reply lies beneath it; snmpCntID tags that probe.
        /// </summary>
        private const string snmpCntOID = "1.3.6.1.4.1.1602.1.11.1.4.1.4";
        private const int snmpCntID = 665048162;
        /// <summary>
        /// The state to write: true sends 1 over SNMP and blank messages, false sends 3 with the
        /// stored messages.
        /// </summary>
        public bool SetEnable = false;
        /// <summary>
        /// After construction this always has exactly four entries, with missing ones set to "".
        /// </summary>
        private string[] mes;
        private snmpSocket so;
        /// <summary>
        /// Session cookies for counter page reads; cookies_lock holds the separate set used by
        /// EnableCopierHttp. Both are kept semicolon-joined.
        /// </summary>
        private string cookies = "";
        private string cookies_lock = "";
        /// <summary>
        /// Set once a reply echoes the state query's exact OID; nothing in this class resets it.
        /// </summary>
        private bool snmpLock = false;
        public bool FastLockSNMP
        {
            get 
            {
                return snmpLock;
            }
        }
        /// <summary>
        /// Set by so_OnReceive from the probe reply; cleared when a counter definition names port
        /// 8080 or 8000.
        /// </summary>
        public bool snmpCounterRequests = false;
        /// <summary>
        /// The CopierData passed to OnCounterAnswer for SNMP replies; each DoRequestSNMP call
        /// replaces it.
        /// </summary>
        private CopierData snmpCD;
        public IPAddress ip;
        /// <summary>
        /// Current HTTP port. It is changed by DoRequest's cycling, by redirects seen in
        /// DoRequest_Helper_POST, and by so_OnReceive.
        /// </summary>
        public uint Port = 80;
        /// <summary>
        /// When true, DoRequest stops after one pass instead of trying other ports.
        /// </summary>
        private bool FixedPort = false;
        /// <summary>
        /// Controls whether the fallback fetch on port 8000 appends "/sysmonitor"; cleared when
        /// that fetch returns nothing.
        /// </summary>
        private bool UseSysMonitor = true;
        /// <summary>
        /// DoRequest waits until 5 s after this before sending, then updates it.
        /// </summary>
        public DateTime LastHttpRequest = new DateTime(0);
        /// <summary>
        /// DoRequest returns at once for calls within 2 s of this.
        /// </summary>
        private DateTime InstantiatedAt = DateTime.Now;

        public Thread DoRequest_Thread;
        public Thread Look_Thread;

        public Canon(IPAddress IP, CopierData copier, string[] Messages)
        {
            this.ip = IP;
            this.snmpCD = copier;
            this.mes = new string[4];
            // Messages shorter than four are padded with "" and extra entries are dropped; a null
            // array throws at Messages.Length.
            for (int i = 0; i < this.mes.Length; i++)
            {
                if (Messages.Length < (i + 1))
                {
                    this.mes[i] = "";
                }
                else
                {
                    this.mes[i] = Messages[i];
                }
            }
            this.so = new snmpSocket();
            // The handler is attached before any packet is sent, so replies to the queries below
            // reach so_OnReceive.
            this.so.OnReceive += new snmpSocket.EventDelegate(this.so_OnReceive);
            Thread.Sleep(25);
            // The same query is sent three times, 25 ms apart, with id 123; one reply is enough to
            // set snmpLock.
            this.CheckEnabledState(this.so, 123);
            Thread.Sleep(25);
            this.CheckEnabledState(this.so, 123);
            Thread.Sleep(25);
            this.CheckEnabledState(this.so, 123);
            SNMPMessage snmpMessage = new SNMPMessage();
            snmpMessage.Command = ASN_PDU.SNMP_GetNextRequest;
            snmpMessage.RequestId = snmpCntID;
            snmpMessage.Values.Add(new SNMPValue(snmpCntOID));
            // Only a reply whose next OID lies under snmpCntOID switches counter mode, and that
            // choice is made in so_OnReceive.
            this.so.SendPacket(this.ip, snmpMessage.Binary);
        }

        /// <summary>
        /// Packets that fail to parse, or that contain a null value, are dropped without any log
        /// entry.
        /// </summary>
        private void so_OnReceive(object sender, snmpEventArgs e)
        {
            SNMPMessage m;
            try
            {
                m = new SNMPMessage(e.Data);
            }
            catch (Exception)
            {
                return;
            }
            if ((m.Values == null) || m.Values.Contains(null))
            {
                return;
            }
            if (((m.RequestId == 123) && (m.Values.Count == 1)) && m.Values[0].OID.Text.Equals("OID: 1.3.6.1.4.1.1602.1.4.3.4.3.1.2.1.1"))
            {
                snmpLock = true;
            }
            if (((m.RequestId == snmpCntID) && (m.Values.Count == 1)) && m.Values[0].OID.Text.StartsWith("OID: " + snmpCntOID + "."))
            {
                // Each counter field is a ';'-separated list of comma entries. The first four-part
                // entry whose fourth part is "8080" or "8000" pins Port to that number, turns off
                // SNMP counters and ends processing of this packet.
                string[] strArray = new string[] { snmpCD.CntTotal, snmpCD.CntA3, snmpCD.CntCP_1CL, snmpCD.CntCP_FCL, snmpCD.CntPrt_SW, snmpCD.CntPrt_FCL, snmpCD.CntScn };
                for (int i = 0; i < strArray.Length; i++)
                {
                    foreach (string str in strArray[i].Split(new char[] { ';' }))
                    {
                        string[] strArray2 = str.Split(new char[] { ',' });
                        if (strArray2.Length == 4)
                        {
                            if ((strArray2[3] == "8080") || (strArray2[3] == "8000"))
                            {
                                uint.TryParse(strArray2[3], out Port);
                                FixedPort = true;
                                snmpCounterRequests = false;
                                Global.Log(4, "snmpCounterRequests = false");
                                return;
                            }
                        }
                    }
                }
                Global.Log(4, "snmpCounterRequests = true");
                snmpCounterRequests = true;
            }
            else
            {
                // Logged for every packet that is not a probe reply, including counter replies;
                // processing continues below.
                Global.Log(4, "Else 665048162");
            }
            // Counter replies must carry DoRequestSNMP's id, and their first OID must be under the
            // counter prefix.
            if (((m.RequestId != 665048167) || (m.Values.Count < 1)) || !m.Values[0].OID.Text.StartsWith("OID: 1.3.6.1.4.1.1602.1.11.1."))
            {
                return;
            }
            CanonEventArgs args = new CanonEventArgs();
            args.Data = new Dictionary<int, long>();
            foreach (SNMPValue value2 in m.Values)
            {
                string text = value2.OID.Text;
                // The last arc becomes the key, e.g. an OID ending ".4.101" gives 101. Arcs that
                // do not fit a short are skipped.
                text = text.Substring(text.LastIndexOf('.') + 1);
                short result = 0;
                if (short.TryParse(text, out result))
                {
                    // ToInteger returns 0 for values longer than 4 bytes. If two values end in the
                    // same arc ("12" and "12.5"), the first is kept.
                    if (!args.Data.ContainsKey(result))
                    {
                        args.Data.Add((int)result, (long)value2.Value.ToInteger());
                    }
                }
            }
            if (OnCounterAnswer != null)
            {
                // Raised with snmpCD, which is the CopierData from the latest DoRequestSNMP call,
                // or the one passed to the constructor if none was made.
                this.OnCounterAnswer(this.snmpCD, args);
            }
        }

        /// <summary>
        /// Builds one message holding a request OID for every counter entry that has at least two
        /// comma parts and a numeric first part read as "row.column". "101.2" gives column 2 and
        /// ...11.1.2.1.4.101, while "101" or "101.0" gives ...11.1.3.1.4.101. Only the first
        /// fractional digit counts, so "101.25" is also column 2.
        /// </summary>
        public void DoRequestSNMP(CopierData sender)
        {
            this.snmpCD = sender;
            SNMPMessage snmpMessage = new SNMPMessage();
            snmpMessage.RequestId = 665048167;
            foreach (string str in new string[] { this.snmpCD.CntTotal, this.snmpCD.CntA3, this.snmpCD.CntCP_1CL, this.snmpCD.CntCP_FCL, this.snmpCD.CntPrt_SW, this.snmpCD.CntPrt_FCL, this.snmpCD.CntScn })
            {
                foreach (string str2 in str.Split(new char[] { ';' }))
                {
                    if (str2.Split(new char[] { ',' }).Length >= 2)
                    {
                        decimal num;
                        // The dot is swapped for the culture's decimal separator so that "101.2"
                        // still parses under a comma-decimal locale.
                        if (decimal.TryParse(str2.Split(new char[] { ',' })[0].Replace(".", CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator), out num))
                        {
                            int row = (int)num;
                            int column = (int)((num - row) * 10M);
                            if (column > 0)
                            {
                                snmpMessage.Values.Add(new SNMPValue("1.3.6.1.4.1.1602.1.11.1." + column + ".1.4." + row));
                            }
                            else
                            {
                                snmpMessage.Values.Add(new SNMPValue("1.3.6.1.4.1.1602.1.11.1.3.1.4." + row));
                            }
                        }
                    }
                }
            }
            // The reply arrives asynchronously in so_OnReceive and is matched by request id
            // 665048167.
            this.so.SendPacket(this.ip, snmpMessage.Binary);
        }

        /// <summary>
        /// Posts form data and returns every whole response line that matches regex_filter. If the
        /// body holds a meta refresh to the same host on 8000 or 8080, it sets Port and returns
        /// {"Redirect"}. An empty address, an empty filter or any exception gives an empty array,
        /// never null.
        /// </summary>
        private string[] DoRequest_Helper_POST(string address, ref string cookies, string regex_filter, byte[] data)
        {
            List<string> list = new List<string>();
            if ((address == null) || (address.Trim().Length == 0))
            {
                return list.ToArray();
            }
            HttpWebRequest request = null;
            try
            {
                request = (HttpWebRequest)WebRequest.Create(address);
                // Turning off Expect100Continue makes the body go out at once, without waiting for
                // an interim 100 response.
                request.ServicePoint.Expect100Continue = false;
                request.Method = "POST";
                request.Accept = "*/*";
                request.ContentType = "application/x-www-form-urlencoded";
                request.ContentLength = data.Length;
                request.Timeout = 3000;
                request.KeepAlive = false;
                foreach (string str in cookies.Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries))
                {
                    request.Headers.Add(HttpRequestHeader.Cookie, str);
                }
                using (Stream requestStream = request.GetRequestStream())
                {
                    requestStream.Write(data, 0, data.Length);
                    requestStream.Flush();
                    requestStream.Close();
                }
                HttpWebResponse response = (HttpWebResponse)request.GetResponse();
                if (response.Headers["Set-Cookie"] != null)
                {
                    // The received Set-Cookie value replaces the caller's cookies as a whole; each
                    // ';' part is later sent back as its own Cookie header.
                    cookies = string.Join(";", response.Headers["Set-Cookie"].Split(new char[] { ';' }));
                }
                // Only an explicit zero length skips reading; an unknown length (-1) is still
                // read.
                if (response.ContentLength != 0L)
                {
                    using (StreamReader reader = new StreamReader(response.GetResponseStream()))
                    {
                        if ((regex_filter != null) && (regex_filter.Length > 0))
                        {
                            foreach (string str2 in reader.ReadToEnd().Split(new char[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries))
                            {
                                if (str2.StartsWith("<HTML><HEAD><META http-equiv=Refresh"))
                                {
                                    try
                                    {
                                        string str3 = address.Split(new char[] { ':' })[0];
                                        string str5 = str3 + ":" + address.Split(new char[] { ':' })[1];
                                        if (str2.Contains(str5 + ":8000"))
                                        {
                                            Port = 8000;
                                            return new string[] { "Redirect" };
                                        }
                                        if (str2.Contains(str5 + ":8080"))
                                        {
                                            Port = 8080;
                                            return new string[] { "Redirect" };
                                        }
                                    }
                                    catch
                                    {
                                    }
                                }
                                Regex regex = new Regex(regex_filter, RegexOptions.IgnoreCase);
                                if (regex.IsMatch(str2))
                                {
                                    list.Add(str2);
                                }
                            }
                        }
                        reader.Close();
                    }
                    return list.ToArray();
                }
            }
            catch
            {
            }
            finally
            {
                if (request != null)
                {
                    // Closes the pooled connections to the device after every request, whether it
                    // succeeded or not.
                    request.ServicePoint.CloseConnectionGroup(null); 
                }
            }
            return list.ToArray();
        }

        /// <summary>
        /// GET variant that returns only the matched substring of each line. It returns null on any
        /// exception, including timeouts and the WebException that GetResponse throws for error
        /// status codes. Success with no matches, or with an empty filter, gives an empty array;
        /// DoRequest relies on this difference to stop its port cycling.
        /// </summary>
        private string[] DoRequest_Helper(string address, ref string cookies, string regex_filter)
        {
            List<string> list = new List<string>();
            if ((address == null) || (address.Trim().Length == 0))
            {
                return list.ToArray();
            }
            HttpWebRequest request = null;
            try
            {
                request = (HttpWebRequest)WebRequest.Create(address);
                request.Accept = "*/*";
                request.Method = "GET";
                request.ContentLength = 0L;
                request.Timeout = 3000;
                request.KeepAlive = false;
                foreach (string str in cookies.Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries))
                {
                    request.Headers.Add(HttpRequestHeader.Cookie, str);
                }
                HttpWebResponse response = (HttpWebResponse)request.GetResponse();
                if (response.Headers["Set-Cookie"] != null)
                {
                    // Splitting on ',' as well separates several cookies combined into one header,
                    // so each is sent back as its own entry.
                    cookies = string.Join(";", response.Headers["Set-Cookie"].Split(new char[] { ';', ',' }));
                }
                if (response.ContentLength != 0L)
                {
                    using (StreamReader reader = new StreamReader(response.GetResponseStream()))
                    {
                        if ((regex_filter != null) && (regex_filter.Length > 0))
                        {
                            foreach (string str2 in reader.ReadToEnd().Split(new char[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries))
                            {
                                Regex regex = new Regex(regex_filter, RegexOptions.IgnoreCase);
                                if (regex.IsMatch(str2))
                                {
                                    list.Add(regex.Match(str2).Value);
                                }
                            }
                        }
                    }
                    return list.ToArray();
                }
            }
            catch (Exception)
            {
                return null; 
            }
            finally
            {
                if (request != null)
                {
                    request.ServicePoint.CloseConnectionGroup(null);
                }
            }
            return list.ToArray();
        }

        /// <summary>
        /// Returns each maximal run of digits as a string, in order: "ab12,c345;" gives
        /// {"12","345"}.
        /// </summary>
        private string[] GetNumbersOfString(string s)
        {
            bool flag = false;
            List<string> list = new List<string>();
            for (int i = 0; i < s.Length; i++)
            {
                if (char.IsDigit(s[i]))
                {
                    if (!flag)
                    {
                        list.Add("");
                    }
                    flag = true;
                    list[list.Count - 1] = list[list.Count - 1] + s[i];
                }
                else
                {
                    flag = false;
                }
            }
            return list.ToArray();
        }

        /// <summary>
        /// Once OldHTML is set, the counter page is read from "/dcounter.cgi?Dummy=4"; any other
        /// value tries "/rps/dcounter.cgi" first.
        /// </summary>
        private RequestTypes RequestType = RequestTypes.None;

        public event CanonEventDelegate OnCounterAnswer;

        private enum RequestTypes
        {
            None,
            SNMP,
            OldHTML,
            NewHTML
        }

        public void DoRequest(object sender)
        {
            // Calls in the first 2 s are skipped, so counter reads start only after the
            // constructor's probe replies have had time to set Port and FixedPort.
            if ((DateTime.Now - this.InstantiatedAt).TotalMilliseconds < 2000)
            {
                return;
            }
            while ((DateTime.Now - this.LastHttpRequest).TotalMilliseconds < 5000)
            {
                Thread.Sleep(50);
            }
            Global.Log(4, "DoRequest 1: " + Port);
            LastHttpRequest = DateTime.Now;
            if (ip == null)
            {
                Console.WriteLine("keine IP-Adresse angegeben");
            }
            else
            {
                if (cookies == null)
                {
                    cookies = "";
                }
                string[] tmp = null;
                string requestCookies = null;
                CanonEventArgs args = null;
                int tries = 0;
                while (true)
                {
                    // Each attempt works from a copy of the stored cookies, and cookies returned
                    // by the counter pages are discarded. Only the base-page fetch below writes
                    // this.cookies directly.
                    requestCookies = this.cookies.Clone() as string;
                    args = new CanonEventArgs();
                    string address = "http://" + ip.ToString() + ":" + Port.ToString() + ((Port == 8000) ? "" : "");
                    if (RequestType == RequestTypes.OldHTML)
                    {
                        tmp = DoRequest_Helper(address + "/dcounter.cgi?Dummy=4", ref requestCookies, "write_value[^;]+;");
                        if (RequestType == RequestTypes.None && tmp != null && tmp.Length >= 0)
                        {
                            RequestType = RequestTypes.OldHTML;
                        }
                    }
                    else
                    {
                        tmp = DoRequest_Helper(address + "/rps/dcounter.cgi", ref requestCookies, "write_value[^;]+;");
                        if (RequestType == RequestTypes.None && tmp != null && tmp.Length >= 0)
                        {
                            RequestType = RequestTypes.NewHTML;
                        }
                    }
                    // When the counter page gives nothing, the base page (or /sysmonitor on port
                    // 8000) is fetched to refresh this.cookies, and then the old counter page is
                    // tried.
                    if ((tmp == null) || (tmp.Length == 0))
                    {
                        tmp = DoRequest_Helper(address + ((this.Port == 8000) ? ((this.UseSysMonitor ? "/sysmonitor" : "")) : ""), ref this.cookies, "");
                        if ((tmp == null) || (tmp.Length == 0))
                        {
                            UseSysMonitor = false;
                        }
                    }
                    if ((tmp == null) || (tmp.Length == 0))
                    {
                        tmp = DoRequest_Helper(address + "/dcounter.cgi?Dummy=4", ref requestCookies, "write_value[^;]+;");
                        if (RequestType == RequestTypes.None && tmp != null && tmp.Length >= 0)
                        {
                            RequestType = RequestTypes.OldHTML;
                        }
                    }
                    // The loop ends when a helper returns non-null, the port is pinned, or all
                    // three ports went unanswered. Otherwise the port cycles 80 → 8080 → 8000 → 80.
                    if ((tmp != null) || FixedPort || (++tries == 3))
                    {
                        break;
                    }
                    switch (Port)
                    {
                        case 80:
                            Port = 8080;
                            continue;

                        case 8080:
                            Port = 8000;
                            continue;
                    }
                    Port = 80;
                }
                // Null means the last attempt failed at the network level, so no event is raised.
                // An empty array still raises the event with an empty dictionary.
                if (tmp == null)
                {
                    return;
                }
                args.Data = new Dictionary<int, long>();
                foreach (string str2 in tmp)
                {
                    string[] numbersOfString = this.GetNumbersOfString(str2);
                    // Only lines with exactly two digit runs count, taken as key then value.
                    // Duplicate keys and values too large to convert are caught and skipped.
                    if (numbersOfString.Length == 2)
                    {
                        try
                        {
                            args.Data.Add(Convert.ToInt32(numbersOfString[0]), Convert.ToInt64(numbersOfString[1]));
                        }
                        catch
                        {
                        }
                    }
                }
                if (this.OnCounterAnswer != null)
                {
                    this.OnCounterAnswer(sender as CopierData, args);
                }
                // With popups disabled, the copier is marked usable without reading its status
                // page.
                if (PopupDisabled)
                {
                    (sender as CopierData).cbRelOn = true;
                    return;
                }

                {
                    // The tick count makes each status URL unique. cbRelOn is set only when
                    // exactly one line matches: true if it contains "copier is enabled", false if
                    // it matched only the other alternative. No match or several matches leave
                    // cbRelOn unchanged.
                    string[] strArray = this.DoRequest_Helper("http://" + this.ip.ToString() + ":" + Port + "/cadinf1.cgi?Flag=Init_Data&FuncTypeFlag=DspInf_Page&PageFlag=c_a_inf1.tpl&Dummy=" + DateTime.Now.Ticks.ToString(), ref requestCookies, "copier is enabled|Benutzung");
                    if ((strArray != null) && (strArray.Length == 1))
                    {
                        if (strArray[0].Contains("copier is enabled"))
                        {
                            (sender as CopierData).cbRelOn = true;
                        }
                        else
                        {
                            (sender as CopierData).cbRelOn = false;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// When true, the state-changing and state-checking methods return at once, and
        /// EnableCopier reports success.
        /// </summary>
        public bool PopupDisabled = false;

        /// <summary>
        /// Posts the whole settings form with fixed values, LuiMode2=0 when enabling and 1
        /// otherwise, and the four messages (blank, or "copier is enabled!" in AdMes1, when
        /// enabling). A Redirect result retries at once on the new Port, and any non-empty result
        /// counts as success. Otherwise the base page is fetched to refresh cookies_lock, and
        /// attempts repeat until 5 s have passed, then the method returns with cbRelOn unchanged.
        /// </summary>
        public void EnableCopierHttp(object sender)
        {
            if (PopupDisabled)
            {
                return;
            }
            Global.Log(4, "EnableCopierHttp 1: " + Port);
            if (ip == null)
            {
                Console.WriteLine("keine IP-Adresse angegeben");
            }
            else
            {
                if (cookies_lock == null)
                {
                    cookies_lock = "";
                }
                DateTime now = DateTime.Now;
                while (true)
                {
                    // This local shadows the cookies field; cookies the POST returns are
                    // discarded, and only the base-page fetch below updates cookies_lock.
                    string cookies = cookies_lock.Clone() as string;
                    string address = "http://" + ip.ToString() + ":" + Port.ToString() + ((Port == 8000) ? "" : "");
                    List<string> source = new List<string>(new string[] { "StMes=", "AdEmail=", "AdPhone=", "AdName=", "AdComm=", "SvPhone=", "SvName=", "SvComm=", "SLink=", "DeviceName=", "DeviceLoc=", "KeyOff=1", "PnchrSlct=0", "JobHistory=1", "JobHIAccept=0", "HDDClear=1", "DaFunc=0", "VncSrvValid=0", "VncPasswd=", "VoiceUse=0", "NwPnP=1", "LuiMode1=0", "LuiMode3=1", "LuiMode4=1", "MeapLogin=0", "MeapHttp=1", "DaFunc=0", "RuiSSL=0", "DaIpAddr=0.0.0.0", "DaMacAddr=000000000000", "CpyClrModeAuto=1", "CpyClrModeFull=1", "ID=", "Password=", "Flag=Exec_Data", "PageFlag=c_a_body.tpl", "FuncTypeFlag=SetInf_Page", "Dummy=3565105" });
                    source.Add("LuiMode2=" + (this.SetEnable ? "0" : "1"));
                    for (int i = 0; i <= 3; i++)
                    {
                        string str3 = "AdMes" + (i + 1) + "=" + ((this.mes.Length < (i + 1)) || this.SetEnable ? "" : this.mes[i]);
                        if (this.SetEnable && (i == 0))
                        {
                            str3 = "AdMes1=copier is enabled!";
                        }
                        // Only spaces are form-encoded; every other character in the messages is
                        // sent as it stands.
                        source.Add(str3.Replace(' ', '+'));
                    }
                    byte[] bytes = Encoding.ASCII.GetBytes(string.Join("&", source.ToArray()));
                    string[] strArray2 = this.DoRequest_Helper_POST(address + "/cadinf1.cgi", ref cookies, "FuncTypeFlag=", bytes);
                    if ((strArray2 != null) && (strArray2.Length == 1))
                    {
                        if (strArray2[0] == "Redirect")
                        {
                            continue;
                        }
                    }
                    if ((strArray2 != null) && (strArray2.Length != 0))
                    {
                        break;
                    }
                    DoRequest_Helper(address, ref this.cookies_lock, "");
                    if (DateTime.Now.Ticks > now.AddSeconds(5.0).Ticks)
                    {
                        return;
                    }
                }
                (sender as CopierData).cbRelOn = this.SetEnable;
            }
        }

        /// <summary>
        /// Sends an SNMP v1 GetRequest for the state OID with an empty NULL value, which encodes as
        /// the tag followed by 0x00. It returns without waiting, and only replies with id 123 are
        /// interpreted, in so_OnReceive.
        /// </summary>
        public void CheckEnabledState(snmpSocket s, int requestid)
        {
            if (PopupDisabled)
            {
                return;
            }
            if (s == null)
            {
                return;
            }
            SNMPMessage snmpMessage = new SNMPMessage();
            snmpMessage.Version = SNMPMessage.SNMP_Version.Version_1;
            snmpMessage.CommunityString = "canon_admin";
            snmpMessage.Command = ASN_PDU.SNMP_GetRequest;
            snmpMessage.RequestId = requestid;
            snmpMessage.ErrorStatus = 0;
            snmpMessage.ErrorIndex = 0;
            SNMPValue item = new SNMPValue();
            item.OID.Value = ASN1Value.String2OID("1.3.6.1.4.1.1602.1.4.3.4.3.1.2.1.1");
            item.Value = new ASN1Value(ASN_PDU.NULL, 0);
            snmpMessage.Values.Add(item);
            s.SendPacket(this.ip, snmpMessage.Binary);
        }

        /// <summary>
        /// Sends one SNMP v1 SetRequest holding the state integer (1 when SetEnable, else 3) and
        /// four OCTET_STRING messages under oid plus 3 to 6. An empty message encodes as a single
        /// zero byte. It returns true once the packet is sent, with no acknowledgement checked, and
        /// false only for a null socket.
        /// </summary>
        public bool EnableCopier(snmpSocket s, int requestid)
        {
            if (PopupDisabled)
            {
                return true;
            }
            if (s == null)
            {
                return false;
            }
            SNMPMessage snmpMessage = new SNMPMessage();
            snmpMessage.Version = SNMPMessage.SNMP_Version.Version_1;
            snmpMessage.CommunityString = "canon_admin";
            snmpMessage.Command = ASN_PDU.SNMP_SetRequest;
            snmpMessage.RequestId = requestid;
            snmpMessage.ErrorStatus = 0;
            snmpMessage.ErrorIndex = 0;
            SNMPValue item = new SNMPValue();
            item.OID.Value = ASN1Value.String2OID("1.3.6.1.4.1.1602.1.4.3.4.3.1.2.1.1");
            item.Value = new ASN1Value(ASN_PDU.INTEGER, SetEnable ? 1 : 3);
            snmpMessage.Values.Add(item);
            for (int i = 0; i <= 3; i++)
            {
                SNMPValue value3 = new SNMPValue();
                value3.OID.Value = ASN1Value.String2OID(oid + (i + 3) + ".1.1");
                if (SetEnable || ((mes == null) || (mes.Length < (i + 1))))
                {
                    value3.Value = new ASN1Value(ASN_PDU.OCTET_STRING, "");
                }
                else
                {
                    value3.Value = new ASN1Value(ASN_PDU.OCTET_STRING, mes[i]);
                }
                snmpMessage.Values.Add(value3);
            }
            s.SendPacket(ip, snmpMessage.Binary);
            return true;
        }

        /// <summary>
        /// Receives the CopierData a read belongs to and a dictionary of counter values keyed by
        /// counter number.
        /// </summary>
        public delegate void CanonEventDelegate(CopierData sender, CanonEventArgs e);
    }
}

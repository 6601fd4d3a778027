using System;
using System.Collections.Generic;
using System.Linq;
using RENSALIN;
using System.Net;
using System.Windows.Forms;
using System.Threading;

namespace Clicks_Manager
{
    /// <summary>
    /// A class which handles UDP communication over snmp
    /// </summary>
    public class SNMP_Communication
    {
        /// <summary>
        /// The UDP class
        /// </summary>
        snmpSocket _s;
        /// <summary>
        /// The IP address requests are being sent to
        /// </summary>
        IPAddress _ip;
        /// <summary>
        /// Timeout timer
        /// </summary>
        System.Timers.Timer _t = new System.Timers.Timer();
        /// <summary>
        /// Start response wait
        /// </summary>
        bool _wait;
        /// <summary>
        /// The list of oid values we're parsing
        /// </summary>
        Dictionary<string, string> _oidValues = new Dictionary<string, string>();
        /// <summary>
        /// The id of the request 
        /// </summary>
        int requestid = 1;
        /// <summary>
        /// A construictor which creates UDP class instance
        /// </summary>
        public SNMP_Communication()
        {
            _s = new snmpSocket();
            _s.OnReceive += new snmpSocket.EventDelegate(_s_OnReceive);
            // After 200 ms with no matching reply, the wait ends and _oidValues is returned as it stands.
            _t.Interval = 200;
            _t.Elapsed += new System.Timers.ElapsedEventHandler(_t_Tick);
        }
        /// <summary>
        /// if request goes unheeded, force exit and empty results
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void _t_Tick(object sender, EventArgs e)
        {
            _t.Stop();
            _wait = false;
        }
        /// <summary>
        /// Receive hook
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void _s_OnReceive(object sender, snmpEventArgs  e)
        {
            _t.Stop();
            if (e.ip.Equals(_ip))
            {
                SNMPMessage m = new SNMPMessage(e.Data);
                // A reply counts only if it answers the last request sent. The counter was
                // post-incremented when sending, so the sent id is requestid - 1 (sent 5, counter
                // now 6).
                if (m.RequestId == requestid - 1 && m.ErrorStatus == 0)
                 {
                    // For GetRequest, _oidValues was seeded with the requested keys, so only those keys
                    // get filled. For GetNext, _oidValues starts empty and every returned OID is added.
                    bool first = (_oidValues.Count == 0);
                    foreach (SNMPValue v in m.Values)
                    {
                        string oid_part = v.OID.Text;
                        // Only the text after the first colon is kept, trimmed ("x: 1.3.6" gives
                        // "1.3.6"). Text without a colon is kept whole.
                        oid_part =  oid_part.Contains(":") ? oid_part.Split(':')[1].Trim() : oid_part;
                        string val = v.Value.Text;
                        if (first) 
                        { 
                            // Two requested OIDs can share their next OID; it is kept once.
                            _oidValues[oid_part] = val; 
                        }
                        else
                        {
                            if (_oidValues.ContainsKey(oid_part)) 
                            {
                                _oidValues[oid_part] = val; 
                            }
                        }

                    }
                    _wait = false;
                }
                else
                {
                    // A reply with another id or a nonzero error status restarts the timeout
                    // instead of ending the wait.
                    _t.Start();
                }
            }
            else
            {
                // Packets from any other address also restart the timeout.
                _t.Start();
            }
        }
        /// <summary>
        /// Request OID values and parse them
        /// </summary>
        /// <param name="ip">The IP address to request</param>
        /// <param name="oid_list">List of oids to request</param>
        /// <param name="getnext">true for getnext false for getlist</param>
        /// <returns>Success</returns>
        public bool RequestOIDs(IPAddress ip, Dictionary<string, string> oid_list, bool getnext)
        {
            _ip = ip;
            SNMPMessage snm = new SNMPMessage();
            // The id is post-incremented; the receive handler compares against requestid - 1.
            snm.RequestId = requestid++;
            snm.Command = getnext ? ASN_PDU.SNMP_GetNextRequest : ASN_PDU.SNMP_GetRequest;
            // Cleared before sending, so results from an earlier request never come back.
            _oidValues.Clear();
            foreach (var kv in oid_list )
            {
                if(!getnext)
                    _oidValues.Add(kv.Key, null);
                SNMPValue v = new SNMPValue();
                v.OID.Value = ASN1Value.String2OID(kv.Key);
                snm.Values.Add(v);
            }
            _s.SendPacket(_ip, snm.Binary);
            _wait = true;
            _t.Start();
            // Polls every 50 ms until the receive handler or the timer clears _wait.
            while (_wait)
            {
                System.Threading.Thread.Sleep(50);
            }
            // The caller's dictionary is overwritten in place with the results. With GetNext, its
            // keys become the returned OIDs.
            oid_list.Clear();
            foreach (var kvp in _oidValues)
            {
                oid_list.Add(kvp.Key, kvp.Value);
            }
            // Always returns true. On timeout with GetRequest, the requested keys come back with
            // null values.
            return true;
        }
    }
}

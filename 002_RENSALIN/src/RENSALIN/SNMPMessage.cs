/*
 * Builds, encodes and decodes SNMP messages using the ASN1Message and ASN1Value classes. The
 * static RequestOID overloads all lead to one method that fills a message with NULL-valued OIDs
 * and sends its Binary encoding through an snmpSocket. An instance holds the version, community,
 * PDU type, request id, error fields and OID/value pairs. The byte-array constructor reads a
 * received datagram into these fields, and Binary writes them out in the same nesting.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;

namespace RENSALIN
{
    public class SNMPMessage
    {
        #region SNMP messages
        /// <summary>
        /// Sends OID request
        /// </summary>
        public static void RequestOID(snmpSocket s, IPAddress ip, string OID, ASN_PDU RequestType)
        {
            // Without an explicit id, the request id is SNMP_OIDs.IndexOf of the OID. For example,
            // OID_prtMarkerLifeCount gives 21 and an OID not in that switch gives -1.
            RequestOID(s, ip, OID, RequestType, SNMP_OIDs.IndexOf(OID));
        }

        public static void RequestOID(snmpSocket s, IPAddress ip, string OID, ASN_PDU RequestType, int requestid)
        {
            RequestOID(s, ip, new string[] { OID }, RequestType, requestid);
        }

        public static void RequestOID(snmpSocket s, IPAddress ip, List<string> OIDlist, ASN_PDU RequestType)
        {
            // These overloads read the first element to get the id before the final overload
            // checks for an empty list, so they need at least one OID.
            RequestOID(s, ip, OIDlist, RequestType, SNMP_OIDs.IndexOf(OIDlist[0]));
        }

        public static void RequestOID(snmpSocket s, IPAddress ip, List<string> OIDlist, ASN_PDU RequestType, int requestid)
        {
            RequestOID(s, ip, OIDlist.ToArray(), RequestType, requestid);
        }


        public static void RequestOID(snmpSocket s, IPAddress ip, string[] OIDlist, ASN_PDU RequestType)
        {
            RequestOID(s, ip, OIDlist, RequestType, SNMP_OIDs.IndexOf(OIDlist[0]));
        }

        public static void RequestOID(snmpSocket s, IPAddress ip, string[] OIDlist, ASN_PDU RequestType, int requestid)
        {
            // A null or empty list sends nothing.
            if (OIDlist == null || OIDlist.Length == 0)
                return;

            // All OIDs go into one datagram with community "public" and both error fields zero.
            SNMPMessage tmp = new SNMPMessage();
            tmp.CommunityString = "public";
            tmp.Command = RequestType;
            tmp.ErrorStatus = 0;
            tmp.ErrorIndex = 0;
            tmp.RequestId = requestid;

            foreach (string item in OIDlist)
            {
                SNMPValue val = new SNMPValue();
                val.OID.Value = ASN1Value.String2OID(item);
                // Each entry carries only its OID, and the value part is encoded as NULL.
                val.Value.Type = ASN_PDU.NULL;
                tmp.Values.Add(val);
            }

            // The socket receives the finished byte array, built as laid out in Binary.
            s.SendPacket(ip, tmp.Binary);
        }

        #endregion

        #region Instance

        public enum SNMP_Version
        {
            /// <summary>
            /// The only version code listed is 0.
            /// </summary>
            Version_1 = 0x00,
        }

        public SNMP_Version Version;
        public string CommunityString = "public";
        public ASN_PDU Command = ASN_PDU.SNMP_GetRequest;
        public List<SNMPValue> Values = new List<SNMPValue>();
        public int RequestId;
        /// <summary>
        /// 0=noError;1=tooBig;2=noSuchName;3=badValue;
        /// 4=readOnly;5=genErr;6=noAccess;7=wrongType
        /// 8=wrongLength;9=wrongEncoding
        /// </summary>
        public int ErrorStatus;
        public int ErrorIndex;


        public SNMPMessage()
        {
        }

        /// <summary>
        /// Create SNMP request
        /// </summary>
        public SNMPMessage(ASN_PDU requesttype, params string[] oids)
        {
            // Each OID string goes through the SNMPValue string parser, so hex-encoded entries are
            // accepted as well. Community stays "public" and RequestId stays 0.
            this.Command = requesttype;

            foreach (string oid in oids)
                this.Values.Add(new SNMPValue(oid));
        }
        /// <summary>
        /// Import SNMP message
        /// </summary>
        public SNMPMessage(params byte[] data)
        {
            // Parsing stops at the first mismatch without throwing. Fields read before that point
            // keep their new values and the rest keep their defaults. Values gets entries only
            // after every header check passes, so an empty Values list marks a rejected datagram
            // or one that carries no data.
            ASN1Message asn = new ASN1Message(data);
            //if not a valid sequence => abort
            if (asn.Type != ASN_PDU.SEQUENCE)
                return;
            //check if we have to 3 values (version, communitystring, message)
            if (asn.Values.Count != 3)
                return;
            //Check Integer
            const int id0 = 0;
            // The version must be a single byte. That byte is cast to SNMP_Version without
            // checking that it is a listed member.
            if (asn.Values[id0].Type != ASN_PDU.INTEGER || asn.Values[id0].Value.Length != 1)
                return;
            else
                this.Version = (SNMP_Version)asn.Values[id0].Value[id0];
            //Get community string
            const int id1 = 1;
            // The community text is taken only from an OCTET_STRING item.
            if (asn.Values[id1].Type != ASN_PDU.OCTET_STRING)
                return;
            else
                this.CommunityString = asn.Values[id1].Text;
            //Determine message type
            const int id2 = 2;
            // Command is set before the switch, so a tag the switch rejects still stays in
            // Command.
            this.Command = asn.Values[id2].Type;
            switch (Command)
            {
                // Only these PDU tags go on to be parsed. Each case below falls through to this
                // shared block.
                case ASN_PDU.SNMP_GetRequest:
                case ASN_PDU.SNMP_GetNextRequest:
                case ASN_PDU.SNMP_GetResponse:
                case ASN_PDU.SNMP_SetRequest:
                case ASN_PDU.SNMP_Trap:
                case ASN_PDU.SNMP_GetBulkRequest:
                case ASN_PDU.SNMP_InformRequest:
                case ASN_PDU.SNMP_SNMPv2_Trap:
                    //Proceed with message
                    //if no message, return
                    if (asn.Values[id2].Value.Length == 0)
                        return;

                    //message was ok, so we read it out now
                    ASN1Message message = new ASN1Message(asn.Values[id2].Binary);
                    // fields id not same as secified opcode, drop
                    if (message.Type != this.Command)
                        return;
                    //must have 4 subfields
                    if (message.Values.Count != 4)
                        return;


                    //Integer
                    const int id0m = 0;
                    // The PDU body must be exactly four items, in order: request id, error status,
                    // error index, and a sequence of entries. The three integers are read from
                    // each item's Text.
                    if (message.Values[id0m].Type != ASN_PDU.INTEGER)
                        return;
                    else
                        RequestId = Convert.ToInt32(message.Values[id0m].Text);

                    //Integer
                    const int id1m = 1;
                    if (message.Values[id1m].Type != ASN_PDU.INTEGER)
                        return;
                    else
                        ErrorStatus = Convert.ToInt32(message.Values[id1m].Text);

                    //Integer
                    const int id2m = 2;
                    if (message.Values[id2m].Type != ASN_PDU.INTEGER)
                        return;
                    else
                        ErrorIndex = Convert.ToInt32(message.Values[id2m].Text);

                    //"Sequence" containing the input data
                    const int id3m = 3;
                    if (message.Values[id3m].Type != ASN_PDU.SEQUENCE)
                        return;
                    //it is possible that the responce doesn't really send ANY data
                    else if (message.Values[id3m].Value.Length == 0)
                        return;

                    // The entry list is decoded again from its own bytes, and every element must
                    // itself be a sequence.
                    ASN1Message sequence = new ASN1Message(message.Values[id3m].Binary);
                    //Have to be a sequence
                    if (sequence.Type != ASN_PDU.SEQUENCE)
                        return;

                    //Loeping through available options (OIDs)
                    foreach (ASN1Value tmpvalue in sequence.Values)
                    {
                        //Only Sequence
                        if (tmpvalue.Type == ASN_PDU.SEQUENCE)
                        {
                            ASN1Message sequence2 = new ASN1Message(tmpvalue.Binary);

                            // An entry is taken only if it has exactly two items and the first is
                            // an OID. Other entries are skipped while the loop continues.
                            if ((sequence2.Values.Count == 2) && (sequence2.Values[0].Type == ASN_PDU.OBJECT_IDENTIFIER))
                            {
                                //ASN1Message = OID; Value
                                SNMPValue tmpSNMPValue = new SNMPValue();

                                tmpSNMPValue.OID.Type = ASN_PDU.OBJECT_IDENTIFIER;
                                // The raw OID and value bytes are copied as they are, and the
                                // value keeps whatever type tag the agent sent.
                                tmpSNMPValue.OID.Value = sequence2.Values[0].Value;

                                tmpSNMPValue.Value.Type = sequence2.Values[1].Type;
                                tmpSNMPValue.Value.Value = sequence2.Values[1].Value;

                                Values.Add(tmpSNMPValue);
                            }
                        }
                    }

                    // Reaching the break means every check passed.
                    break;
                    // all others are errors
                case ASN_PDU.NULL:
                case ASN_PDU.OBJECT_IDENTIFIER:
                case ASN_PDU.SEQUENCE:
                case ASN_PDU.INTEGER:
                case ASN_PDU.OCTET_STRING:
                // Plain data tags and unknown tags end parsing here, with Values left empty.
                default:
                    return;
            }
        }
        /// <summary>
        /// Returns the SNMP datagram in binary format
        /// </summary>
        public byte[] Binary
        {
            get
            {
                // The innermost layer is a sequence of entries, each one produced by
                // SNMPValue.ToASN1Value as an (OID, value) pair.
                ASN1Message subpacket = new ASN1Message();

                subpacket.Type = ASN_PDU.SEQUENCE;
                foreach (SNMPValue value in this.Values)
                    subpacket.Values.Add(value.ToASN1Value());

                ASN1Message message = new ASN1Message();
                message.Type = this.Command;
                // The PDU order of request id, error status, error index, entries matches the four
                // positions the byte constructor checks.
                message.Values.Add(new ASN1Value(ASN_PDU.INTEGER, this.RequestId));
                message.Values.Add(new ASN1Value(ASN_PDU.INTEGER, this.ErrorStatus));
                message.Values.Add(new ASN1Value(ASN_PDU.INTEGER, this.ErrorIndex));
                message.Values.Add(subpacket.ToASN1Value());

                ASN1Message pdu = new ASN1Message();
                pdu.Type = ASN_PDU.SEQUENCE;
                // The version is written as one byte, which is the length the byte constructor
                // requires when reading.
                pdu.Values.Add(new ASN1Value(ASN_PDU.INTEGER, new byte[] { (byte)this.Version }));
                pdu.Values.Add(new ASN1Value(ASN_PDU.OCTET_STRING, this.CommunityString));
                pdu.Values.Add(message.ToASN1Value());

                return pdu.Binary;
            }
        }


        #endregion
    }
}

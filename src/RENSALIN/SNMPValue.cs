/*
 * Builds and parses SNMP version 1 packets from ASN.1 values. SNMPValue holds one variable
 * binding, an OID paired with a value, and can be built from dotted OID text or from hex BER
 * bytes. SNMPMessage nests these bindings inside a PDU (request id, error status, error index,
 * binding list) and wraps that in an outer sequence with the version and community string.
 * RequestOID sends a message through an snmpSocket. SNMP_OIDs supplies the OID text and a request
 * id for each OID, which later identifies the reply. Parameter is a plain key/value pair.
 */
using System;
using System.Linq;
using System.Collections.Generic;

namespace RENSALIN
{
    public class SNMPValue
    {
        public ASN1Value OID = new ASN1Value();
        public ASN1Value Value = new ASN1Value();

        public SNMPValue()
        {
            // Only the OID type is set here; Value stays a fresh ASN1Value until a caller fills
            // it.
            this.OID.Type = ASN_PDU.OBJECT_IDENTIFIER;
        }

        /// <summary>
        /// Accepts ASCII hex digits in either case; other Unicode digits are rejected.
        /// </summary>
        public static bool IsHex(char c)
        {
            if ((c >= '0' && c <= '9') ||
              (c >= 'a' && c <= 'f') ||
              (c >= 'A' && c <= 'F'))
                return true;
            return false;
        }

        public SNMPValue(string oidstring)
        {
            this.OID.Type = ASN_PDU.OBJECT_IDENTIFIER;

            // Both flags start true and are cleared by any char that does not fit. A string of
            // only digits matches both, and the hex branch is checked first.
            bool isHMessage = true;    // is in hex string?
            bool isOID = true; // is in ODI string?

            // validate: is string made of hex characters?
            foreach (char c in oidstring)
            {
                isHMessage &= IsHex(c);
                isOID &= Char.IsDigit(c) || c == '.';
            }

            // If possibly a Hex message.. 
            if (isHMessage)
            {
                byte[] data = Tools.ConvertToByteArray(oidstring.Trim());

                // The hex text must convert to exactly one byte per two chars. An odd-length
                // string such as "123" can never pass this check, so the object keeps an empty
                // value.
                if (data.Length * 2 != oidstring.Trim().Length) return; // unsuccessful conversion

                if (data[0] == (int)ASN_PDU.OBJECT_IDENTIFIER)
                {
                    // The single length byte written below uses the BER short form, which holds at
                    // most 127 (the OID and a two-byte NULL value).
                    if (data.Length > 125) return;  // Length byte would have to be more than one byte

                    // Add lenght byte for OID and create ASN1_Message
                    byte[] temp = new byte[data.Length + 4];

                    // A bare OID is wrapped in a SEQUENCE header and given a NULL value (05 00),
                    // so the branch below parses it like a full binding.
                    temp[0] = (byte)ASN_PDU.SEQUENCE;
                    // This length covers the OID bytes plus the two NULL bytes. For a 10-byte OID,
                    // temp is 14 bytes and this byte is 12.
                    temp[1] = (byte)(data.Length + 2);

                    data.CopyTo(temp, 2);
                    // The last byte of temp is left at zero by array initialisation, which gives
                    // the NULL value a length of zero.
                    temp[data.Length + 2] = (byte)ASN_PDU.NULL;

                    data = temp;
                }

                // The first two values of the parsed sequence become the OID and the value;
                // anything after them is ignored.
                if (data[0] == (int)ASN_PDU.SEQUENCE)
                {
                    ASN1Message message = new ASN1Message(data);
                    this.OID = message.Values[0];
                    this.Value = message.Values[1];
                }
            }
            else if (isOID)
            {
                // Any text before the first "1.3.6." is dropped. For example, ".1.3.6.1.2.1.1.1"
                // becomes "1.3.6.1.2.1.1.1".
                int index = oidstring.IndexOf("1.3.6.");

                this.OID = new ASN1Value(
                  ASN_PDU.OBJECT_IDENTIFIER, "1.3.6." +
                  oidstring.Substring(
                    index + "1.3.6.".Length));

                this.Value = new ASN1Value();
            }
        }

        /// <summary>
        /// Produces the SEQUENCE of OID and value that the Binary property of SNMPMessage places in
        /// the binding list.
        /// </summary>
        public ASN1Value ToASN1Value()
        {
            return new ASN1Message()
            {
                Type = ASN_PDU.SEQUENCE,
                Values = { OID, Value }
            }.ToASN1Value();
        }

        /// <summary>
        /// Determines whether the packet contains an answer for the given oid string.
        /// </summary>
        /// <param name="oid"></param>
        /// <returns></returns>
        public bool IsAnswer(string oid)
        {
            string stroid = ASN1Value.OID2String(OID.Value);
            // The OID itself is an answer; a sibling that only shares the text (".4" and ".40")
            // is not.
            if (!stroid.StartsWith(oid + ".")) return stroid == oid;
            // Only the arcs after the requested OID remain. For oid "1.3.6.1.2.1.43.10.2.1.4", a
            // reply "...4.1.1" leaves "1.1", which is two parts and counts as an answer. A reply
            // "...4.1.1.1" leaves three parts and is rejected.
            stroid = stroid.Substring(oid.Length + 1);
            if (stroid.Split('.').Length > 2) return false;

            return true;
        }
    }









    public static class SNMP_OIDs
    {
        // Utilise RequestId numbers starting from 20 & beyond for unique identification of oid responses (starting from 1 to 19 if any are reserved)
        public const string OID_hrDeviceStatus = "1.3.6.1.2.1.25.3.2.1.5";
        public const string OID_hrPrinterStatus = "1.3.6.1.2.1.25.3.5.1.1";
        public const string OID_hrPrinterDetectedErrorState = "1.3.6.1.2.1.25.3.5.1.2";
        public const string OID_prtMarkerLifeCount = "1.3.6.1.2.1.43.10.2.1.4";
        public const string OID_prtGeneralPrinterName = "1.3.6.1.2.1.43.5.1.1.16";
        public const string OID_sysDescr = "1.3.6.1.2.1.1.1";
        public const string OID_hrDeviceDescr = "1.3.6.1.2.1.25.3.2.1.3";
        public const string OID_prtGeneralSerialNumber = "1.3.6.1.2.1.43.5.1.1.17";
        public const string OID_ifNumber = "1.3.6.1.2.1.2.1";
        public const string OID_ifType = "1.3.6.1.2.1.2.2.1.3";
        public const string OID_ifPhysAddress = "1.3.6.1.2.1.2.2.1.6";
        public const string OID_prtMarkerSuppliesDescription = "1.3.6.1.2.1.43.11.1.1.6";
        public const string OID_prtMarkerSuppliesMaxCapacity = "1.3.6.1.2.1.43.11.1.1.8";
        public const string OID_prtMarkerSuppliesLevel = "1.3.6.1.2.1.43.11.1.1.9";
        public const string OID_prtMarkerColorantValue = "1.3.6.1.2.1.43.12.1.1.4";
        public const string OID_prtInputType = "1.3.6.1.2.1.43.8.2.1.2";
        public const string OID_prtInputMaxCapacity = "1.3.6.1.2.1.43.8.2.1.9";
        public const string OID_prtInputCurrentLevel = "1.3.6.1.2.1.43.8.2.1.10";
        public const string OID_prtInputMediaName = "1.3.6.1.2.1.43.8.2.1.12";
        public const string OID_prtInputDimUnit = "1.3.6.1.2.1.43.8.2.1.3";
        public const string OID_prtInputMediaDimFeedDirDeclared = "1.3.6.1.2.1.43.8.2.1.4";
        public const string OID_prtInputMediaDimXFeedDirDeclared = "1.3.6.1.2.1.43.8.2.1.5";
        public const string OID_prtCoverDescription = "1.3.6.1.2.1.43.6.1.1.2";
        public const string OID_prtCoverState = "1.3.6.1.2.1.43.6.1.1.3";

        /// <summary>
        /// ID_General, ID_Counter and ID_Toner equal the ids IndexOf gives three of the OIDs above.
        /// IndexOf never returns ID_Paper, ID_Cover or ID_ModelDetect.
        /// </summary>
        public const int ID_General = 21;
        public const int ID_Counter = 31;
        public const int ID_Toner = 41;
        public const int ID_Paper = 51;
        public const int ID_Cover = 61;
        public const int ID_ModelDetect = 199;

        public const string OID_hrSystemDate = "1.3.6.1.2.1.25.1.2";

        /// <summary>
        /// Maps OID text to a request id, from 21 up to 41, or 101 for the system date. Unknown
        /// OIDs return -1, and so do the three hr status OIDs, which have no case here. The match
        /// is on the exact string, so a trailing index arc also gives -1.
        /// </summary>
        public static int IndexOf(string oid)
        {
            switch (oid)
            {
                case OID_prtMarkerLifeCount:
                    return ID_General;
                case OID_prtGeneralPrinterName:
                    return 22;
                case OID_sysDescr:
                    return 23;
                case OID_hrDeviceDescr:
                    return 24;
                case OID_prtGeneralSerialNumber:
                    return 25;
                case OID_ifNumber:
                    return 26;
                case OID_ifType:
                    return 27;
                case OID_ifPhysAddress:
                    return 28;
                case OID_prtMarkerSuppliesDescription:
                    return 29;
                case OID_prtMarkerSuppliesMaxCapacity:
                    return 30;
                case OID_prtMarkerSuppliesLevel:
                    return ID_Counter;
                case OID_prtMarkerColorantValue:
                    return 32;
                case OID_prtInputType:
                    return 33;
                case OID_prtInputMaxCapacity:
                    return 34;
                case OID_prtInputCurrentLevel:
                    return 35;
                case OID_prtInputMediaName:
                    return 36;
                case OID_prtInputDimUnit:
                    return 37;
                case OID_prtInputMediaDimFeedDirDeclared:
                    return 38;
                case OID_prtInputMediaDimXFeedDirDeclared:
                    return 39;
                case OID_prtCoverDescription:
                    return 40;
                case OID_prtCoverState:
                    return ID_Toner;
                case OID_hrSystemDate:
                    return 101;

                default:
                    return -1;
            }
        }
    }

    public class SNMPMessage
    {
        /// <summary>
        /// Enumeration of supported SNMP versions.
        /// </summary>
        public enum SNMP_Version
        {
            /// <summary>
            /// The enum value is written as the one-byte version integer. Version 1 is encoded as
            /// 0.
            /// </summary>
            Version_1 = 0
        }

        public SNMP_Version Version;
        public string CommunityString = "public";

        public ASN_PDU Command = ASN_PDU.SNMP_GetRequest;
        public int RequestId;
        public int ErrorStatus;
        public int ErrorIndex;

        /// <summary>
        /// Each RequestOID overload passes its arguments to the string[] overload with an explicit
        /// request id. Where no id is given, it comes from SNMP_OIDs.IndexOf, so an unlisted OID is
        /// sent with id -1.
        /// </summary>
        public static void RequestOID(snmpSocket s, System.Net.IPAddress ip, string OID, ASN_PDU RequestType)
        {
            RequestOID(s, ip, OID, RequestType, SNMP_OIDs.IndexOf(OID));
        }

        public static void RequestOID(snmpSocket s, System.Net.IPAddress ip, string OID, ASN_PDU RequestType, int requestid)
        {
            RequestOID(s, ip, new string[] { OID }, RequestType, requestid);
        }

        public static void RequestOID(snmpSocket s, System.Net.IPAddress ip, List<string> OIDlist, ASN_PDU RequestType)
        {
            // The first OID picks the request id, so the list needs at least one entry by the time
            // it reaches this line.
            RequestOID(s, ip, OIDlist, RequestType, SNMP_OIDs.IndexOf(OIDlist[0])); // use the first oid in the oidlist to indicate request id number // or SNMP_OIDs.ID_General
        }

        public static void RequestOID(snmpSocket s, System.Net.IPAddress ip, List<string> OIDlist, ASN_PDU RequestType, int requestid)
        {
            RequestOID(s, ip, OIDlist.ToArray(), RequestType, requestid);
        }

        public static void RequestOID(snmpSocket s, System.Net.IPAddress ip, string[] OIDlist, ASN_PDU RequestType)
        {
            RequestOID(s, ip, OIDlist, RequestType, SNMP_OIDs.IndexOf(OIDlist[0])); // use the first oid in the oidlist to indicate request id number // or SNMP_OIDs.ID_General
        }

        public static void RequestOID(snmpSocket s, System.Net.IPAddress ip, string[] OIDlist, ASN_PDU RequestType, int requestid)
        {
            // A null or empty array sends nothing.
            if (OIDlist == null || OIDlist.Length == 0) { return; }

            SNMPMessage snmpInfo = new SNMPMessage();
            snmpInfo.CommunityString = "public";
            snmpInfo.Command = RequestType;
            snmpInfo.ErrorStatus = 0;
            snmpInfo.ErrorIndex = 0;
            snmpInfo.RequestId = requestid;

            foreach (string oid in OIDlist)
            {
                SNMPValue snmpOIDName = new SNMPValue();
                // Each OID gets a binding whose value is an ASN.1 NULL, so the packet names the
                // OIDs without carrying data for them.
                snmpOIDName.OID.Value = ASN1Value.String2OID(oid);
                snmpOIDName.Value.Type = ASN_PDU.NULL;
                snmpInfo.Values.Add(snmpOIDName);
            }
            // The whole packet is serialised through Binary and sent to the given address in a
            // single call.
            s.SendPacket(ip, snmpInfo.Binary);
        }

        public List<SNMPValue> Values = new List<SNMPValue>();
        public SNMPMessage()
        {
        }
        /// <summary>
        /// Each OID string goes through the SNMPValue text constructor, so both dotted and hex
        /// forms are accepted.
        /// </summary>
        public SNMPMessage(ASN_PDU requesttype, params string[] oids)
        {
            Command = requesttype;
            foreach (string oid in oids)
            {
                this.Values.Add(new SNMPValue(oid));
            }
        }
        /// <summary>
        /// Parses a received packet. On the first part that does not match, it returns early and
        /// keeps whatever fields were already filled; the rest stay at their defaults.
        /// </summary>
        public SNMPMessage(params byte[] data)
        {
            ASN1Message message = new ASN1Message(data);
            if (message.Type != ASN_PDU.SEQUENCE) return;
            // must be version, community string and a command
            if (message.Values.Count != 3) return;

            int i = 0;
            // The version must be an INTEGER exactly one byte long, and that byte is cast straight
            // to SNMP_Version.
            if (message.Values[i].Type != ASN_PDU.INTEGER ||
              message.Values[i].Value.Length != 1)
                return;
            Version = (SNMP_Version)message.Values[i].Value[0];

            i = 1;
            if (message.Values[i].Type != ASN_PDU.OCTET_STRING) return;
            CommunityString = message.Values[i].Text;

            i = 2;
            // The PDU tag itself identifies the command. Tags outside the listed cases leave
            // RequestId, the error fields and Values untouched.
            Command = message.Values[i].Type;
            switch (Command)
            {
                case ASN_PDU.SNMP_GetRequest:
                case ASN_PDU.SNMP_GetNextRequest:
                case ASN_PDU.SNMP_GetResponse:
                case ASN_PDU.SNMP_SetRequest:
                case ASN_PDU.SNMP_Trap:
                case ASN_PDU.SNMP_GetBulkRequest:
                case ASN_PDU.SNMP_InformRequest:
                case ASN_PDU.SNMP_SNMPv2_Trap:
                    if (message.Values[i].Value.Length == 0) return;
                    // The PDU is parsed again from its own bytes to reach its four fields: request
                    // id, error status, error index and the binding list.
                    ASN1Message request = new ASN1Message(message.Values[i].Binary);

                    if (request.Type != Command) return;
                    if (request.Values.Count != 4) return;

                    int j = 0;
                    if (request.Values[j].Type != ASN_PDU.INTEGER) return;
                    RequestId = Convert.ToInt32(request.Values[j].Text);
                    j = 1; if (request.Values[j].Type != ASN_PDU.INTEGER) return;
                    ErrorStatus = Convert.ToInt32(request.Values[j].Text);
                    j = 2; if (request.Values[j].Type != ASN_PDU.INTEGER) return;
                    ErrorIndex = Convert.ToInt32(request.Values[j].Text);

                    j = 3;
                    if (request.Values[j].Type != ASN_PDU.SEQUENCE ||
                      request.Values[j].Value.Length == 0) return;
                    ASN1Message messageValues = new ASN1Message(
                      request.Values[j].Binary);

                    if (messageValues.Type != ASN_PDU.SEQUENCE) return;
                    // Only bindings that are a SEQUENCE of exactly an OID and one value are kept;
                    // any others are skipped without notice.
                    foreach (ASN1Value av in messageValues.Values)
                    {
                        if (av.Type == ASN_PDU.SEQUENCE)
                        {
                            ASN1Message nv = new ASN1Message(av.Binary);
                            // expect string name (OBJECT_ID) and value (depends)
                            if (nv.Values.Count == 2 && nv.Values[0].Type == ASN_PDU.OBJECT_IDENTIFIER)
                            {
                                SNMPValue v = new SNMPValue();
                                v.OID.Type = ASN_PDU.OBJECT_IDENTIFIER;
                                v.OID.Value = nv.Values[0].Value;

                                v.Value.Type = nv.Values[1].Type;
                                v.Value.Value = nv.Values[1].Value;

                                Values.Add(v);
                            }
                        }
                    }
                    break;
            }
        }

        /// <summary>
        /// Returns the binary representation of the SNMP message.
        /// </summary>
        public byte[] Binary
        {
            // The packet is built from the inside out: first the binding list, then the PDU tagged
            // with Command holding the id, status, index and bindings, then the outer sequence of
            // version, community string and PDU.
            get
            {
                ASN1Message values = new ASN1Message();
                values.Type = ASN_PDU.SEQUENCE;
                foreach (SNMPValue v in this.Values)
                {
                    values.Values.Add(v.ToASN1Value());
                }
                ASN1Message request = new ASN1Message();
                request.Type = this.Command;
                request.Values.Add(new ASN1Value(ASN_PDU.INTEGER, this.RequestId));
                request.Values.Add(new ASN1Value(ASN_PDU.INTEGER, this.ErrorStatus));
                request.Values.Add(new ASN1Value(ASN_PDU.INTEGER, this.ErrorIndex));
                request.Values.Add(values.ToASN1Value());

                ASN1Message packet = new ASN1Message();
                packet.Type = ASN_PDU.SEQUENCE;
                packet.Values.Add(new ASN1Value(ASN_PDU.INTEGER, new byte[] { (byte)this.Version }));
                packet.Values.Add(new ASN1Value(ASN_PDU.OCTET_STRING, this.CommunityString));

                packet.Values.Add(request.ToASN1Value());

                return packet.Binary;
            }

        }
    }

    /// <summary>
    /// Holds one key and value; ToString joins them with '=', so key "a" with value "1" gives
    /// "a=1".
    /// </summary>
    public class Parameter
    {
        public string Key;
        public string Value;

        public Parameter(string key, string value)
        {
            this.Key = key;
            this.Value = value;
        }

        public override string ToString()
        {
            return Key + "=" + Value;
        }
    }
}

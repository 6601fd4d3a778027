/*
 * Stores one SNMP OID/value pair and converts it to and from ASN.1 form. The string constructor
 * accepts either a hex dump of an encoded pair or a dotted numeric OID. ToASN1Value gives the
 * two-item sequence SNMPMessage.Binary puts into each request. IsAnswer tests whether a reply's
 * OID lies close under a requested OID. SNMP_OIDs lists the dotted OIDs used in requests and maps
 * them to request ids.
 */
using System;
using System.Collections.Generic;
using System.Net.Sockets;

namespace RENSALIN
{
    /// <summary>
    /// Class to store OID/Value pairs
    /// </summary>
    public class SNMPValue
    {
        /// <summary>
        /// Both parts start as new ASN1Value objects, and the constructors set OID's type to
        /// OBJECT_IDENTIFIER.
        /// </summary>
        public ASN1Value OID = new ASN1Value();

        public ASN1Value Value = new ASN1Value();

        /// <summary>
        /// Create empty constructor and set OID to Message
        /// </summary>
        public SNMPValue()
        {
            this.OID.Type = ASN_PDU.OBJECT_IDENTIFIER;
        }

       public static bool IsHex(char c)
       {
           // Accepts digits and both upper- and lowercase a–f.
           return (c >= '0' && c <= '9') ||
                  (c >= 'a' && c <= 'f') ||
                  (c >= 'A' && c <= 'F');
       }
            
        /// <summary>
        /// The string is sorted by its characters. If every character is hex, it is read as encoded
        /// bytes. If it is only digits and dots, it is read as a dotted OID. Anything else leaves
        /// the OID with no value.
        /// </summary>
        public SNMPValue(string oidstring)
        {
            this.OID.Type = ASN_PDU.OBJECT_IDENTIFIER;

            bool bIsHex = true;
            bool bIsNumeric = true;

            foreach (char c in oidstring)
            {
                bIsHex     &= IsHex(c);
                bIsNumeric &= (char.IsDigit(c) || (c == '.'));
            }

            // The hex test runs first, so a digit-only string such as "1234" takes the hex branch,
            // not the numeric one.
            if (bIsHex)//Hex-input
            {
                // The hex text must map to exactly half its length in bytes. Otherwise the
                // constructor returns with the OID left empty.
                byte[] data = Tools.ConvertToByteArray(oidstring.Trim());

                //Not a valid Hex array
                if (data.Length * 2 != oidstring.Trim().Length)
                    return;

                //ASN_PDU String
                if (data[0] == (byte)ASN_PDU.OBJECT_IDENTIFIER)
                {
                    // A bare OID encoding is wrapped in a sequence header with a one-byte length,
                    // which is why it must be at most 127 bytes.
                    if (data.Length > 127)  //Dont know if OIDs can be that long
                        return;

                    byte[] data2 = new byte[data.Length + 2];

                    data2[0] = (byte)ASN_PDU.SEQUENCE;
                    // Header byte 0 is the sequence tag and byte 1 is the length, so the original
                    // bytes start at offset 2.
                    data2[1] = (byte)(data.Length & 0xFF);

                    //concat arrays
                    data.CopyTo(data2, 2);
                    data = data2;
                }

                //Standard Entry
                if (data[0] == (byte)ASN_PDU.SEQUENCE)
                {
                    // The sequence is expected to hold the OID as its first item and the value as
                    // its second.
                    ASN1Message asn = new ASN1Message(data);
                    this.OID = asn.Values[0];
                    this.Value = asn.Values[1];
                }
            }
            else if (bIsNumeric)
            {
                // The OID is rebuilt from the first occurrence of this prefix, and any text before
                // it is dropped. When the prefix is absent, IndexOf gives -1, so the first five
                // characters are replaced by the prefix.
                const string stdoid = "1.3.6.";

                int index = oidstring.IndexOf(stdoid);
                //this is an OID
                this.OID = new ASN1Value(ASN_PDU.OBJECT_IDENTIFIER, stdoid + oidstring.Substring(index + stdoid.Length));
                // A new ASN1Value is used for the value part.
                this.Value = new ASN1Value();
            }
        }
        /// <summary>
        /// Converts the SNMPValue to an ASN1Value object
        /// </summary>
        /// <returns>Returns corresponding ASN1Value object</returns>
        public ASN1Value ToASN1Value()
        {
            //Create local ASN1Message
            ASN1Message asn = new ASN1Message();
            // The result is the (OID, value) sequence that SNMPMessage's parser expects for each
            // entry.
            asn.Type = ASN_PDU.SEQUENCE;
            asn.Values.Add(this.OID);   //Add OID
            asn.Values.Add(this.Value); //Add Value

            return asn.ToASN1Value();
        }

        /// <summary>
        /// Checks if the object identifier is an answer to a specific request
        /// </summary>
        public bool IsAnswer(string oid)
        {
            // The reply OID must start with the requested text. After that text and one separator
            // are removed, at most two dot-separated parts may remain. Requesting "…43.11.1.1.9"
            // gives true for "…43.11.1.1.9.1.1" (remainder "1.1") and false for
            // "…43.11.1.1.9.1.1.5". An exact match leaves an empty remainder and gives true.
            string tmpOID = ASN1Value.OID2String(this.OID.Value);

            if (!tmpOID.StartsWith(oid))
                return false;
            else
                tmpOID = tmpOID.Substring(Math.Min(oid.Length + 1, tmpOID.Length));

            // An empty remainder still splits into one part, so it passes.
            if (tmpOID.Split('.').Length > 2)
                return false;

            return true;

        }
    }

    /// <summary>
    /// The dotted OID strings that requests are built from, along with id constants.
    /// </summary>
    public static class SNMP_OIDs
    {
        public const string
            OID_hrDeviceStatus                  = "1.3.6.1.2.1.25.3.2.1.5",
            OID_hrPrinterStatus                 = "1.3.6.1.2.1.25.3.5.1.1",
            OID_hrPrinterDetectedErrorState     = "1.3.6.1.2.1.25.3.5.1.2",
            OID_prtMarkerLifeCount              = "1.3.6.1.2.1.43.10.2.1.4",
            OID_prtGeneralPrinterName           = "1.3.6.1.2.1.43.5.1.1.16",
            OID_sysDescr                        = "1.3.6.1.2.1.1.1",
            OID_hrDeviceDescr                   = "1.3.6.1.2.1.25.3.2.1.3",
            OID_prtGeneralSerialNumber          = "1.3.6.1.2.1.43.5.1.1.17",
            OID_ifNumber                        = "1.3.6.1.2.1.2.1",
            OID_ifType                          = "1.3.6.1.2.1.2.2.1.3",
            OID_ifPhysAddress                   = "1.3.6.1.2.1.2.2.1.6",
            OID_prtMarkerSuppliesDescription    = "1.3.6.1.2.1.43.11.1.1.6",
            OID_prtMarkerSuppliesMaxCapacity    = "1.3.6.1.2.1.43.11.1.1.8",
            OID_prtMarkerSuppliesLevel          = "1.3.6.1.2.1.43.11.1.1.9",
            OID_prtMarkerColorantValue          = "1.3.6.1.2.1.43.12.1.1.4",
            OID_prtInputType                    = "1.3.6.1.2.1.43.8.2.1.2",
            OID_prtInputMaxCapacity             = "1.3.6.1.2.1.43.8.2.1.9",
            OID_prtInputCurrentLevel            = "1.3.6.1.2.1.43.8.2.1.10",
            OID_prtInputMediaName               = "1.3.6.1.2.1.43.8.2.1.12",
            OID_prtInputDimUnit                 = "1.3.6.1.2.1.43.8.2.1.3",
            OID_prtInputMediaDimFeedDirDeclared = "1.3.6.1.2.1.43.8.2.1.4",
            OID_prtInputMediaDimXFeedDirDeclared= "1.3.6.1.2.1.43.8.2.1.5",
            OID_prtCoverDescription             = "1.3.6.1.2.1.43.6.1.1.2",
            OID_prtCoverState                   = "1.3.6.1.2.1.43.6.1.1.3";

        public const int
            ID_General     = 21,
            ID_Counter     = 31,
            ID_Toner       = 41,
            ID_Paper       = 51,
            ID_Cover       = 61,
            ID_ModelDetect = 199;

        public const string OID_hrSystemDate                = "1.3.6.1.2.1.25.1.2";

        /// <summary>
        /// Maps each listed OID to the request id used by the RequestOID overloads without an
        /// explicit id. The printer OIDs get 21 to 41 in switch order and OID_hrSystemDate gets
        /// 101. Any other string, including the three hr* status OIDs at the top of the list, gives
        /// -1.
        /// </summary>
        public static int IndexOf(string oid)
        {
            switch (oid)
            {
                    case OID_prtMarkerLifeCount:        return 21;
                    case OID_prtGeneralPrinterName:     return 22;
                    case OID_sysDescr:                  return 23;
                    case OID_hrDeviceDescr:             return 24;
                    case OID_prtGeneralSerialNumber:    return 25;
                    case OID_ifNumber:                  return 26;
                    case OID_ifType:                    return 27;
                    case OID_ifPhysAddress:             return 28;
                    case OID_prtMarkerSuppliesDescription: return 29;
                    case OID_prtMarkerSuppliesMaxCapacity: return 30;
                    case OID_prtMarkerSuppliesLevel:    return 31;
                    case OID_prtMarkerColorantValue:    return 32;
                    case OID_prtInputType:              return 33;
                    case OID_prtInputMaxCapacity:       return 34;
                    case OID_prtInputCurrentLevel:      return 35;
                    case OID_prtInputMediaName:         return 36;
                    case OID_prtInputDimUnit:           return 37;
                    case OID_prtInputMediaDimFeedDirDeclared: return 38;
                    case OID_prtInputMediaDimXFeedDirDeclared: return 39;
                    case OID_prtCoverDescription:       return 40;
                    case OID_prtCoverState:             return 41;
                    case OID_hrSystemDate:              return 101;
                default: return -1;
            }
        }


        
    }
}

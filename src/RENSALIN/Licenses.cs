/*
 * Builds licence request codes from the connected copiers and devices, and reads licence files
 * back into a LicenseData result. GetLicenseRequest encrypts one identity line per copier or
 * device port, while CheckLicense reads a licence file and sorts it by its shape. A two-line file
 * is a dongle licence. A "Licence=Demo" file carries one encrypted line with an expiry date. A
 * "Licence=Type2" file carries encrypted lines whose keys are built from each copier's MAC and
 * serial number, or each device's MAC and port, together with the file's serial number. Both file
 * types end in ValidateLicenseString, which parses the shared four-field licence text and depends
 * on the static ProgramNames list.
 */
namespace RENSALIN
{
    using System;
    using System.Collections.Generic;
    using System.Data.SQLite;
    using System.IO;
    using System.Net;
    using System.Security.Cryptography;

    /// <summary>
    /// License handling of the programs
    /// </summary>
    public class Licenses
    {
        /// <summary>
        /// ProgramName for Clicks
        /// </summary>
        public const string pNameClicks = "Clicks";
        /// <summary>
        /// ProgramName for HEDAS
        /// </summary>
        public const string pNameHEDAS = "HEDAS";
        /// <summary>
        /// ProgramName for SNMP-Report
        /// </summary>
        public const string pNameSnmpReport = "SNMP-Report";
        /// <summary>
        /// ProgramName for RENSALIN-Report
        /// </summary>
        public const string pNameCopReport = "RENSALIN-Report";
        /// <summary>
        /// ProgramName for RENSALIN-Manager
        /// </summary>
        public const string pNameCopManager = "RENSALIN-Manager";
        /// <summary>
        /// ProgramName for PC-CardReload
        /// </summary>
        public const string pNameCardReload = "PC-CardReload";
        /// <summary>
        /// Application language object
        /// </summary>
        private Language lng;

        /// <summary>
        /// Gets a array of all ProgramNames
        /// </summary>
        public static string[] ProgramNames
        {
            // Builds the list by reflection on every call, so adding a new public const string
            // whose name starts with "pName" adds it to the list with no other change.
            get
            {
                List<string> _names = new List<string>();
                object val;
                // GetFields() returns only public fields, so the private lng field is never seen
                // here; public const fields are included as static literals.
                foreach (System.Reflection.FieldInfo fi in typeof(Licenses).GetFields())
                {
                    if (fi.Name.StartsWith("pName") && fi.FieldType == typeof(string))
                    {
                        // Const fields are static, so GetValue takes null as the instance.
                        val = fi.GetValue(null);
                        if (val != null) _names.Add(val.ToString());
                    }
                }
                return _names.ToArray();
            }
        }

        /// <summary>
        /// Creates a new instance of the Licenses class
        /// </summary>
        public Licenses()
        {
        }
        /// <summary>
        /// Creates a new instance of the Licenses class
        /// </summary>
        /// <param name="language">Language of the application</param>
        public Licenses(Language language)
        {
            // May stay null (the parameterless constructor leaves it unset); every lookup below
            // then falls back to fixed English messages.
            this.lng = language;
        }

        /// <summary>
        /// Build License Request Code
        /// </summary>
        /// <returns>string[] with license request code</returns>
        public static string[] GetLicenseRequest(LicenseData lData, snmpCopierCollection copiers, DeviceCollection devices, string RequestPassword)
        {
            RequestPassword = "RequestData-Type1";

            //request licence content
            List<string> RequestCodeList = new List<string>();

            if (copiers != null)
                foreach (KeyValuePair<System.Net.IPAddress, snmpCopier> kvp in copiers)
                {
                    snmpCopier copier = kvp.Value;
                    // Identity text for a copier is Name;MAC;Serial;TotalCounter, joined with
                    // semicolons.
                    string RequestPassword_Copier = string.Join(";", new string[]{
                                                                copier.Name,
                                                                copier.MAC_Address,
                                                                copier.Serial_No,
                                                                copier.TotalCounter.ToString()});

                    // The encrypted result comes back as a hex string and is turned into Base64
                    // before it becomes one line of the request.
                    RequestCodeList.Add(Tools.HexString_to_Base64(Tools.StringEncrypt(RequestPassword_Copier, RequestPassword, true)));
                }
            if (devices != null)
                foreach (Device device in devices)
                    try
                    {
                        // A device named exactly "ClicksBox" yields five entries, one per port 1
                        // to 5, which are the same port numbers CheckLicense tries as key parts
                        // for such a device.
                        if (device.DeviceName.Equals("ClicksBox"))
                            for (int no = 1; no <= 5; no++)
                            {
                                string RequestPassword_DevPort = string.Join(";", new string[]{
                                                                                        device.DeviceName,
                                                                                        device.MAC,
                                                                                        no.ToString()});

                                RequestCodeList.Add(Tools.HexString_to_Base64(Tools.StringEncrypt(RequestPassword_DevPort, RequestPassword, true)));
                            }
                        else
                        {
                            // Any other device yields a single entry keyed by its own DeviceNo.
                            string RequestPassword_DevPort = string.Join(";", new string[]{
                                                                                        device.DeviceName,
                                                                                        device.MAC,
                                                                                        device.DeviceNo.ToString()});

                            // An exception for one device is swallowed by the catch below, so that
                            // device is skipped; for a ClicksBox, entries already added for
                            // earlier ports stay in the list.
                            RequestCodeList.Add(Tools.HexString_to_Base64(Tools.StringEncrypt(RequestPassword_DevPort, RequestPassword, true)));
                        }
                    }
                    catch { }

            //licence Code-Request for Program
            RequestCodeList.Add("");
            // After the blank separator line, three plain-text lines give the program, version and
            // licence count taken from lData.
            RequestCodeList.Add("Program: " + lData.ProgramName);
            RequestCodeList.Add("Version: " + lData.VersionName);
            RequestCodeList.Add("Licenses: " + lData.Licenses);
            return RequestCodeList.ToArray();
        }

        /// <summary>
        /// Returns a LicenseData object
        /// </summary>
        /// <param name="filename">the full path and filename of the license file</param>
        /// <returns>LicenseData</returns>
        public LicenseData CheckLicense(string filename, snmpCopierCollection copiers, DeviceCollection devices)
        {
            LicenseData result = new LicenseData();
            // Starts as an invalid result; each branch below only overwrites the fields it can
            // confirm.
            result.InfoMessage = this.lng != null ? this.lng["InvalidLicense"] : "Invalid license";
            // read licencFile content
            string[] infos = File.ReadAllLines(filename);

            // serial no
            if (infos.Length >= 2 && infos[0].StartsWith("Serial="))
                result.SerialNo = infos[0].Split(new char[] { '=' })[1].Trim();

            // licence is not correct, so return
            if ((infos.Length < 2)) return result;

            //check licence Type
            if (infos.Length == 2)
            {
                // it is a dongle licence
                result.InfoMessage = this.lng != null ? this.lng["DongleLicense"] : "Dongle license";
                // A file of exactly two lines is reported as a dongle licence for Clicks; this
                // method reads nothing beyond the serial line for it.
                result.IsValid = true;
                result.ProgramName = pNameClicks;
            }
            else if (infos.Length > 2)
            {
                //it is a file licence
                if (infos[1].Equals("Licence=Demo"))
                { //Demo Licence
                    try
                    {
                        // Kept so that the file's LastWriteTime can be compared and updated
                        // further down.
                        System.IO.FileInfo lFileInfo = new System.IO.FileInfo(filename);

                        // The third file line is decrypted with a fixed key and parsed as licence
                        // text; the same decryption is repeated at 328 so the raw fields can be
                        // read again.
                        LicenseData lData = ValidateLicenseString(Tools.StringDecrypt(infos[2], string.Join("+", new string[]{"Demo",
                                                                                                    "CheckBox",
                                                                                                    "comboBox"})));

                        string infos2 = Tools.StringDecrypt(infos[2], string.Join("+", new string[]{"Demo",
                                                                                                           "CheckBox",
                                                                                                           "comboBox"}));
                        // From here on, infos holds the decrypted fields, not the file lines, so
                        // infos[2] is the date field and infos[3] is the count field.
                        infos = infos2.Split(';');

                        if (lData.IsValid)
                        {
                            result.ProgramName = lData.ProgramName;
                            result.VersionName = lData.VersionName;
                            result.Licenses = lData.Licenses;
                            result.IsValid = lData.IsValid;
                            result.InfoMessage = lData.InfoMessage;
                        }
                        // Overwrites the message copied just above; only the date check below can
                        // replace it with "OK".
                        result.InfoMessage = this.lng != null ? this.lng["DemoExpired"] : "Demo expired";
                        //Datum Demo-Lizenz
                        string[] arrDatum = infos[2].Split('.');
                        // The date field is split as day.month.year and one day is added, so the
                        // expiry day itself still counts. A malformed date throws, the outer catch
                        // swallows it, and the result keeps the demo-expired message.
                        result.ExpireDate = new DateTime(Convert.ToInt16(arrDatum[2]), Convert.ToInt16(arrDatum[1]), Convert.ToInt16(arrDatum[0])).AddDays(1);
                        // Passes only if today is on or before the expiry date and the clock is
                        // not earlier than the file's last write time.
                        if (DateTime.Now.Ticks <= result.ExpireDate.Ticks && DateTime.Now.Ticks >= lFileInfo.LastWriteTime.Ticks)
                        {
                            // Updates the file timestamp on each accepted run, so setting the
                            // clock back before this run makes the second check above fail next
                            // time.
                            lFileInfo.LastWriteTime = DateTime.Now;
                            if ((infos.Length == 4 && infos[0].Equals("Brimevia electronic") && infos[3].StartsWith("Anzahl ")))
                            {
                                foreach (string tName in ProgramNames)
                                    if (infos[1].ToLower().StartsWith(tName.ToLower()))
                                    {
                                        result.ProgramName = tName;
                                        break;
                                    }
                                if (result.ProgramName.Length > 0)
                                {
                                    try
                                    {
                                        // Takes the text between "=" and the first space, so
                                        // "Anzahl=10 Plus" gives 10; a value that does not fit a
                                        // UInt16 returns the result as it stands.
                                        result.Licenses = Convert.ToUInt16(infos[3].Split('=')[1].Split(' ')[0]);
                                    }
                                    catch { return result; }
                                    int arrSize = infos[3].Trim().Split(' ').Length;
                                    // The version is the last space-separated token of the count
                                    // field, "Plus" in the example above.
                                    result.VersionName = infos[3].Trim().Split(' ')[arrSize - 1].Trim();
                                    result.InfoMessage = "OK";
                                    result.IsValid = true;
                                }
                            }
                        }
                    }
                    catch { }
                }
                else if (infos[1].Equals("Licence=Type2"))
                { //File Licence
                    // Counts the file lines that were decrypted and consumed; only whether it is
                    // above zero is used below.
                    UInt16 lcnt = 0;
                    // Holds the first licence text decrypted; every later matching line must
                    // decrypt to exactly the same text or it is ignored.
                    string lData = "";

                    if (copiers != null)
                        foreach (KeyValuePair<System.Net.IPAddress, snmpCopier> kvp in copiers)
                        {
                            snmpCopier copier = kvp.Value;
                            try
                            {
                                // Lines from index 2 onward are candidates; the header and serial
                                // lines are never tried.
                                for (int i = 2; i < infos.Length; i++)
                                {
                                    if (infos[i].Length <= 0) continue;

                                    // The key is MAC-Serial-FileSerialNo, so a line only decrypts
                                    // for the copier it was issued to under this file's serial
                                    // number.
                                    string licDataOutput = Tools.StringDecrypt(infos[i], string.Join("-", new string[]{copier.MAC_Address,
                                                                                                                      copier.Serial_No,
                                                                                                                      result.SerialNo}));

                                    if (licDataOutput != null && licDataOutput.Length > 0)
                                    {
                                        // A line that decrypts to different text is skipped, and
                                        // the same copier goes on trying later lines.
                                        if (lData.Length == 0) lData = licDataOutput;
                                        else if (!lData.Equals(licDataOutput)) continue;
                                        // Clearing the line consumes it, so no other copier or
                                        // device can count it a second time.
                                        infos[i] = "";
                                        lcnt++;
                                        // Each copier consumes at most one line.
                                        break;
                                    }
                                }
                            }
                            catch { }
                        }

                    if (devices != null)
                        foreach (Device device in devices)
                            try
                            {
                                for (int i = 2; i < infos.Length; i++)
                                {
                                    if (infos[i].Length > 0)
                                    {
                                        string licDataOutput = "";
                                        if (device.DeviceName.Equals("ClicksBox"))
                                        {
                                            // Tries ports 1 to 5 as the middle key part and stops
                                            // at the first one that decrypts the line.
                                            int y = 1;
                                            do
                                            {
                                                licDataOutput = Tools.StringDecrypt(infos[i], string.Join("-", new string[]{device.MAC,
                                                                                                                      (y++).ToString(),
                                                                                                                      result.SerialNo}));
                                                if (licDataOutput != null && licDataOutput.Length > 0) break;
                                            } while (y <= 5);
                                        }
                                        else
                                            licDataOutput = Tools.StringDecrypt(infos[i], string.Join("-", new string[]{device.MAC,
                                                                                                                            device.DeviceNo.ToString(),
                                                                                                                            result.SerialNo}));

                                        if (licDataOutput != null && licDataOutput.Length > 0)
                                        {
                                            if (lData.Length == 0) lData = licDataOutput;
                                            else if (!lData.Equals(licDataOutput)) continue;
                                            infos[i] = "";
                                            lcnt++;
                                            // Other devices consume at most one line, but a
                                            // ClicksBox keeps scanning and can consume one line
                                            // for each of several ports.
                                            if (!device.DeviceName.Equals("ClicksBox")) break;
                                        }
                                    }
                                }
                            }
                            catch { }

                    // Reset so that a Type2 file with no matching line reports zero licences.
                    result.Licenses = 0;
                    if (lcnt > 0)
                    {
                        // The count of licences comes from the decrypted text, not from how many
                        // lines matched.
                        LicenseData l_Data = Licenses.ValidateLicenseString(lData);
                        if (l_Data.IsValid)
                        {
                            result.ProgramName = l_Data.ProgramName;
                            result.VersionName = l_Data.VersionName;
                            result.Licenses = l_Data.Licenses;
                            result.IsValid = l_Data.IsValid;
                            result.InfoMessage = l_Data.InfoMessage;
                        }
                    }
                }
            }
            // Always returns a LicenseData; only failures while reading the file escape to the
            // caller.
            return result;
        }

        /// <summary>
        /// Validates a license string
        /// </summary>
        /// <param name="license">license string</param>
        /// <returns>LicenseData</returns>
        public static Licenses.LicenseData ValidateLicenseString(string license)
        {
            LicenseData result = new LicenseData();
            // The expected shape has four semicolon-separated fields: a fixed header, a program
            // name, an expiry field, and an "Anzahl=<count> ... <version>" field.
            string[] licString = license.Split(';');
            try
            {
                // Any other number of fields, header or count prefix leaves the result invalid
                // with empty fields.
                if ((licString.Length == 4 && licString[0].Equals("Brimevia electronic") && licString[3].StartsWith("Anzahl ")))
                {
                    // Matches by case-insensitive prefix, so a second field of "clicks pro"
                    // selects Clicks.
                    foreach (string tName in ProgramNames)
                        if (licString[1].ToLower().StartsWith(tName.ToLower()))
                        {
                            result.ProgramName = tName;
                            break;
                        }
                    if (result.ProgramName.Length > 0)
                    {
                        // For example, "Anzahl=10 Plus" gives 10 licences; a non-numeric or
                        // too-large count throws and the catch leaves the result invalid.
                        result.Licenses = Convert.ToUInt16(licString[3].Split('=')[1].Split(' ')[0]);
                        int arrSize = licString[3].Trim().Split(' ').Length;
                        result.VersionName = licString[3].Trim().Split(' ')[arrSize - 1].Trim();
                        // The expiry field is tried first as a date (plus one day), then as a
                        // click count; "Vollversion" is also accepted; any other value returns
                        // without setting IsValid.
                        if (DateTime.TryParse(licString[2], out result.ExpireDate))
                            result.ExpireDate = result.ExpireDate.AddDays(1);
                        else
                            if (UInt32.TryParse(licString[2], out result.ExpireClicks) == false)
                                if (!licString[2].Equals("Vollversion"))
                                    return result;
                        result.InfoMessage = "OK";
                        result.IsValid = true;
                    }
                }
            }
            catch { }

            // Parse errors are swallowed, so callers can test IsValid without guarding against
            // exceptions.
            return result;
        }

        /// <summary>
        /// Container for LicenseData
        /// </summary>
        public class LicenseData
        {
            /// <summary>
            /// The program name.
            /// </summary>
            public string ProgramName = "";
            /// <summary>
            /// The program version
            /// </summary>
            public string VersionName = "";
            /// <summary>
            /// The number of licenses
            /// </summary>
            public UInt16 Licenses = 0;
            /// <summary>
            /// flag if licence is valid
            /// </summary>
            public bool IsValid = false;
            /// <summary>
            /// information of licence (errors,etc.)
            /// </summary>
            public string InfoMessage = "";
            /// <summary>
            /// Expire date of licence
            /// </summary>
            public DateTime ExpireDate = new DateTime(0);
            /// <summary>
            /// click counter of license
            /// </summary>
            public UInt32 ExpireClicks = 0;
            /// <summary>
            /// sertial number of licence, if licence is file
            /// </summary>
            public string SerialNo = "";
        }
    }
}

/*
 * Builds and mails a licence request. It waits without limit until the device search has finished,
 * then takes the program name, version and licence count from the first three arguments or their
 * defaults. It writes the request lines for the found copiers and UDP devices to
 * LicenseRequest.txt in the config directory and hands that file to MapiMail.SendMail. A fourth
 * argument names a licence file, which is then checked against the same devices and its message
 * shown.
 */
using System;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using RENSALIN;

namespace Lizenz_Manager
{
    static class Program
    {
        /// <summary>
        /// Lizenz_Manager [program [version [licences [licence file]]]]
        /// </summary>
        [STAThread]
        static void Main(string[] args)
        {
            DeviceSearcher searcher = new DeviceSearcher();
            while (!searcher.DetectionFinished)
                Thread.Sleep(100);

            Licenses.LicenseData request = new Licenses.LicenseData();
            request.ProgramName = args.Length > 0 ? args[0] : Licenses.pNameClicks;
            request.VersionName = args.Length > 1 ? args[1] : Global.ProgramVersion;
            // UInt16.Parse throws when the third argument is not a whole number from 0 to 65535.
            request.Licenses = args.Length > 2 ? UInt16.Parse(args[2]) : (UInt16)1;
            Directory.CreateDirectory(Global.ConfigDirectory);
            string file = Path.Combine(Global.ConfigDirectory, "LicenseRequest.txt");
            File.WriteAllLines(file, Licenses.GetLicenseRequest(request, searcher.Copiers, searcher.udpDevices, null));
            MapiMail.SendMail(null, null, null, Global.lng["LicenseRequest"], Global.lng["LicenseRequestText"], new string[] { file });

            if (args.Length > 3)
                MsgBox.Show(Global.lng["License"], new Licenses(Global.lng).CheckLicense(args[3], searcher.Copiers, searcher.udpDevices).InfoMessage);
        }
    }
}

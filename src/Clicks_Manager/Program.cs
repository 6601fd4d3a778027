/*
 * Opens the price list editor on the copier configuration. Without Clicks.ini it shows an error
 * that names the assembly's .ini rather than the path it checked, and ends. Otherwise it loads the
 * copiers, shows DlgEditPrices and saves Clicks.xml only when the dialog ends with OK and reports
 * changed prices.
 */
using System;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using RENSALIN;

namespace Clicks_Manager
{
    static class Program
    {
        [STAThread]
        static void Main()
        {
            Application.EnableVisualStyles();
            string CopierConfigFile = ConfigDir.GetPath("Clicks.ini", "Clicks", Application.ExecutablePath);
            if (!File.Exists(CopierConfigFile))
            {
                MessageBox.Show(Global.lng["ConfNotFound"] + " (" + Assembly.GetExecutingAssembly().GetName().Name + ".ini)",
                    Global.lng["Error"], MessageBoxButtons.OK);
                return;
            }
            Global.CopData = new Copiers(CopierConfigFile);
            DlgEditPrices dlg = new DlgEditPrices();
            if (dlg.ShowDialog() == DialogResult.OK && dlg.PricesChanged)
                Global.CopData.prices.SaveToFile(Global.CopData.ConfigDir + "Clicks.xml");
        }
    }
}

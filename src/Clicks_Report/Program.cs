using System;
using System.Windows.Forms;

namespace Clicks_Report
{
    static class Program
    {
        [STAThread]
        static void Main()
        {
            Application.EnableVisualStyles();
            ClicksReport report = new ClicksReport();
            // The constructor closes the form when Clicks.ini is missing or the database is off.
            if (!report.IsDisposed)
                Application.Run(report);
        }
    }
}

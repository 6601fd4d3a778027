using System;
using System.Drawing;
using System.Net;
using System.Reflection;
using System.Windows.Forms;
using Xunit;

namespace RENSALIN.Tests
{
    public class NumberBoxTests
    {
        // Keys go in as the window gets them (WM_CHAR): SendKeys needs a window manager.
        static void Type(Control box, string keys)
        {
            MethodInfo wndProc = typeof(Control).GetMethod("WndProc", BindingFlags.NonPublic | BindingFlags.Instance);
            foreach (char c in keys)
                wndProc.Invoke(box, new object[] { Message.Create(box.Handle, 0x102, (IntPtr)c, IntPtr.Zero) });
        }

        // The grid editors are internal; Leave is what the grid gives them when an edit ends.
        static Control LeftEditor(string type, string text)
        {
            Control ed = (Control)Activator.CreateInstance(typeof(PriceBox).Assembly.GetType("RENSALIN." + type));
            ed.Text = text;
            typeof(Control).GetMethod("OnLeave", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(ed, new object[] { EventArgs.Empty });
            return ed;
        }

        [Fact]
        public void TakesDigitsUpToMaximumValue()
        {
            NumberBox nb = new NumberBox { MaximumValue = 999 };
            Type(nb, "12a34");
            Assert.Equal("123", nb.Text);
            Assert.Equal(123L, nb.Value);
            Assert.Equal("12", LeftEditor("DataGridViewNumberBoxEditingControl", "1x2").Text);
        }

        class Box : PriceBox { public void Press() { OnMouseDown(new MouseEventArgs(MouseButtons.Left, 1, 5, 5, 0)); OnClick(EventArgs.Empty); } }

        [Fact]
        public void PriceBoxKeepsAmountsSignsAndEvents()
        {
            // A separator typed over a selection that holds the separator goes where the selection was.
            Box pb = new Box { Value = 12.5M };
            pb.Select(1, 3);
            Type(pb, ",");
            Assert.Equal(1M, pb.Value);
            string events = "";
            pb.MouseDown += (s, e) => events += "down ";
            pb.Click += (s, e) => events += "click";
            pb.Press();
            Assert.Equal("down click", events);
            // A dot is a thousands mark where the decimal separator is a comma.
            Assert.Equal("1234,50 €", LeftEditor("DataGridViewPriceBoxEditingControl", "1.234,50 €").Text);
            DataGridView dgv = new DataGridView { Columns = { new DataGridViewPriceBoxColumn() } };
            dgv.Rows.Add("1.234,50 €");
            Assert.Equal("1234,50 €", dgv.Rows[0].Cells[0].Value);
            // With AllowNegative the amount gets a sign, and a negative one keeps its minus.
            pb.Value = 12.5M;
            pb.AllowNegative = true;
            Assert.Equal(12.5M, pb.Value);
            pb.Value = -3.25M;
            Assert.Equal(-3.25M, pb.Value);
            pb.AllowNegative = false;
            Assert.Equal(3.25M, pb.Value);
        }

        class Ip : ipControl
        {
            public void Key(Keys k) { OnKeyDown(new KeyEventArgs(k)); }
            public void Click(int x) { OnMouseDown(new MouseEventArgs(MouseButtons.Left, 1, x, 5, 0)); }
            public void Type(string keys) { foreach (char c in keys) OnKeyPress(new KeyPressEventArgs(c)); }
            public void Paint() { using (Bitmap b = new Bitmap(Width, Height)) OnPaint(new PaintEventArgs(Graphics.FromImage(b), ClientRectangle)); }
        }

        [Fact]
        public void IpControlTakesTypedPastedAndClickedInput()
        {
            Ip ip = new Ip();
            ip.Key(Keys.Control | Keys.A);
            ip.Key(Keys.Delete);
            ip.Type("10.0.0.1");
            Assert.Equal(IPAddress.Parse("10.0.0.1"), ip.IP_Address);
            Clipboard.SetText("1.2.3.4");
            ip.Key(Keys.Control | Keys.A);
            ip.Key(Keys.Control | Keys.V);
            Assert.Equal(IPAddress.Parse("1.2.3.4"), ip.IP_Address);
            // A click left of the short first octet, then one right of the last digit.
            ip.Paint();
            ip.Click(0);
            ip.Type("5");
            ip.Click(ip.Width - 1);
            ip.Type("6");
            Assert.Equal(IPAddress.Parse("51.2.3.46"), ip.IP_Address);
        }
    }
}

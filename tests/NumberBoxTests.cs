using System;
using System.Reflection;
using System.Windows.Forms;
using Xunit;

namespace RENSALIN.Tests
{
    public class NumberBoxTests
    {
        [Fact]
        public void TakesDigitsUpToMaximumValue()
        {
            // Keys go in as the window gets them (WM_CHAR): SendKeys needs a window manager.
            NumberBox nb = new NumberBox { MaximumValue = 999 };
            MethodInfo wndProc = typeof(Control).GetMethod("WndProc", BindingFlags.NonPublic | BindingFlags.Instance);
            foreach (char c in "12a34")
                wndProc.Invoke(nb, new object[] { Message.Create(nb.Handle, 0x102, (IntPtr)c, IntPtr.Zero) });
            Assert.Equal("123", nb.Text);
            Assert.Equal(123L, nb.Value);
        }
    }
}

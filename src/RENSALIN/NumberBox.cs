using System;
using System.Windows.Forms;

namespace RENSALIN
{
    /// <summary>
    /// Text box for whole numbers: takes digits only and no key that would pass MaximumValue.
    /// </summary>
    public class NumberBox : TextBox
    {
        public long MaximumValue { get; set; } = 100;

        public long Value
        {
            // Parsed from the displayed text on every read; no separate value is stored.
            get { return Convert.ToInt64("0" + Text); }
            set { Text = value.ToString(); }
        }

        protected override void OnKeyPress(KeyPressEventArgs e)
        {
            base.OnKeyPress(e);
            if (e.KeyChar < ' ') // control keys such as Backspace keep their default handling
                return;
            // The text as it would look after the key, so the maximum is checked before anything
            // is typed.
            string str = Text.Remove(SelectionStart, SelectionLength).Insert(SelectionStart, e.KeyChar.ToString());
            if (e.KeyChar < '0' || e.KeyChar > '9' || Convert.ToInt64("0" + str) > MaximumValue)
                e.Handled = true;
        }
    }
}

/*
 * A TextBox for a currency amount in the current culture. FormatText rebuilds any text into
 * digits, the culture's currency decimal separator, a fixed count of fraction digits (one more
 * with AllowTenth), a space and the currency symbol. OnTextChanged runs FormatText on every change
 * unless KeyType is set, which OnKeyPress does for digit and separator keys, and OnLeave runs it
 * again. The mouse and key handlers keep the caret and selection out of the trailing two
 * characters. Value is read by parsing the text with Currency2Decimal and written through
 * FormatText.
 */
using System;
using System.Windows.Forms;
using System.Collections.Generic;
using System.ComponentModel;

namespace RENSALIN
{
    public class PriceBox : TextBox
    {
        /// <summary>
        /// When true, OnTextChanged skips FormatText, so half-typed input such as "12," is not
        /// padded or rewritten while the user types.
        /// </summary>
        bool KeyType;
        /// <summary>
        /// Backing field of AllowNegative; FormatText keeps a leading '+' or '-' only while it is
        /// set.
        /// </summary>
        public bool NegVal;
        /// <summary>
        /// Upper limit checked only in OnKeyPress against the text a typed digit would produce;
        /// Value and Text assignments are not compared with it.
        /// </summary>
        public decimal MaxVal;
        /// <summary>
        /// Set on entering the control and cleared by OnClick, so the click that gives focus
        /// selects the whole amount instead of placing the caret.
        /// </summary>
        public bool NowEnter;
        /// <summary>
        /// Adds one digit to the fraction length used by FormatText and by the fraction check in
        /// OnKeyPress.
        /// </summary>
        public bool allowTenth;

        [Category("Data")]
        [Description("Allow negative values")]
        [DefaultValue(false)]
        public bool AllowNegative
        {
            set
            {
                NegVal = value;
                if (NegVal)
                {
                    if (Text.TrimStart(' ')[0] != '+' && Text.TrimStart(' ')[0] != '-')
                    {
                        int start = SelectionStart;
                        // A "+" sign goes in front of the amount, which FormatText now keeps.
                        Text = "+" + Text;
                        if(Text.Replace(" ", "").Replace("-", "").Replace("+", "")[0] == System.Globalization.CultureInfo.CurrentCulture.NumberFormat.CurrencyDecimalSeparator[0])
                        {
                            Text = Text.Insert(start, "0");
                            start++;
                        }
                        // The inserted "+" shifts the text right by one, so adding one keeps the
                        // caret after the same character as before.
                        SelectionStart = start + 1;
                    }
                }
                else
                {
                    if (Text.TrimStart(' ')[0] == '+' || Text.TrimStart(' ')[0] == '-')
                    {
                        int start = SelectionStart;
                        Text = Text.TrimStart('+', '-');
                        // Removing the sign shifts every character left by one, so the caret moves
                        // back with it (a caret before the sign stays at the start).
                        SelectionStart = Math.Max(0, start - 1);
                    }
                }
                Invalidate();
            }
            get
            {
                return NegVal;
            }
        }

        [Category("Data")]
        [Description("Add additional decimal place")]
        [DefaultValue(false)]
        public bool AllowTenth
        {
            set
            {
                if (allowTenth != value)
                {
                    allowTenth = value;
                    // Reformatting pads or cuts the fraction to the new length: with two currency
                    // digits and a ',' separator, "1,25 €" becomes "1,250 €", and turning it off
                    // again cuts back to "1,25 €". Extra digits are cut, not rounded.
                    FormatText(Value.ToString());
                    Invalidate();
                }
            }
            get
            {
                return allowTenth;
            }
        }

        [Category("Data")]
        [Description("Highest value")]
        [DefaultValue(100)]
        public decimal MaximumValue
        {
            set
            {
                // Changing the limit does not recheck or clamp the current text.
                MaxVal = value;
                Invalidate();
            }
            get
            {
                return MaxVal;
            }
        }

        [Category("Data")]
        [Description("Current value")]
        [DefaultValue(0)]
        public decimal Value
        {
            set
            {
                // ToString uses the current culture, so the separator matches what FormatText
                // splits on; with AllowNegative off, FormatText strips the '-' and -5 is shown as
                // 5.
                FormatText(value.ToString());
                Invalidate();
            }
            get
            {
                // Parsed from the displayed text on every read, so it reflects typed text even
                // while KeyType has kept FormatText from running.
                return Currency2Decimal(Text);
            }
        }

        public PriceBox()
        {
            KeyType = false;
            NegVal = false;
            allowTenth = false;
            MaxVal = 100;
            // Each Text assignment here passes through OnTextChanged and FormatText, since KeyType
            // is still false; the end result is the zero amount, such as "0,00 €" for a culture
            // with ',' and two digits.
            Text = "0";
            if (System.Globalization.CultureInfo.CurrentCulture.NumberFormat.CurrencyDecimalDigits > 0)
            {
                Text+=System.Globalization.CultureInfo.CurrentCulture.NumberFormat.CurrencyDecimalSeparator;
                Text+=new String('0', System.Globalization.CultureInfo.CurrentCulture.NumberFormat.CurrencyDecimalDigits);
            }
            Text=Text + " " + System.Globalization.CultureInfo.CurrentCulture.NumberFormat.CurrencySymbol;
            TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            SelectionStart = 0;
            // Selects everything except the trailing two characters, so typing replaces the number
            // but keeps the space and symbol.
            SelectionLength = Text.Length - 2;
        }

        protected override void OnEnter(EventArgs e)
        {
            base.OnEnter(e);
            // Flags the coming mouse click so OnMouseDown selects the amount rather than moving
            // the caret.
            NowEnter = true;
            Focus();
            SelectionStart = 0;
            // Keeps SelectionLength from going negative when the text is one character or empty.
            if (Text.Length > 1)
                SelectionLength = Text.Length - 2;
            else
                SelectionLength = 0;
        }

        protected override void OnLeave(EventArgs e)
        {
            // Pads input typed while KeyType held formatting off: "12,5 €" becomes "12,50 €".
            FormatText(Text);
            base.OnLeave(e);
        }

        private void FormatText(string text)
        {
            // Walks backwards so removing a character does not shift the ones still to be checked;
            // only digits, '.' and ',' remain, and with AllowNegative a leading sign.
            for (int i = text.Length - 1; i >= 0;i--)
            {
                if (text[i] < '0' || text[i] > '9')
                {
                    if (text[i] != '.' && text[i] != ',' && !(NegVal && i == 0 && (text[i] == '-' || text[i] == '+')))
                        text = text.Remove(i, 1);
                }
            }
            // '.' is turned into the culture separator before splitting, so both "1.5" and "1,5"
            // give an integer part and a fraction part when the separator is ','. Next to a ','
            // separator a '.' is a thousands mark and is dropped: "1.234,5" gives "1234" and "5".
            string[] arr = text.Replace(" ", "").Replace(System.Globalization.CultureInfo.CurrentCulture.NumberFormat.CurrencySymbol, "").Replace("EUR", "").Replace(".", text.Contains(System.Globalization.CultureInfo.CurrentCulture.NumberFormat.CurrencyDecimalSeparator) && System.Globalization.CultureInfo.CurrentCulture.NumberFormat.CurrencyDecimalSeparator != "." ? "" : System.Globalization.CultureInfo.CurrentCulture.NumberFormat.CurrencyDecimalSeparator).Split(System.Globalization.CultureInfo.CurrentCulture.NumberFormat.CurrencyDecimalSeparator[0]);
            // Leading zeros are trimmed ("007" gives "7"), and an empty integer part becomes "0",
            // so ",5" gives "0,5..." after padding.
            arr[0] = arr[0].TrimStart(new char[] { '0', ' ' });
            if (arr[0].Length == 0)
                arr[0] = "0";
            // The fraction is padded with zeros and then cut to the digit count, so "3,9" gives
            // "3,90" and "3,999" gives "3,99"; parts after a second separator are dropped, so
            // "1,2,3" gives "1,20".
            if (arr.Length > 1)
            {
                arr[1] += new string('0', System.Globalization.CultureInfo.CurrentCulture.NumberFormat.CurrencyDecimalDigits + Convert.ToByte(allowTenth));
                arr[0] += System.Globalization.CultureInfo.CurrentCulture.NumberFormat.CurrencyDecimalSeparator + arr[1].Substring(0, System.Globalization.CultureInfo.CurrentCulture.NumberFormat.CurrencyDecimalDigits + Convert.ToByte(allowTenth));
            }
            else
            {
                // With no separator in the input the fraction is all zeros: "12" becomes "12,00".
                arr[0] += System.Globalization.CultureInfo.CurrentCulture.NumberFormat.CurrencyDecimalSeparator + new string('0', System.Globalization.CultureInfo.CurrentCulture.NumberFormat.CurrencyDecimalDigits + Convert.ToByte(allowTenth));
            }
            // Assigning Text re-enters OnTextChanged; formatting an already formatted string
            // returns the same string.
            Text = arr[0] + " " + System.Globalization.CultureInfo.CurrentCulture.NumberFormat.CurrencySymbol;
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            base.OnMouseDown(e);
            // Any mouse-down right after entering selects the amount; otherwise a caret or
            // selection reaching into the trailing space and symbol is moved to just before them.
            // In "12,50 €" (length 7) a click at 6 gives 6 + 0 + 2 >= 7, so the caret goes to 5.
            if (NowEnter)
            {
                Focus();
                SelectionStart = 0;
                SelectionLength = Text.Length - 2;
            }
            else if (SelectionStart + SelectionLength + 2 >= Text.Length)
            {
                SelectionStart = Text.Length - 2;
                SelectionLength = 0;
            }
        }

        protected override void OnClick(EventArgs e)
        {
            base.OnClick(e);
            if ((!NowEnter && SelectionStart + SelectionLength + 2 >= Text.Length))
            {
                SelectionStart = Text.Length - 2;
                SelectionLength = 0;
            }
            // Only the first click after entering is treated specially; later clicks keep the
            // ordinary caret placement.
            NowEnter = false;
            Refresh();
        }

        protected override void OnTextChanged(EventArgs e)
        {
            // Typed keys set KeyType, so their text changes skip formatting here.
            if (!KeyType)
                FormatText(Text);
            base.OnTextChanged(e);
        }

        protected override void OnDoubleClick(EventArgs e)
        {
            base.OnDoubleClick(e);
            Focus();
            SelectionStart = 0;            
            SelectionLength = Text.Length - 2;
        }

        protected override void OnKeyDown(System.Windows.Forms.KeyEventArgs e)
        {
            base.OnKeyDown(e);
            // Key values below 32, such as Backspace (8) and Enter (13), are left to the TextBox.
            if (e.KeyValue < 32)
                return;
            switch (e.KeyCode)
            {
                case Keys.A:
                    if (e.Modifiers == Keys.Control)
                    {
                        SelectionStart = 0;
                        SelectionLength = Text.Length - 2;
                        e.SuppressKeyPress = true;
                        return;
                    }
                    break;
                case Keys.Down:
                case Keys.Right:
                    // When the selection already reaches the trailing two characters the key is
                    // suppressed; without Shift the selection also collapses to its end.
                    if (SelectionStart + SelectionLength + 2 >= Text.Length)
                        e.SuppressKeyPress = true;
                    if (e.Shift)
                        break;
                    SelectionStart += SelectionLength;
                    SelectionLength = 0;
                    break;
                case Keys.Delete:
                    // In "12,50 €" with the caret at 5, before the space, 5 + 2 is not below 7, so
                    // the caret moves to 4 and Delete removes the last fraction digit instead of
                    // the space. A selection starting before the suffix is cut back to end at it.
                    if (SelectionStart + SelectionLength + 2 >= Text.Length)
                    {
                        if (SelectionStart + 2 < Text.Length)
                            SelectionLength = Text.Length - SelectionStart - 2;
                        else if (SelectionStart > 0)
                            SelectionStart -= 1;
                        else
                            e.SuppressKeyPress = true;
                    }
                    else
                    {
                        // A selection holding the separator is stretched to the suffix, so the
                        // whole fraction goes with it: selecting "2," in "12,50 €" deletes "2,50".
                        if (Text.Substring(SelectionStart, SelectionLength).Split(System.Globalization.CultureInfo.CurrentCulture.NumberFormat.CurrencyDecimalSeparator[0]).Length <= 1)
                            break;
                        SelectionLength = Text.Length - SelectionStart - 2;
                    }
                    break;
                case Keys.End:
                    // Shift+End selects up to the suffix; End alone puts the caret just before it.
                    // The key is suppressed in both cases.
                    if (e.Shift && !e.Alt && !e.Control)
                        SelectionLength = Text.Length - SelectionStart - 2;
                    else
                    {
                        SelectionStart = Text.Length - 2;
                        SelectionLength = 0;
                    }
                    e.SuppressKeyPress = true;
                    break;
            }
        }

        protected override void OnKeyPress(System.Windows.Forms.KeyPressEventArgs e)
        {
            base.OnKeyPress(e);
            if (e.KeyChar < ' ') //not all ASCII characters are typed as alphanumeric
                return;
            string str;
            string[] arr;
            int start;
            switch (e.KeyChar)
            {
                case '0':
                case '1':
                case '2':
                case '3':
                case '4':
                case '5':
                case '6':
                case '7':
                case '8':
                case '9':
                    KeyType = true;
                    // A bare "0" amount (no fraction) is cleared to just the suffix, so the typed
                    // digit replaces the zero instead of following it.
                    if (Text.Replace(System.Globalization.CultureInfo.CurrentCulture.NumberFormat.CurrencySymbol, "").Replace(" ", "") == "0")
                    {
                        Text = " " + System.Globalization.CultureInfo.CurrentCulture.NumberFormat.CurrencySymbol;
                        SelectionStart = 0;
                        SelectionLength = 0;
                    }
                    // A digit in front of the sign would leave no readable amount.
                    if (SelectionStart == 0 && SelectionLength == 0 && (Text.StartsWith("+") || Text.StartsWith("-")))
                    {
                        e.Handled = true;
                        return;
                    }

                    // The text as it would be after the key, used for both checks below.
                    str = Text.Remove(SelectionStart, SelectionLength).Insert(SelectionStart, e.KeyChar.ToString());
                    arr = str.Split(System.Globalization.CultureInfo.CurrentCulture.NumberFormat.CurrencyDecimalSeparator[0]);
                    // A digit that would make the fraction longer than allowed is rejected: typing
                    // 7 after "1,25" gives "257", three digits against two. The maximum check
                    // below still runs.
                    if (arr.Length > 1)
                        if (arr[1].Replace(System.Globalization.CultureInfo.CurrentCulture.NumberFormat.CurrencySymbol, "").Replace(" ", "").Length > (System.Globalization.CultureInfo.CurrentCulture.NumberFormat.CurrencyDecimalDigits + Convert.ToByte(allowTenth)))
                            e.Handled = true;
                    
                    // With MaxVal 100, typing 9 at index 2 of "99,00 €" gives "999,00 €", which is
                    // 999 and is rejected.
                    if (Currency2Decimal(str) > MaxVal)
                    {
                        e.Handled = true;
                        return;
                    }
                    break;
                case ',':
                case '.':
                    KeyType = true;
                    // A selection holding the separator is removed first, so the new separator
                    // replaces it.
                    if (Text.Substring(SelectionStart, SelectionLength).Contains(System.Globalization.CultureInfo.CurrentCulture.NumberFormat.CurrencyDecimalSeparator))
                    {
                        // Setting Text puts the caret at the start, so it is put back.
                        start = SelectionStart;
                        Text = Text.Remove(SelectionStart, SelectionLength);
                        SelectionStart = start;
                    }
                    // Either '.' or ',' inserts the culture's separator, and only when none is
                    // present, so a second separator key changes nothing.
                    if (!Text.Contains(System.Globalization.CultureInfo.CurrentCulture.NumberFormat.CurrencyDecimalSeparator))
                    {
                        start = SelectionStart;
                        Text = Text.Remove(SelectionStart, SelectionLength).Insert(SelectionStart, System.Globalization.CultureInfo.CurrentCulture.NumberFormat.CurrencyDecimalSeparator);
                        // A separator typed in front of the digits gets a "0" before it: ",50 €"
                        // becomes "0,50 €" and the caret lands after the separator.
                        if (this.Text.Replace(" ", "").Replace("-", "").Replace("+", "")[0] == System.Globalization.CultureInfo.CurrentCulture.NumberFormat.CurrencyDecimalSeparator[0])
                        {
                            this.Text = this.Text.Insert(start, "0");
                            start++;
                        }
                        SelectionStart = start + 1;
                    }
                    // The separator was already written into Text, so the raw key is dropped.
                    e.Handled = true;
                    return;
                // Signs cannot be typed; a sign only appears through AllowNegative.
                case '+':
                case '-':
                    e.Handled = true;
                    return;
                // Any other printable character is rejected.
                default:
                    e.Handled = true;
                    break;
            }
        }

        public static decimal Currency2Decimal(string str)
        {
            // A leading "0" lets an empty or separator-first string such as ".5" parse as 0 or
            // 0.5; it goes behind a sign, so "-12,5" reads as -12.5. As in FormatText, a '.' next
            // to a ',' separator is a thousands mark. Convert.ToDecimal uses the current culture
            // and throws FormatException on any text left over.
            str = str.Replace(" ", "").Replace(System.Globalization.CultureInfo.CurrentCulture.NumberFormat.CurrencySymbol, "").Replace("EUR", "").Replace(".", str.Contains(System.Globalization.CultureInfo.CurrentCulture.NumberFormat.CurrencyDecimalSeparator) && System.Globalization.CultureInfo.CurrentCulture.NumberFormat.CurrencyDecimalSeparator != "." ? "" : System.Globalization.CultureInfo.CurrentCulture.NumberFormat.CurrencyDecimalSeparator);
            return Convert.ToDecimal(str.StartsWith("-") || str.StartsWith("+") ? str.Insert(1, "0") : "0" + str);
        }

        public static string CurrencyText
        {
            get
            {
                return System.Globalization.CultureInfo.CurrentCulture.NumberFormat.CurrencySymbol;
            }
        }

        /// <summary>
        /// Uses the current culture's full currency pattern, including symbol position and group
        /// separators, so the result can differ from the layout FormatText builds.
        /// </summary>
        public static string Decimal2Currency(decimal val)
        {
            return val.ToString("C");
        }
    }
}

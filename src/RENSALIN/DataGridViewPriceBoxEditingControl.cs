/*
 * Adapts PriceBox to act as a DataGridView cell editor. The grid hands in itself and the row
 * index, styles the box and prepares the selection. Every text change, every formatted-value
 * assignment and every leave sets valueChanged and, once a grid is attached, marks its current
 * cell dirty. On leaving, PriceBox's own formatting runs first, then this class reformats the
 * result again. Selections and caret positions leave out the last two characters, the space and
 * the currency symbol.
 */
using System;
using System.Windows.Forms;
using System.Drawing;

namespace RENSALIN
{
    /// <summary>
    /// PriceBox used as a DataGridView cell editor; any change of text marks the current cell
    /// dirty.
    /// </summary>
    class DataGridViewPriceBoxEditingControl : PriceBox, IDataGridViewEditingControl
    {
        /// <summary>
        /// Stored from and returned to the grid through EditingControlRowIndex; nothing else here
        /// reads it.
        /// </summary>
        protected int rowIndex;
        /// <summary>
        /// Set by NotifyDataGridViewOfValueChange and cleared only through the
        /// EditingControlValueChanged setter.
        /// </summary>
        protected bool valueChanged;
        /// <summary>
        /// Null until the grid assigns EditingControlDataGridView, so the notification checks it
        /// before use.
        /// </summary>
        protected DataGridView dataGridView;

        public DataGridViewPriceBoxEditingControl() { }

        #region Interface IDataGridViewEditingControl
        public int EditingControlRowIndex
        {
            get { return rowIndex; }
            set { rowIndex = value; }
        }

        public void FormatTextTest(String text)
        {
        }

        protected virtual void NotifyDataGridViewOfValueChange()
        {
            // Sets the flag even before a grid is attached, so a later query still reports the
            // change.
            valueChanged = true;
            if(dataGridView != null)
                dataGridView.NotifyCurrentCellDirty(true);
        }

        public bool EditingControlValueChanged
        {
            get { return valueChanged; }
            set { valueChanged = value; }
        }

        /// <summary>
        /// Runs after the base formatting, so the grid sees the formatted text.
        /// </summary>
        protected override void OnTextChanged(EventArgs e)
        {
            base.OnTextChanged(e);
            // Also runs for text set by formatting, not just typing, so a reformat alone marks the
            // cell dirty.
            NotifyDataGridViewOfValueChange();
        }

        public virtual DataGridView EditingControlDataGridView
        {
            get { return dataGridView; }
            set { dataGridView = value; }
        }

        public Cursor EditingPanelCursor
        {
            get { return Cursors.Default; }
        }

        public Object GetEditingControlFormattedValue(DataGridViewDataErrorContexts context)
        {
            // Returns the shown text with separator, space and symbol, e.g. "12.50 €"; the context
            // argument is not used.
            return Text;
        }

        public Object EditingControlFormattedValue
        {
            get { return Text; }
            set
            {
                // Throws when value is null.
                Text = value.ToString();
                NotifyDataGridViewOfValueChange();
            }
        }

        public virtual Boolean EditingControlWantsInputKey(Keys keyData, Boolean dataGridViewWantsInputKey)
        {
            // Navigation and Delete stay inside the editor, so the grid does not move to another
            // cell while an amount is edited.
            switch (keyData & Keys.KeyCode)
            {
                case Keys.Delete:
                case Keys.Left:
                case Keys.Right:
                case Keys.Home:
                case Keys.End:
                case Keys.Up:
                case Keys.Down:
                    return true;
                default:
                    // Any other key reaches the editor only when the grid does not claim it.
                    return !dataGridViewWantsInputKey;
            }
        }

        public virtual void PrepareEditingControlForEdit(bool selectAll)
        {
            // Selects all but the last two characters: in "12.50 €" (7 characters) the selection
            // is 0 to 5, covering "12.50".
            if (selectAll)
            {
                SelectionStart = 0;
                if (Text.Length > 1)
                    SelectionLength = Text.Length - 2;
                else
                    SelectionLength = 0;
            }
            else
            {
                // Puts the caret just before the space, at 5 in "12.50 €"; a text of zero or one
                // character puts it at the end.
                SelectionLength = 0;
                if (Text.Length > 1)
                    SelectionStart = Text.Length - 2;
                else
                    SelectionStart = Text.Length;
            }
        }

        public virtual Boolean RepositionEditingControlOnValueChange
        {
            // False keeps the editor where it is when its value changes.
            get { return false; }
        }

        public virtual void ApplyCellStyleToEditingControl(DataGridViewCellStyle dataGridViewCellStyle)
        {
            Font = dataGridViewCellStyle.Font;
            ForeColor = dataGridViewCellStyle.ForeColor;
            BackColor = dataGridViewCellStyle.BackColor;
            // Alignment is always right; the cell style's alignment is not applied.
            TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
        }

        private static HorizontalAlignment translateAlignment(DataGridViewContentAlignment align)
        {
            switch (align)
            {
                case DataGridViewContentAlignment.TopLeft:
                case DataGridViewContentAlignment.MiddleLeft:
                case DataGridViewContentAlignment.BottomLeft:
                    return HorizontalAlignment.Left;
                case DataGridViewContentAlignment.TopCenter:
                case DataGridViewContentAlignment.MiddleCenter:
                case DataGridViewContentAlignment.BottomCenter:
                    return HorizontalAlignment.Center;
                case DataGridViewContentAlignment.TopRight:
                case DataGridViewContentAlignment.MiddleRight:
                case DataGridViewContentAlignment.BottomRight:
                    return HorizontalAlignment.Right;
                default:
                    // Only the nine defined alignments are accepted; any other value throws.
                    throw new ArgumentException("Error: Invalid Content Alignment!");
            }
        }
        #endregion

        protected override void OnEnter(EventArgs e)
        {
            base.OnEnter(e);
            // With NowEnter set, PriceBox's OnMouseDown reselects the number and OnClick clears
            // the flag, so the click that enters keeps the selection.
            NowEnter = true;
            Focus();
            SelectionStart = 0;
            if (Text.Length > 1)
                SelectionLength = Text.Length - 2;
            else
                SelectionLength = 0;
        }

        /// <summary>
        /// The grid is notified after the reformatting, so the committed text is the formatted one.
        /// </summary>
        protected override void OnLeave(EventArgs e)
        {
            // PriceBox's OnLeave formats first, stripping stray characters and leading zeros; this
            // class's FormatText then runs on that result.
            base.OnLeave(e);
            FormatText(Text);
            NotifyDataGridViewOfValueChange();
        }

        /// <summary>
        /// Unlike the base formatter, other characters are not removed and leading zeros are kept.
        /// As there, a '.' next to a ',' separator is a thousands mark and is dropped.
        /// </summary>
        private void FormatText(string text)
        {
            // With a ',' separator, "1.234,50 €" contains ',', so the '.' is dropped and the split
            // gives "1234" and "50". Any parts after a second separator are ignored.
            string[] arr = text.Replace(" ", "").Replace(System.Globalization.CultureInfo.CurrentCulture.NumberFormat.CurrencySymbol, "").Replace("EUR", "").Replace(".", text.Contains(System.Globalization.CultureInfo.CurrentCulture.NumberFormat.CurrencyDecimalSeparator) && System.Globalization.CultureInfo.CurrentCulture.NumberFormat.CurrencyDecimalSeparator != "." ? "" : System.Globalization.CultureInfo.CurrentCulture.NumberFormat.CurrencyDecimalSeparator).Split(System.Globalization.CultureInfo.CurrentCulture.NumberFormat.CurrencyDecimalSeparator[0]);
            // An empty integer part becomes "0", so ",5" gives "0,5".
            if (arr[0].Length == 0)
                arr[0] = "0";
            if (arr.Length > 1)
            {
                // Pads and then cuts the fraction to the digit count, plus one with allowTenth:
                // with two digits and allowTenth set, "5" becomes "5000", then "500".
                arr[1] += new string('0', System.Globalization.CultureInfo.CurrentCulture.NumberFormat.CurrencyDecimalDigits + Convert.ToByte(allowTenth));
                arr[0] += System.Globalization.CultureInfo.CurrentCulture.NumberFormat.CurrencyDecimalSeparator + arr[1].Substring(0, System.Globalization.CultureInfo.CurrentCulture.NumberFormat.CurrencyDecimalDigits + Convert.ToByte(allowTenth));
            }
            else
            {
                // Without a separator, zero decimals are added, so "12" becomes "12.00" for two
                // digits.
                arr[0] += System.Globalization.CultureInfo.CurrentCulture.NumberFormat.CurrencyDecimalSeparator + new string('0', System.Globalization.CultureInfo.CurrentCulture.NumberFormat.CurrencyDecimalDigits + Convert.ToByte(allowTenth));
            }
            // The space and symbol go last, which the selection logic relies on when it treats the
            // last two characters as non-number.
            Text = arr[0] + " " + System.Globalization.CultureInfo.CurrentCulture.NumberFormat.CurrencySymbol;
        }
    }
}

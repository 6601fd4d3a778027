using System;
using System.Windows.Forms;
using System.Globalization;
using System.ComponentModel;
using System.Drawing.Design;

namespace RENSALIN
{
    /// <summary>
    /// Currency cell whose stored Value is a formatted string: digits, culture decimal separator,
    /// fraction, a space and the currency symbol. The fraction has the culture's currency digits,
    /// plus one when AllowTenth is set.
    /// </summary>
    public class DataGridViewPriceBoxCell : DataGridViewTextBoxCell
    {
        protected bool NegVal; // used for checking if the cell value is negative
        protected decimal MaxVal; // used for checking the maximum value of the cell
        protected bool allowTenth; // used to check whether if the cell is to edit the tenth fraction of a currency

        /// <summary>
        /// constructor for DataGridViewPriceBoxCell object, which aligns the data to the right.
        /// </summary>
        public DataGridViewPriceBoxCell() : base()
        {
            // Align the price to the right.
            this.Style.Alignment = DataGridViewContentAlignment.MiddleRight;
        }

        /// <summary>
        /// duplicate a DataGridViewPriceBoxCell object.
        /// </summary>
        /// <returns>the duplicated DataGridViewPriceBoxCell object.</returns>
        override public object Clone()
        {
            // Every setting added to this class must be copied here as well, or cells cloned from
            // it fall back to the defaults.
            DataGridViewPriceBoxCell cell = base.Clone() as DataGridViewPriceBoxCell;
            if (cell != null)
            {
                cell.AllowNegative = this.AllowNegative;
                cell.MaximumValue = this.MaximumValue;
                cell.AllowTenth = this.AllowTenth;

                // Align the price to the right.
                cell.Style.Alignment = DataGridViewContentAlignment.MiddleRight;
            }

            return cell;
        }

        public override void InitializeEditingControl(int rowIndex, object initialFormattedValue, DataGridViewCellStyle dataGridViewCellStyle)
        {
            // Set the value of the editing control to the current cell value.
            // Mono's DataGridViewTextBoxCell puts its own TextBox in place of this cell's editor (and
            // disposes it), so on Mono that base step is left out.
            if (Type.GetType("Mono.Runtime") == null)
                base.InitializeEditingControl(rowIndex, initialFormattedValue, dataGridViewCellStyle);
            DataGridViewPriceBoxEditingControl ctl = this.DataGridView.EditingControl as DataGridViewPriceBoxEditingControl;

            DataGridViewColumn Column = this.OwningColumn;

            if (Column is DataGridViewPriceBoxColumn)
            {
                // The editor gets the same limits as the cell before editing starts, so typed
                // input is checked by the same rules.
                ctl.NegVal = this.NegVal;
                ctl.MaxVal = this.MaxVal;
                ctl.allowTenth = this.allowTenth; 
                // Normalises Value first so the text copied into the editor below is already in
                // the stored format.
                FormatText();

                ctl.TextAlign = HorizontalAlignment.Right;
                ctl.SelectionStart = 0;
                ctl.SelectionLength = ctl.Text.Length - 2;

                if (this.Value != null)
                {
                    // assume value to have been properly formatted
                    ctl.Text = this.Value as string;
                }
            }
        }

        protected override void OnLeave(int rowIndex, bool throughMouseClick)
        {
            base.OnLeave(rowIndex, throughMouseClick);
            // Re-normalises on leave so whatever was typed is shown in the stored format.
            FormatText();
        }

        private void FormatText()
        {
            // Shared cells (RowIndex -1) and null values are left untouched; any parse failure is
            // swallowed and Value keeps its old content.
            if (this.RowIndex >= 0)
            {
                if (this.Value != null)
                {
                    try
                    {
                        string valStr = (string)this.Value;
                        // strip away the thousand seperators (a '.' next to a ',' separator) and currency symbols
                        // then replace the places holder with the proper currency seperator
                        string[] valSplit = ((string)this.Value)
                                                            .Replace(" ", "")
                                                            .Replace(NumberFormatInfo.CurrentInfo.CurrencySymbol, "")
                                                            .Replace("EUR", "")
                                                            .Replace(".", valStr.Contains(NumberFormatInfo.CurrentInfo.CurrencyDecimalSeparator) && NumberFormatInfo.CurrentInfo.CurrencyDecimalSeparator != "." ? "" : NumberFormatInfo.CurrentInfo.CurrencyDecimalSeparator)
                                                            .Split(NumberFormatInfo.CurrentInfo.CurrencyDecimalSeparator[0]);
                        valSplit[0] = valSplit[0].TrimStart(new char[] { '0', ' ' });
                        // have to use the already leading zeros replaced formatted text so that only atmost one leading zero is allowed
                        // and is placed in rightfully ; Means if cell value is null fix to "0" leading
                        if (valSplit[0].Length == 0) { valSplit[0] = "0"; }
                        int splitChk = valSplit.Length;
                        if (splitChk > 1)
                        {
                            // Padding with zeros first means the Substring never runs past the
                            // end; extra fraction digits are cut, not rounded: "12,3456" with two
                            // digits gives "12,34".
                            valSplit[1] += new string('0', NumberFormatInfo.CurrentInfo.CurrencyDecimalDigits + Convert.ToByte(allowTenth));
                            valSplit[0] += NumberFormatInfo.CurrentInfo.CurrencyDecimalSeparator + valSplit[1].Substring(0, NumberFormatInfo.CurrentInfo.CurrencyDecimalDigits + Convert.ToByte(allowTenth));
                        }
                        else
                        {
                            valSplit[0] += NumberFormatInfo.CurrentInfo.CurrencyDecimalSeparator + new string('0', NumberFormatInfo.CurrentInfo.CurrencyDecimalDigits + Convert.ToByte(allowTenth));
                        }

                        // The result is again parseable by this same code, so formatting an
                        // already formatted value leaves it unchanged.
                        this.Value = valSplit[0] + " " + NumberFormatInfo.CurrentInfo.CurrencySymbol;
                    }
                    catch { }
                }
            }
        }

        /// <summary>
        /// Sets the value of the cell. This a replacement of the original CellValue property.
        /// </summary>
        /// <param name="rowIndex"></param>
        /// <param name="value">The value to be assigned to the cell.</param>
        /// <returns>true if the cell value is successfully set to the specified value; otherwise, false.</returns>
        protected override bool SetValue(int rowIndex, object value)
        {
            // Example with separator ",", two digits and symbol "€": "0012.5 €" loses spaces and
            // symbol, "." becomes ",", the parts "0012" and "5" become "12" and "50", giving
            // "12,50 €".
            if (value != null)
            {
                // strip away the thousand seperators (a '.' next to a ',' separator) and currency symbols
                // then replace the places holder with the proper currency seperator
                string[] valSplit = Convert.ToString(value)
                                                    .Replace(" ", "")
                                                    .Replace(NumberFormatInfo.CurrentInfo.CurrencySymbol, "")
                                                    .Replace("EUR", "")
                                                    .Replace(".", Convert.ToString(value).Contains(NumberFormatInfo.CurrentInfo.CurrencyDecimalSeparator) && NumberFormatInfo.CurrentInfo.CurrencyDecimalSeparator != "." ? "" : NumberFormatInfo.CurrentInfo.CurrencyDecimalSeparator)
                                                    .Split(NumberFormatInfo.CurrentInfo.CurrencyDecimalSeparator[0]);
                // Remove the leading zero
                valSplit[0] = valSplit[0].TrimStart(new char[] { '0', ' ' });

                // have to use the already leading zeros replaced formatted text so that only atmost one leading zero is allowed
                // and is placed in rightfully ; Means if cell value is null fix to "0" leading
                if (valSplit[0].Length == 0) { valSplit[0] = "0"; }

                int splitChk = valSplit.Length;
                if (splitChk > 1)
                {
                    valSplit[1] += new string('0', NumberFormatInfo.CurrentInfo.CurrencyDecimalDigits + Convert.ToByte(allowTenth));
                    valSplit[0] += NumberFormatInfo.CurrentInfo.CurrencyDecimalSeparator + valSplit[1].Substring(0, NumberFormatInfo.CurrentInfo.CurrencyDecimalDigits + Convert.ToByte(allowTenth));
                }
                else
                {
                    valSplit[0] += NumberFormatInfo.CurrentInfo.CurrencyDecimalSeparator + new string('0', NumberFormatInfo.CurrentInfo.CurrencyDecimalDigits + Convert.ToByte(allowTenth));
                }
                
                value = valSplit[0] + " " + NumberFormatInfo.CurrentInfo.CurrencySymbol;
            }
            // Null is stored as is; its display then comes from the NullValue built in
            // GetFormattedValue.
            return base.SetValue(rowIndex, value);
        }

        protected override object GetFormattedValue(object value, int rowIndex, ref DataGridViewCellStyle cellStyle, TypeConverter valueTypeConverter, TypeConverter formattedValueTypeConverter, DataGridViewDataErrorContexts context)
        {
            // Works on a copy so the NullValue set here does not leak into the shared column or
            // grid style.
            DataGridViewCellStyle dgvcs = new DataGridViewCellStyle(cellStyle);
            // Example with separator ",", two digits, symbol "€": null shows "0,00 €", or "0,000
            // €" with AllowTenth; with zero digits the separator is left out.
            int iDecDig = NumberFormatInfo.CurrentInfo.CurrencyDecimalDigits + Convert.ToByte(allowTenth);
            dgvcs.NullValue = "0";
            if (iDecDig > 0)
            {
                dgvcs.NullValue += NumberFormatInfo.CurrentInfo.CurrencyDecimalSeparator + new string('0', iDecDig);
            }
            dgvcs.NullValue += " " + NumberFormatInfo.CurrentInfo.CurrencySymbol;
            
            return base.GetFormattedValue(value, rowIndex, ref dgvcs, valueTypeConverter, formattedValueTypeConverter, context);
        }

        /// <summary>
        /// Gets the DataGridViewEditingControlAttributes associated with this cell. This property is read-only.
        /// </summary>
        public override Type EditType
        {
            get
            {
                return typeof(DataGridViewPriceBoxEditingControl);
            }
        }

        /// <summary>
        /// returns if the cell value can have negative value
        /// </summary>
        public virtual bool AllowNegative
        {
            get
            {
                return this.NegVal;
            }
            set
            {
                this.NegVal = value;
                // Repaint only while the grid is alive; setting the property during grid teardown
                // must not touch a disposed control.
                if ((this.DataGridView != null) &&
                    !this.DataGridView.IsDisposed &&
                    !this.DataGridView.Disposing)
                {
                    this.DataGridView.InvalidateColumn(this.ColumnIndex);
                }
                FormatText();
            }
        }

        /// <summary>
        /// returns the upper limit of the cell value
        /// </summary>
        public virtual decimal MaximumValue
        {
            get
            {
                return this.MaxVal;
            }
            set
            {
                this.MaxVal = value;
                if ((this.DataGridView != null) &&
                    !this.DataGridView.IsDisposed &&
                    !this.DataGridView.Disposing)
                {
                    this.DataGridView.InvalidateColumn(this.ColumnIndex);
                }
                FormatText();
            }
        }

        public virtual bool AllowTenth
        {
            get
            {
                return this.allowTenth;
            }
            set
            {
                // Changing the digit count rewrites the stored value: "12,50 €" becomes "12,500
                // €", and switching back cuts it to "12,50 €".
                this.allowTenth = value;
                if ((this.DataGridView != null) &&
                    !this.DataGridView.IsDisposed &&
                    !this.DataGridView.Disposing)
                {
                    this.DataGridView.InvalidateColumn(this.ColumnIndex);
                }
                FormatText();
            }
        }

        /// <summary>
        /// Decides which keys start editing; keys returning false stay with the grid for
        /// navigation.
        /// </summary>
        public override bool KeyEntersEditMode(KeyEventArgs e)
        {
            switch(e.KeyCode)
            {
                case Keys.Delete:
                    // Delete opens the editor only on a selected cell.
                    return this.Selected;
                case Keys.C:
                case Keys.V:
                    if (e.Control && !e.Alt && !e.Shift)
                    {
                        return true;
                    }
                    break;
                default:
                    if ((!e.Shift && !e.Alt && !e.Control) &&
                        ((char.IsDigit((char)e.KeyCode)) || // The digits
                        e.KeyCode == Keys.OemMinus || e.KeyCode == Keys.Subtract || // The subtract key - can have negative numbers
                        e.KeyCode == Keys.Oemplus || e.KeyCode == Keys.Add || // The add key - can be used toggle between negative and positive numbers
                        e.KeyCode == Keys.Oemcomma || e.KeyCode == Keys.Decimal || // comma or dot
                        (e.KeyCode >= Keys.NumPad0 && e.KeyCode <= Keys.NumPad9))) // numeric digits
                    {
                        return true;
                    }
                    else { return false; }
            }
            return false;
        }

        public override string ToString()
        {
            return "DataGridViewPriceBoxCell { ColumnIndex=" +
                    this.ColumnIndex.ToString(CultureInfo.CurrentCulture) + ", RowIndex=" +
                    this.RowIndex.ToString(CultureInfo.CurrentCulture) + " }";
        }
    }
}

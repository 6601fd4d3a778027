using System;
using System.Windows.Forms;
using System.Globalization;
using System.ComponentModel;
using System.Drawing.Design;

namespace RENSALIN
{
    /// <summary>
    /// Integer count cell; the editor is limited by MaximumValue and a null value displays as 0.
    /// </summary>
    public class DataGridViewNumberBoxCell : DataGridViewTextBoxCell
    {
        protected long MaxVal; // used for checking the maximum value of the cell

        /// <summary>
        /// constructor for DataGridViewNumberBoxCell object, which aligns the data to the right.
        /// </summary>
        public DataGridViewNumberBoxCell() : base()
        {
            // Lets the grid parse edited text as a 64-bit integer rather than keep it as a string.
            this.ValueType = (new Int64().GetType());

            // Align the price to the right.
            this.Style.Alignment = DataGridViewContentAlignment.MiddleRight;

        }

        /// <summary>
        /// duplicate a DataGridViewNumberBoxCell object.
        /// </summary>
        /// <returns>the duplicated DataGridViewNumberBoxCell object.</returns>
        override public object Clone()
        {
            DataGridViewNumberBoxCell cell = base.Clone() as DataGridViewNumberBoxCell;
            if (cell != null)
            {
                cell.MaximumValue = this.MaximumValue;
                // Every setting added to this class must be copied here as well, or cloned cells
                // lose it.
                cell.RowNullFixed = this.RowNullFixed;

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
            DataGridViewNumberBoxEditingControl ctl = this.DataGridView.EditingControl as DataGridViewNumberBoxEditingControl;

            DataGridViewColumn Column = this.OwningColumn;

            if (Column is DataGridViewNumberBoxColumn)
            {
                // The limit is handed to the editor before editing starts, so typed input is
                // checked against it.
                ctl.MaximumValue = this.MaxVal;
                ctl.TextAlign = HorizontalAlignment.Right;
                ctl.SelectAll(); // ! requires TextAlign to be set before SelectAll, else wont work.

                // use the rightalign selectall to overcome rightalign non writable at first character problem
                if (this.Value != null)
                {
                    ctl.Text = Convert.ToString(this.Value);
                }
            }
        }

        protected override object GetFormattedValue(object value, int rowIndex, ref DataGridViewCellStyle cellStyle, TypeConverter valueTypeConverter, TypeConverter formattedValueTypeConverter, DataGridViewDataErrorContexts context)
        {
            // Works on a copy so the "0" placeholder does not change the shared column or grid
            // style.
            DataGridViewCellStyle dgvcs = new DataGridViewCellStyle(cellStyle);
            dgvcs.NullValue = "0";

            return base.GetFormattedValue(value, rowIndex, ref dgvcs, valueTypeConverter, formattedValueTypeConverter, context);
        }

        /// <summary>
        /// Gets the DataGridViewEditingControlAttributes associated with this cell. This property is read-only.
        /// </summary>
        public override Type EditType
        {
            get
            {
                return typeof(DataGridViewNumberBoxEditingControl);
            }
        }

        /// <summary>
        /// Same storage as RowNullFixed; both names read and write this one field.
        /// </summary>
        public bool rowNullFixed;

        /// <summary>
        /// returns the upper limit of the cell value
        /// </summary>
        public virtual long MaximumValue
        {
            get
            {
                return this.MaxVal;
            }
            set
            {
                this.MaxVal = value;
            }
        }

        public virtual bool RowNullFixed
        {
            get
            {
                return this.rowNullFixed;
            }
            set
            {
                this.rowNullFixed = value;
            }
        }

        public override bool KeyEntersEditMode(KeyEventArgs e)
        {
            switch(e.KeyCode)
            {
                case Keys.Delete:
                    return this.Selected;
                case Keys.C:
                case Keys.V:
                    if (e.Control && !e.Alt && !e.Shift)
                    {
                        return true;
                    }
                    break;
                default:
                    // Only unmodified digit keys start editing; there is no minus or separator, as
                    // counts are whole and not negative.
                    if ((!e.Shift && !e.Alt && !e.Control) &&
                        ((char.IsDigit((char)e.KeyCode)) || // The digits
                        (e.KeyCode >= Keys.NumPad0 && e.KeyCode <= Keys.NumPad9))) // numeric digits
                    {
                        return true;
                    }
                    else { return false; }
            }
            return false;
        }

        protected override object GetValue(int rowIndex)
        {
            return base.GetValue(rowIndex);
        }

        protected override bool SetValue(int rowIndex, object value)
        {
            try
            {
                if (value != null)
                {
                    // Text such as "-3", "abc" or "12.5", or a number beyond UInt64, throws here;
                    // the catch then stores the raw value unconverted.
                    return base.SetValue(rowIndex, Convert.ToUInt64(value));
                }
            }
            catch { }

            return base.SetValue(rowIndex, value);
        }

        public override string ToString()
        {
            return "DataGridViewNumberBoxCell { ColumnIndex=" +
                    this.ColumnIndex.ToString(CultureInfo.CurrentCulture) + ", RowIndex=" +
                    this.RowIndex.ToString(CultureInfo.CurrentCulture) + " }";
        }
    }
}

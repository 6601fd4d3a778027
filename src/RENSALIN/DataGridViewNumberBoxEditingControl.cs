using System;
using System.Windows.Forms;
using System.Drawing;
using System.Timers;

namespace RENSALIN
{
    /// <summary>
    /// DataGridEditingControl class takes care of grid control editing. This class
    /// is a NumberBox control that is displayed within a grid cell to provide
    /// numeric editing abilities. 
    /// </summary>
    class DataGridViewNumberBoxEditingControl : NumberBox, IDataGridViewEditingControl
    {
        /// <summary>
        /// The grid sets this to the row of the cell being edited.
        /// </summary>
        protected int rowIndex;

        protected bool valueChanged;

        protected DataGridView dataGridView;

        public DataGridViewNumberBoxEditingControl()
        {

        }

        public int EditingControlRowIndex
        {
            get
            {
                return rowIndex;
            }
            set
            {
                rowIndex = value;
            }
        }

        /// <summary>
        /// The flag is set before the grid is told, so EditingControlValueChanged already reads
        /// true when the grid reacts. With no grid attached, only the flag changes.
        /// </summary>
        protected virtual void NotifyDataGridViewOfValueChange()
        {
            valueChanged = true;
            if (dataGridView != null)
            {
                dataGridView.NotifyCurrentCellDirty(true);
            }
        }

        /// <summary>
        /// Property which indicates whether the value of the editing control has
        /// changed or not
        /// </summary>
        public bool EditingControlValueChanged
        {
            get
            {
                return valueChanged;
            }
            set
            {
                valueChanged = value;
            }
        }

        /// <summary>
        /// Every text change, whether typed or set in code, marks the current cell dirty so the
        /// grid will commit the edit.
        /// </summary>
        protected override void OnTextChanged(EventArgs e)
        {
            base.OnTextChanged(e);
            NotifyDataGridViewOfValueChange();
        }

        /// <summary>
        /// Property which represents the hosting cell's DataGridView
        /// </summary>
        public virtual DataGridView EditingControlDataGridView
        {
            get
            {
                return dataGridView;
            }
            set
            {
                dataGridView = value;
            }
        }

        /// <summary>
        /// The cursor over the editing panel is always the default arrow.
        /// </summary>
        public Cursor EditingPanelCursor
        {
            get { return Cursors.Default; }
        }

        /// <summary>
        /// Returns the text associated with the editing control
        /// </summary>
        public object GetEditingControlFormattedValue(DataGridViewDataErrorContexts context)
        {
            return this.Text;
        }

        /// <summary>
        /// Property which represents the text associated with the editing control
        /// </summary>
        public object EditingControlFormattedValue
        {
            get
            {
                return this.Text;
            }
            // The value must not be null, since ToString is called on it. Setting Text also raises
            // TextChanged, so the grid is notified twice here.
            set
            {
                this.Text = value.ToString();
                NotifyDataGridViewOfValueChange();
            }
        }

        /// <summary>
        /// Method which determines which keys are input keys
        /// </summary>
        /// <param name="keyData">Key being Pressed</param>
        /// <param name="dataGridViewWantsInputKey">Whether something else wants the input</param>
        /// <returns>Whether the input key mathces certain patterns, i.e. movement or delete</returns>
        public virtual bool EditingControlWantsInputKey(Keys keyData, bool dataGridViewWantsInputKey)
        {
            // Let the editing control handle the keys listed.
            switch (keyData & Keys.KeyCode)
            {
                // These navigation keys and Delete stay with the box so they move the caret or
                // erase text inside the cell instead of moving the grid selection.
                case Keys.End:  // Indicates the END key is pressed.
                case Keys.Home: // Indicates the HOME key is pressed.
                case Keys.Left: // Indicates the LEFT ARROW key is pressed.
                case Keys.Up: // Indicates the UP ARROW key is pressed.
                case Keys.Right: // Indicates the RIGHT ARROW key is pressed.
                case Keys.Down: // Indicates the DOWN ARROW key is pressed.
                case Keys.Delete:
                    return true;
                default:
                    // Any other key goes to the box only when the grid does not claim it, so Tab,
                    // Enter and similar keys still reach the grid.
                    return !dataGridViewWantsInputKey;
            }
        }

        /// <summary>
        /// Method called by the DataGrid to enable the editing of the hosting Cell
        /// </summary>
        /// <param name="selectAll">Whether to select all of the text or just leave it as is in the char</param>
        public virtual void PrepareEditingControlForEdit(bool selectAll)
        {
            if (selectAll)
                SelectAll();
            else
                SelectionStart = this.ToString().Length;
        }

        /// <summary>
        /// Method that determines whether to move the editing control somewhere when the value changes
        /// </summary>
        /// <returns>Whether the control should be moved on Value Changed</returns>
        public virtual bool RepositionEditingControlOnValueChange
        {
            // Returning false keeps the control in place while its value changes.
            get
            {
                return false;
            }
        }

        /// <summary>
        /// Applies the formatting of the cell to the editing bix
        /// </summary>
        /// <param name="dataGridViewCellStyle">Style for the cell</param>
        public virtual void ApplyCellStyleToEditingControl(DataGridViewCellStyle dataGridViewCellStyle)
        {
            // Font and colours follow the cell style so the box blends into the cell it covers.
            Font = dataGridViewCellStyle.Font;
            ForeColor = dataGridViewCellStyle.ForeColor;
            BackColor = dataGridViewCellStyle.BackColor;
            // Alignment is forced to the right for numbers, whatever alignment the cell style asks
            // for.
            this.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
        }

        /// <summary>
        /// Leaving the control always marks the cell dirty, even when the text was never edited.
        /// </summary>
        protected override void OnLeave(EventArgs e)
        {
            base.OnLeave(e);

            FormatText(this.Text);
            NotifyDataGridViewOfValueChange();
        }

        private void FormatText(string text)
        {
            for (int i = 0; i < text.Length; i++)
            {
                if (!Char.IsDigit(text[i]))
                {
                    text = text.Remove(i--, 1);
                }
            }
            this.Text = text;
        }
    }
}

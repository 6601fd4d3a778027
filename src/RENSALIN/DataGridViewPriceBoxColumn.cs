/*
 * Defines a grid column whose settings live on a price-box cell template and are copied to the
 * column's existing cells. Each property getter reads the template and throws when there is none.
 * Each setter writes the template, then the cell of every row in this column, then repaints the
 * column, so rows created later and current rows agree.
 */
using System.ComponentModel;
using System.Globalization;
using System.Windows.Forms;


namespace RENSALIN
{
    /// <summary>
    /// Defines a column to host instances of the 
    /// <see cref="DataGridViewPriceBoxCell" /> cell type.
    /// </summary>
    public class DataGridViewPriceBoxColumn : DataGridViewColumn
    {
        /// <summary>
        /// Starting values that the constructor pushes into the template; later property sets
        /// change the template and cells, not these fields.
        /// </summary>
        protected bool NegVal = false;
        protected double MaxVal;
        protected bool allowTenth = false;



        /// <summary>
        /// Initializes a new instance of the
        /// <see cref="DataGridViewPriceBoxColumn" /> class.
        /// </summary>
        public DataGridViewPriceBoxColumn() : base(new DataGridViewPriceBoxCell())
        {
            // The base constructor has already installed a new price-box cell as the template, so
            // both flags are set false on it, and no rows are touched because no grid is attached
            // yet.
            AllowNegative = NegVal;
            AllowTenth = allowTenth;
        }

        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public override DataGridViewCell CellTemplate
        {
            get
            {
                return base.CellTemplate;
            }
            set
            {
                // Ensure that the cell used for the template is a DataGridViewPriceBoxCell.
                if (value != null &&
                    !value.GetType().IsAssignableFrom(typeof(DataGridViewPriceBoxCell)))
                {
                    throw new System.InvalidCastException("Cell type is not based upon the DataGridViewPriceBoxCell.");
                }
                // A null template is accepted and stored; until another template is set, every
                // setting property of this column then throws InvalidOperationException.
                base.CellTemplate = value;
            }
        }

        /// <summary>
        /// Returns a standard textual representation of the column.
        /// </summary>
        /// <returns>A string that represents the current DataGridViewPriceBoxColumn.</returns>
        public override string ToString()
        {
            // A column named Price at position 2 gives DataGridViewPriceBoxColumn { Name=Price,
            // Index=2 }.
            return "DataGridViewPriceBoxColumn { Name=" + Name +
                ", Index=" + Index.ToString(CultureInfo.CurrentCulture) + " }";
        }

        /// <summary>
        /// Gets or sets a value indicating whether the user can 
        /// enter negative values in the number box.
        /// </summary>
        [Category("Data")]
        [RefreshProperties(RefreshProperties.All)]
        [DefaultValue(false)]
        [Description("Allow negative values")]
        public virtual bool AllowNegative
        {
            get
            {
                if (this.CellTemplate == null)
                {
                    throw new System.InvalidOperationException("Operation cannot be completed because this DataGridViewColumn does not have a CellTemplate.");
                }
                return ((DataGridViewPriceBoxCell)(this.CellTemplate)).AllowNegative;
            }
            // The template is changed first so rows created from it inherit the value; without the
            // row loop, existing rows would keep the old setting.
            set
            {
                if (this.CellTemplate == null)
                {
                    throw new System.InvalidOperationException("Operation cannot be completed because this DataGridViewColumn does not have a CellTemplate.");
                }
                ((DataGridViewPriceBoxCell)(CellTemplate)).AllowNegative = value;

                // With no grid attached, only the template changes and rows pick up the value when
                // created from it.
                if (this.DataGridView != null)
                {
                    DataGridViewRowCollection rows = this.DataGridView.Rows;
                    int rowCount = rows.Count;

                    if (this.DataGridView != null && this.DataGridView.Rows != null)
                    {
                        // Rows come from SharedRow, which does not unshare them, so one assignment
                        // on a shared row's cell reaches every row sharing it.
                        for (int rowIndex = rowCount - 1; rowIndex >= 0; rowIndex--)
                        {
                            DataGridViewRow dataGridViewRow = rows.SharedRow(rowIndex);
                            DataGridViewCell dataGridViewCell = dataGridViewRow.Cells[this.Index];

                            // A row may hold another cell type in this column; such cells are
                            // skipped rather than cast.
                            if (dataGridViewCell is DataGridViewPriceBoxCell)
                            {
                                ((DataGridViewPriceBoxCell)dataGridViewCell).AllowNegative = value;
                            }
                        }
                    }

                    // Repaints the column so the new setting shows at once.
                    this.DataGridView.InvalidateColumn(this.Index);
                }
            }

        }

        /// <summary>
        /// Gets or sets a value indicating whether the user can add
        /// decimal point to value
        /// </summary>
        [Category("Data")]
        [RefreshProperties(RefreshProperties.All)]
        [DefaultValue(false)]
        [Description("Add additional decimal place")]
        public virtual bool AllowTenth
        {
            // Reads only the template; a cell set individually may hold a different value.
            get
            {
                if (this.CellTemplate == null)
                {
                    throw new System.InvalidOperationException("Operation cannot be completed because this DataGridViewColumn does not have a CellTemplate.");
                }
                return ((DataGridViewPriceBoxCell)(this.CellTemplate)).AllowTenth;
            }
            // Same propagation as AllowNegative: the template first, then each existing cell
            // through its shared row, then a repaint.
            set
            {
                if (this.CellTemplate == null)
                {
                    throw new System.InvalidOperationException("Operation cannot be completed because this DataGridViewColumn does not have a CellTemplate.");
                }
                ((DataGridViewPriceBoxCell)(CellTemplate)).AllowTenth = value;

                if (this.DataGridView != null)
                {
                    DataGridViewRowCollection rows = this.DataGridView.Rows;
                    int rowCount = rows.Count;

                    if (this.DataGridView != null && this.DataGridView.Rows != null)
                    {
                        for (int rowIndex = rowCount - 1; rowIndex >= 0; rowIndex--)
                        {
                            DataGridViewRow dataGridViewRow = rows.SharedRow(rowIndex);
                            DataGridViewCell dataGridViewCell = dataGridViewRow.Cells[this.Index];

                            if (dataGridViewCell is DataGridViewPriceBoxCell)
                            {
                                ((DataGridViewPriceBoxCell)dataGridViewCell).AllowTenth = value;
                            }
                        }
                    }

                    this.DataGridView.InvalidateColumn(this.Index);
                }
            }

        }

        /// <summary>
        /// Gets or sets a value representing highest value
        /// allowed to be input in this number box
        /// </summary>
        [Category("Data")]
        [RefreshProperties(RefreshProperties.All)]
        [DefaultValue(100)]
        [Description("Highest value")]
        public virtual decimal MaximumValue
        {
            get
            {
                if (this.CellTemplate == null)
                {
                    throw new System.InvalidOperationException("Operation cannot be completed because this DataGridViewColumn does not have a CellTemplate.");
                }
                return ((DataGridViewPriceBoxCell)(this.CellTemplate)).MaximumValue;
            }
            // The limit propagates like the other settings, and no range check is made here, so
            // any decimal, even a negative one, reaches the template and the cells.
            set
            {

                if (this.CellTemplate == null)
                {
                    throw new System.InvalidOperationException("Operation cannot be completed because this DataGridViewColumn does not have a CellTemplate.");
                }
                ((DataGridViewPriceBoxCell)(CellTemplate)).MaximumValue = value;

                if (this.DataGridView != null)
                {
                    DataGridViewRowCollection rows = this.DataGridView.Rows;
                    int rowCount = rows.Count;

                    if (this.DataGridView != null && this.DataGridView.Rows != null)
                    {
                        for (int rowIndex = rowCount - 1; rowIndex >= 0; rowIndex--)
                        {
                            DataGridViewRow dataGridViewRow = rows.SharedRow(rowIndex);
                            DataGridViewCell dataGridViewCell = dataGridViewRow.Cells[this.Index];

                            if (dataGridViewCell is DataGridViewPriceBoxCell)
                            {
                                ((DataGridViewPriceBoxCell)dataGridViewCell).MaximumValue = value;
                            }
                        }
                    }

                    this.DataGridView.InvalidateColumn(this.Index);
                }
            }

        }

    }
}

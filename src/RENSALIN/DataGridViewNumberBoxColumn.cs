using System;
using System.ComponentModel;
using System.Windows.Forms;
using System.Windows.Forms.Layout; 

namespace RENSALIN
{
    public class DataGridViewNumberBoxColumn : System.Windows.Forms.DataGridViewColumn
    {
        protected long MaxVal;
        protected bool rowNullFixed;
        /// <summary>
        /// Default to an numberbox cell
        /// </summary> 
        public DataGridViewNumberBoxColumn() 
            : base(new DataGridViewNumberBoxCell())
        { 
            MaxVal=255;
        } 
         
        //Add this tag so that serializer knows how to intitialize CellTemplate 
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden), Browsable(false)] 
        public override System.Windows.Forms.DataGridViewCell CellTemplate 
        {
            get
            { return base.CellTemplate; }
            set
            {
                // Ensure that the cell used for the template is a DataGridViewNumberBoxCell. 
                if (value != null &&
                    !value.GetType().IsAssignableFrom(typeof(DataGridViewNumberBoxCell)))
                {
                    string errMsg = "Cell type is not based upon the DataGridViewNumberBoxCell.";
                    throw new System.InvalidCastException(errMsg);
                }
                base.CellTemplate = value;
            }
        } 
         
        //Show the column name to help user understand what type of column this is 
        public override string ToString()
        {
            return "DataGridViewNumberBoxColumn { Name=" + Name + ", Index=" + Index.ToString(System.Globalization.CultureInfo.CurrentCulture) + " }";
        } 
         
        // Makes row 0 of the column read-only and frozen. 
        [DefaultValue(false),Category("Data"),Description("Row 0 can't be changed")]
        public bool RowNullFixed
        {
            get
            {
                if (CellTemplate == null)
                {
                    throw new System.InvalidOperationException("Operation cannot be completed because this DataGridViewColumn does not have a CellTemplate.");
                }
                return (((DataGridViewNumberBoxCell)CellTemplate)).RowNullFixed;
            }
            set
            {
                if (CellTemplate == null)
                {
                    throw new System.InvalidOperationException("Operation cannot be completed because this DataGridViewColumn does not have a CellTemplate.");
                }
                ((DataGridViewNumberBoxCell)CellTemplate).RowNullFixed = value;
                // cell templates are not in the grid and therfore do not automatically pick up changes.
                // As a result, check for null instead of relying on the disconnected CellTemplate.DataGridView property.
                if (this.DataGridView != null)
                {
                    // update the cells that already exist.
                    if (this.DataGridView != null && this.DataGridView.Rows != null)
                    {
                        int rowCount = this.DataGridView.Rows.Count;
                        for (int r = rowCount - 1; r >= 0; r--)
                        {
                            // ReadOnly can only be set on a cell of an unshared row.
                            DataGridViewCell dataGridViewCell = this.DataGridView.Rows[r].Cells[this.Index];

                            if (dataGridViewCell is DataGridViewNumberBoxCell)
                            {
                                DataGridViewNumberBoxCell cell = (DataGridViewNumberBoxCell)dataGridViewCell;
                                if (r == 0)
                                {
                                    this.DataGridView.Rows[0].Frozen = value;
                                    cell.ReadOnly = value;
                                }
                                else
                                    cell.ReadOnly=false;
                            }
                        }
                    }
                    this.DataGridView.InvalidateColumn(this.Index);
                }
            }
        }
        [Category("Data"), DefaultValue(254),Description("Highest value")]
        public long MaximumValue
        {
            get
            {
                if (CellTemplate == null)
                {
                    throw new System.InvalidOperationException("Operation cannot be completed because this DataGridViewColumn does not have a CellTemplate.");
                }
                return (((DataGridViewNumberBoxCell)CellTemplate)).MaximumValue;
            }
            set
            {
                if (CellTemplate == null)
                {
                    throw new System.InvalidOperationException("Operation cannot be completed because this DataGridViewColumn does not have a CellTemplate.");
                }
                ((DataGridViewNumberBoxCell)CellTemplate).MaximumValue = value;
                // cell templates are not in the grid and therfore do not automatically pick up changes.
                // As a result, check for null instead of relying on the disconnected CellTemplate.DataGridView property.
                if (this.DataGridView != null)
                {
                    // update the cells that already exist.
                    if (this.DataGridView != null && this.DataGridView.Rows != null)
                    {
                        int rowCount = this.DataGridView.Rows.Count;
                        for (int r = rowCount - 1; r >= 0; r--)
                        {
                            DataGridViewCell dataGridViewCell = this.DataGridView.Rows.SharedRow(r).Cells[this.Index];

                            if (dataGridViewCell is DataGridViewNumberBoxCell)
                                ((DataGridViewNumberBoxCell)dataGridViewCell).MaximumValue = value;
                        }
                    }
                    this.DataGridView.InvalidateColumn(this.Index);
                }
            }
        }
    }
}

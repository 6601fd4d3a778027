namespace Clicks_Manager {
    partial class DlgEditPrices {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing) {
            if (disposing && (components != null)) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        private void InitializeComponent() {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(DlgEditPrices));
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle1 = new System.Windows.Forms.DataGridViewCellStyle();
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle2 = new System.Windows.Forms.DataGridViewCellStyle();
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle3 = new System.Windows.Forms.DataGridViewCellStyle();
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle4 = new System.Windows.Forms.DataGridViewCellStyle();
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle5 = new System.Windows.Forms.DataGridViewCellStyle();
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle6 = new System.Windows.Forms.DataGridViewCellStyle();
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle7 = new System.Windows.Forms.DataGridViewCellStyle();
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle8 = new System.Windows.Forms.DataGridViewCellStyle();
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle9 = new System.Windows.Forms.DataGridViewCellStyle();
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle10 = new System.Windows.Forms.DataGridViewCellStyle();
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle11 = new System.Windows.Forms.DataGridViewCellStyle();
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle12 = new System.Windows.Forms.DataGridViewCellStyle();
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle13 = new System.Windows.Forms.DataGridViewCellStyle();
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle14 = new System.Windows.Forms.DataGridViewCellStyle();
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle15 = new System.Windows.Forms.DataGridViewCellStyle();
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle16 = new System.Windows.Forms.DataGridViewCellStyle();
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle17 = new System.Windows.Forms.DataGridViewCellStyle();
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle18 = new System.Windows.Forms.DataGridViewCellStyle();
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle19 = new System.Windows.Forms.DataGridViewCellStyle();
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle20 = new System.Windows.Forms.DataGridViewCellStyle();
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle21 = new System.Windows.Forms.DataGridViewCellStyle();
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle22 = new System.Windows.Forms.DataGridViewCellStyle();
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle23 = new System.Windows.Forms.DataGridViewCellStyle();
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle24 = new System.Windows.Forms.DataGridViewCellStyle();
            this.groupBox2 = new System.Windows.Forms.GroupBox();
            this.rbSingleColorSep = new System.Windows.Forms.RadioButton();
            this.rbSingleColorFC = new System.Windows.Forms.RadioButton();
            this.rbSingleColorSW = new System.Windows.Forms.RadioButton();
            this.cbSepPrintPrice = new System.Windows.Forms.CheckBox();
            this.contextMenuStrip1 = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.AddRow = new System.Windows.Forms.ToolStripMenuItem();
            this.RemoveRow = new System.Windows.Forms.ToolStripMenuItem();
            this.rabatteNeuBerechnen = new System.Windows.Forms.ToolStripMenuItem();
            this.btSave = new System.Windows.Forms.Button();
            this.splitContainer1 = new System.Windows.Forms.SplitContainer();
            this.splitContainer2 = new System.Windows.Forms.SplitContainer();
            this.cbFlatAdding = new System.Windows.Forms.CheckBox();
            this.label9 = new System.Windows.Forms.Label();
            this.numberBox3 = new RENSALIN.NumberBox();
            this.label8 = new System.Windows.Forms.Label();
            this.numberBox2 = new RENSALIN.NumberBox();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.label3 = new System.Windows.Forms.Label();
            this.label7 = new System.Windows.Forms.Label();
            this.numberBox1 = new RENSALIN.NumberBox();
            this.label4 = new System.Windows.Forms.Label();
            this.pbAddPrice = new RENSALIN.PriceBox();
            this.nbAddTime = new RENSALIN.NumberBox();
            this.label6 = new System.Windows.Forms.Label();
            this.label5 = new System.Windows.Forms.Label();
            this.pbBasePrice = new RENSALIN.PriceBox();
            this.nbBaseTime = new RENSALIN.NumberBox();
            this.cbArtNo = new System.Windows.Forms.CheckBox();
            this.cbPrintPlusCopy = new System.Windows.Forms.CheckBox();
            this.label2 = new System.Windows.Forms.Label();
            this.pbScanCharge = new RENSALIN.PriceBox();
            this.cbIntelligentDiscount = new System.Windows.Forms.CheckBox();
            this.label1 = new System.Windows.Forms.Label();
            this.pbPrintCharge = new RENSALIN.PriceBox();
            this.btRename = new System.Windows.Forms.Button();
            this.imageList1 = new System.Windows.Forms.ImageList(this.components);
            this.comPricelists = new System.Windows.Forms.ComboBox();
            this.cbSepA3Discount = new System.Windows.Forms.CheckBox();
            this.btAddCopy = new System.Windows.Forms.Button();
            this.btAdd = new System.Windows.Forms.Button();
            this.btDelete = new System.Windows.Forms.Button();
            this.cbSepA3Price = new System.Windows.Forms.CheckBox();
            this.cbBackDiscounts = new System.Windows.Forms.CheckBox();
            this.cbTenth = new System.Windows.Forms.CheckBox();
            this.dgv = new System.Windows.Forms.DataGridView();
            this.TabAnz = new RENSALIN.DataGridViewNumberBoxColumn();
            this.TabA4 = new RENSALIN.DataGridViewPriceBoxColumn();
            this.TabArtA4 = new RENSALIN.DataGridViewNumberBoxColumn();
            this.TabA3 = new RENSALIN.DataGridViewPriceBoxColumn();
            this.TabArtA3 = new RENSALIN.DataGridViewNumberBoxColumn();
            this.Tab1FA4 = new RENSALIN.DataGridViewPriceBoxColumn();
            this.TabArt1FA4 = new RENSALIN.DataGridViewNumberBoxColumn();
            this.Tab1FA3 = new RENSALIN.DataGridViewPriceBoxColumn();
            this.TabArt1FA3 = new RENSALIN.DataGridViewNumberBoxColumn();
            this.TabFA4 = new RENSALIN.DataGridViewPriceBoxColumn();
            this.TabArtFA4 = new RENSALIN.DataGridViewNumberBoxColumn();
            this.TabFA3 = new RENSALIN.DataGridViewPriceBoxColumn();
            this.TabArtFA3 = new RENSALIN.DataGridViewNumberBoxColumn();
            this.TabPA4 = new RENSALIN.DataGridViewPriceBoxColumn();
            this.TabArtPA4 = new RENSALIN.DataGridViewNumberBoxColumn();
            this.TabPA3 = new RENSALIN.DataGridViewPriceBoxColumn();
            this.TabArtPA3 = new RENSALIN.DataGridViewNumberBoxColumn();
            this.TabPFA4 = new RENSALIN.DataGridViewPriceBoxColumn();
            this.TabArtPFA4 = new RENSALIN.DataGridViewNumberBoxColumn();
            this.TabPFA3 = new RENSALIN.DataGridViewPriceBoxColumn();
            this.TabArtPFA3 = new RENSALIN.DataGridViewNumberBoxColumn();
            this.TabScan = new RENSALIN.DataGridViewPriceBoxColumn();
            this.TabArtScan = new RENSALIN.DataGridViewNumberBoxColumn();
            this.btAddDiscountStep = new System.Windows.Forms.Button();
            this.btCancel = new System.Windows.Forms.Button();
            this.dataSet1 = new System.Data.DataSet();
            this.dataGridViewNumberBoxColumn1 = new RENSALIN.DataGridViewNumberBoxColumn();
            this.dataGridViewPriceBoxColumn1 = new RENSALIN.DataGridViewPriceBoxColumn();
            this.dataGridViewPriceBoxColumn2 = new RENSALIN.DataGridViewPriceBoxColumn();
            this.dataGridViewPriceBoxColumn3 = new RENSALIN.DataGridViewPriceBoxColumn();
            this.dataGridViewPriceBoxColumn4 = new RENSALIN.DataGridViewPriceBoxColumn();
            this.dataGridViewPriceBoxColumn5 = new RENSALIN.DataGridViewPriceBoxColumn();
            this.dataGridViewPriceBoxColumn6 = new RENSALIN.DataGridViewPriceBoxColumn();
            this.dataGridViewPriceBoxColumn7 = new RENSALIN.DataGridViewPriceBoxColumn();
            this.dataGridViewPriceBoxColumn8 = new RENSALIN.DataGridViewPriceBoxColumn();
            this.dataGridViewPriceBoxColumn9 = new RENSALIN.DataGridViewPriceBoxColumn();
            this.dataGridViewPriceBoxColumn10 = new RENSALIN.DataGridViewPriceBoxColumn();
            this.dataGridViewPriceBoxColumn11 = new RENSALIN.DataGridViewPriceBoxColumn();
            this.groupBox2.SuspendLayout();
            this.contextMenuStrip1.SuspendLayout();
            this.splitContainer1.Panel1.SuspendLayout();
            this.splitContainer1.Panel2.SuspendLayout();
            this.splitContainer1.SuspendLayout();
            this.splitContainer2.Panel1.SuspendLayout();
            this.splitContainer2.Panel2.SuspendLayout();
            this.splitContainer2.SuspendLayout();
            this.groupBox1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.dgv)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.dataSet1)).BeginInit();
            this.SuspendLayout();
            // 
            // groupBox2
            // 
            this.groupBox2.Controls.Add(this.rbSingleColorSep);
            this.groupBox2.Controls.Add(this.rbSingleColorFC);
            this.groupBox2.Controls.Add(this.rbSingleColorSW);
            this.groupBox2.Location = new System.Drawing.Point(208, 70);
            this.groupBox2.Name = "groupBox2";
            this.groupBox2.Size = new System.Drawing.Size(189, 78);
            this.groupBox2.TabIndex = 12;
            this.groupBox2.TabStop = false;
            this.groupBox2.Text = "PrSingleColor";
            // 
            // rbSingleColorSep
            // 
            this.rbSingleColorSep.AutoSize = true;
            this.rbSingleColorSep.Location = new System.Drawing.Point(7, 57);
            this.rbSingleColorSep.Name = "rbSingleColorSep";
            this.rbSingleColorSep.Size = new System.Drawing.Size(107, 17);
            this.rbSingleColorSep.TabIndex = 2;
            this.rbSingleColorSep.TabStop = true;
            this.rbSingleColorSep.Text = "PrSingleColorSep";
            this.rbSingleColorSep.UseVisualStyleBackColor = true;
            this.rbSingleColorSep.CheckedChanged += new System.EventHandler(this.ColumnViewChanged);
            // 
            // rbSingleColorFC
            // 
            this.rbSingleColorFC.AutoSize = true;
            this.rbSingleColorFC.Location = new System.Drawing.Point(7, 37);
            this.rbSingleColorFC.Name = "rbSingleColorFC";
            this.rbSingleColorFC.Size = new System.Drawing.Size(104, 17);
            this.rbSingleColorFC.TabIndex = 1;
            this.rbSingleColorFC.TabStop = true;
            this.rbSingleColorFC.Text = "PrSingleColorFull";
            this.rbSingleColorFC.UseVisualStyleBackColor = true;
            this.rbSingleColorFC.CheckedChanged += new System.EventHandler(this.ColumnViewChanged);
            // 
            // rbSingleColorSW
            // 
            this.rbSingleColorSW.AutoSize = true;
            this.rbSingleColorSW.Location = new System.Drawing.Point(7, 17);
            this.rbSingleColorSW.Name = "rbSingleColorSW";
            this.rbSingleColorSW.Size = new System.Drawing.Size(106, 17);
            this.rbSingleColorSW.TabIndex = 0;
            this.rbSingleColorSW.TabStop = true;
            this.rbSingleColorSW.Text = "PrSingleColorSW";
            this.rbSingleColorSW.UseVisualStyleBackColor = true;
            this.rbSingleColorSW.CheckedChanged += new System.EventHandler(this.ColumnViewChanged);
            // 
            // cbSepPrintPrice
            // 
            this.cbSepPrintPrice.AutoSize = true;
            this.cbSepPrintPrice.Location = new System.Drawing.Point(12, 146);
            this.cbSepPrintPrice.Name = "cbSepPrintPrice";
            this.cbSepPrintPrice.Size = new System.Drawing.Size(90, 17);
            this.cbSepPrintPrice.TabIndex = 12;
            this.cbSepPrintPrice.Text = "SepPrintPrice";
            this.cbSepPrintPrice.UseVisualStyleBackColor = true;
            this.cbSepPrintPrice.CheckedChanged += new System.EventHandler(this.ColumnViewChanged);
            // 
            // contextMenuStrip1
            // 
            this.contextMenuStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.AddRow,
            this.RemoveRow,
            this.rabatteNeuBerechnen});
            this.contextMenuStrip1.Name = "contextMenuStrip1";
            this.contextMenuStrip1.Size = new System.Drawing.Size(188, 70);
            this.contextMenuStrip1.ItemClicked += new System.Windows.Forms.ToolStripItemClickedEventHandler(this.contextMenuStrip1_ItemClicked);
            // 
            // AddRow
            // 
            this.AddRow.Name = "AddRow";
            this.AddRow.Size = new System.Drawing.Size(187, 22);
            this.AddRow.Text = "AddDiscountStep";
            // 
            // RemoveRow
            // 
            this.RemoveRow.Name = "RemoveRow";
            this.RemoveRow.Size = new System.Drawing.Size(187, 22);
            this.RemoveRow.Text = "RemoveDiscountStep";
            // 
            // rabatteNeuBerechnen
            // 
            this.rabatteNeuBerechnen.Name = "rabatteNeuBerechnen";
            this.rabatteNeuBerechnen.Size = new System.Drawing.Size(187, 22);
            this.rabatteNeuBerechnen.Text = "RecalcDiscounts";
            // 
            // btSave
            // 
            this.btSave.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.btSave.Location = new System.Drawing.Point(270, 6);
            this.btSave.Name = "btSave";
            this.btSave.Size = new System.Drawing.Size(162, 23);
            this.btSave.TabIndex = 18;
            this.btSave.Text = "SaveAndClose";
            this.btSave.UseVisualStyleBackColor = true;
            this.btSave.Click += new System.EventHandler(this.btSave_Click);
            // 
            // splitContainer1
            // 
            this.splitContainer1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.splitContainer1.FixedPanel = System.Windows.Forms.FixedPanel.Panel2;
            this.splitContainer1.IsSplitterFixed = true;
            this.splitContainer1.Location = new System.Drawing.Point(0, 0);
            this.splitContainer1.Name = "splitContainer1";
            this.splitContainer1.Orientation = System.Windows.Forms.Orientation.Horizontal;
            // 
            // splitContainer1.Panel1
            // 
            this.splitContainer1.Panel1.Controls.Add(this.splitContainer2);
            // 
            // splitContainer1.Panel2
            // 
            this.splitContainer1.Panel2.Controls.Add(this.btAddDiscountStep);
            this.splitContainer1.Panel2.Controls.Add(this.btCancel);
            this.splitContainer1.Panel2.Controls.Add(this.btSave);
            this.splitContainer1.Size = new System.Drawing.Size(624, 379);
            this.splitContainer1.SplitterDistance = 321;
            this.splitContainer1.TabIndex = 19;
            // 
            // splitContainer2
            // 
            this.splitContainer2.Dock = System.Windows.Forms.DockStyle.Fill;
            this.splitContainer2.FixedPanel = System.Windows.Forms.FixedPanel.Panel1;
            this.splitContainer2.IsSplitterFixed = true;
            this.splitContainer2.Location = new System.Drawing.Point(0, 0);
            this.splitContainer2.Name = "splitContainer2";
            this.splitContainer2.Orientation = System.Windows.Forms.Orientation.Horizontal;
            // 
            // splitContainer2.Panel1
            // 
            this.splitContainer2.Panel1.Controls.Add(this.cbFlatAdding);
            this.splitContainer2.Panel1.Controls.Add(this.label9);
            this.splitContainer2.Panel1.Controls.Add(this.numberBox3);
            this.splitContainer2.Panel1.Controls.Add(this.label8);
            this.splitContainer2.Panel1.Controls.Add(this.numberBox2);
            this.splitContainer2.Panel1.Controls.Add(this.groupBox1);
            this.splitContainer2.Panel1.Controls.Add(this.cbArtNo);
            this.splitContainer2.Panel1.Controls.Add(this.cbPrintPlusCopy);
            this.splitContainer2.Panel1.Controls.Add(this.label2);
            this.splitContainer2.Panel1.Controls.Add(this.pbScanCharge);
            this.splitContainer2.Panel1.Controls.Add(this.cbIntelligentDiscount);
            this.splitContainer2.Panel1.Controls.Add(this.label1);
            this.splitContainer2.Panel1.Controls.Add(this.pbPrintCharge);
            this.splitContainer2.Panel1.Controls.Add(this.btRename);
            this.splitContainer2.Panel1.Controls.Add(this.comPricelists);
            this.splitContainer2.Panel1.Controls.Add(this.cbSepA3Discount);
            this.splitContainer2.Panel1.Controls.Add(this.btAddCopy);
            this.splitContainer2.Panel1.Controls.Add(this.btAdd);
            this.splitContainer2.Panel1.Controls.Add(this.btDelete);
            this.splitContainer2.Panel1.Controls.Add(this.cbSepA3Price);
            this.splitContainer2.Panel1.Controls.Add(this.cbBackDiscounts);
            this.splitContainer2.Panel1.Controls.Add(this.cbTenth);
            this.splitContainer2.Panel1.Controls.Add(this.groupBox2);
            this.splitContainer2.Panel1.Controls.Add(this.cbSepPrintPrice);
            // 
            // splitContainer2.Panel2
            // 
            this.splitContainer2.Panel2.Controls.Add(this.dgv);
            this.splitContainer2.Size = new System.Drawing.Size(624, 321);
            this.splitContainer2.SplitterDistance = 232;
            this.splitContainer2.TabIndex = 18;
            // 
            // cbFlatAdding
            // 
            this.cbFlatAdding.AutoSize = true;
            this.cbFlatAdding.Location = new System.Drawing.Point(214, 208);
            this.cbFlatAdding.Name = "cbFlatAdding";
            this.cbFlatAdding.Size = new System.Drawing.Size(100, 17);
            this.cbFlatAdding.TabIndex = 48;
            this.cbFlatAdding.Text = "OnlyHighestFlat";
            this.cbFlatAdding.UseVisualStyleBackColor = true;
            // 
            // label9
            // 
            this.label9.AutoSize = true;
            this.label9.Location = new System.Drawing.Point(411, 182);
            this.label9.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
            this.label9.Name = "label9";
            this.label9.Size = new System.Drawing.Size(65, 13);
            this.label9.TabIndex = 47;
            this.label9.Text = "ArtScanFlat:";
            // 
            // numberBox3
            // 
            this.numberBox3.Location = new System.Drawing.Point(550, 179);
            this.numberBox3.Margin = new System.Windows.Forms.Padding(2);
            this.numberBox3.MaximumValue = 9999999L;
            this.numberBox3.MaxLength = 5;
            this.numberBox3.Name = "numberBox3";
            this.numberBox3.Size = new System.Drawing.Size(57, 20);
            this.numberBox3.TabIndex = 46;
            this.numberBox3.Text = "0";
            this.numberBox3.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            this.numberBox3.Value = 0L;
            // 
            // label8
            // 
            this.label8.AutoSize = true;
            this.label8.Location = new System.Drawing.Point(411, 156);
            this.label8.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
            this.label8.Name = "label8";
            this.label8.Size = new System.Drawing.Size(61, 13);
            this.label8.TabIndex = 45;
            this.label8.Text = "ArtPrintFlat:";
            // 
            // numberBox2
            // 
            this.numberBox2.Location = new System.Drawing.Point(550, 153);
            this.numberBox2.Margin = new System.Windows.Forms.Padding(2);
            this.numberBox2.MaximumValue = 9999999L;
            this.numberBox2.MaxLength = 5;
            this.numberBox2.Name = "numberBox2";
            this.numberBox2.Size = new System.Drawing.Size(57, 20);
            this.numberBox2.TabIndex = 44;
            this.numberBox2.Text = "0";
            this.numberBox2.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            this.numberBox2.Value = 0L;
            // 
            // groupBox1
            // 
            this.groupBox1.Controls.Add(this.label3);
            this.groupBox1.Controls.Add(this.label7);
            this.groupBox1.Controls.Add(this.numberBox1);
            this.groupBox1.Controls.Add(this.label4);
            this.groupBox1.Controls.Add(this.pbAddPrice);
            this.groupBox1.Controls.Add(this.nbAddTime);
            this.groupBox1.Controls.Add(this.label6);
            this.groupBox1.Controls.Add(this.label5);
            this.groupBox1.Controls.Add(this.pbBasePrice);
            this.groupBox1.Controls.Add(this.nbBaseTime);
            this.groupBox1.Location = new System.Drawing.Point(406, 7);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new System.Drawing.Size(206, 141);
            this.groupBox1.TabIndex = 41;
            this.groupBox1.TabStop = false;
            this.groupBox1.Text = "Times";
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Location = new System.Drawing.Point(5, 115);
            this.label3.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(54, 13);
            this.label3.TabIndex = 43;
            this.label3.Text = "ArtUsage:";
            // 
            // label7
            // 
            this.label7.AutoSize = true;
            this.label7.Location = new System.Drawing.Point(5, 20);
            this.label7.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
            this.label7.Name = "label7";
            this.label7.Size = new System.Drawing.Size(58, 13);
            this.label7.TabIndex = 34;
            this.label7.Text = "BasePrice:";
            // 
            // numberBox1
            // 
            this.numberBox1.Location = new System.Drawing.Point(144, 112);
            this.numberBox1.Margin = new System.Windows.Forms.Padding(2);
            this.numberBox1.MaximumValue = 9999999L;
            this.numberBox1.MaxLength = 5;
            this.numberBox1.Name = "numberBox1";
            this.numberBox1.Size = new System.Drawing.Size(57, 20);
            this.numberBox1.TabIndex = 42;
            this.numberBox1.Text = "0";
            this.numberBox1.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            this.numberBox1.Value = 0L;
            // 
            // label4
            // 
            this.label4.AutoSize = true;
            this.label4.Location = new System.Drawing.Point(5, 91);
            this.label4.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(82, 13);
            this.label4.TabIndex = 40;
            this.label4.Text = "SurchargeTime:";
            // 
            // pbAddPrice
            // 
            this.pbAddPrice.Location = new System.Drawing.Point(144, 64);
            this.pbAddPrice.Margin = new System.Windows.Forms.Padding(2);
            this.pbAddPrice.MaximumValue = new decimal(new int[] { 100, 0, 0, 0 });
            this.pbAddPrice.Name = "pbAddPrice";
            this.pbAddPrice.Size = new System.Drawing.Size(57, 20);
            this.pbAddPrice.TabIndex = 36;
            this.pbAddPrice.Text = "0,00 €";
            this.pbAddPrice.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            this.pbAddPrice.Value = new decimal(new int[] { 0, 0, 0, 131072 });
            // 
            // nbAddTime
            // 
            this.nbAddTime.Location = new System.Drawing.Point(144, 88);
            this.nbAddTime.Margin = new System.Windows.Forms.Padding(2);
            this.nbAddTime.MaximumValue = 65535L;
            this.nbAddTime.MaxLength = 5;
            this.nbAddTime.Name = "nbAddTime";
            this.nbAddTime.Size = new System.Drawing.Size(57, 20);
            this.nbAddTime.TabIndex = 37;
            this.nbAddTime.Text = "0";
            this.nbAddTime.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            this.nbAddTime.Value = 0L;
            // 
            // label6
            // 
            this.label6.AutoSize = true;
            this.label6.Location = new System.Drawing.Point(5, 69);
            this.label6.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
            this.label6.Name = "label6";
            this.label6.Size = new System.Drawing.Size(59, 13);
            this.label6.TabIndex = 38;
            this.label6.Text = "Surcharge:";
            // 
            // label5
            // 
            this.label5.AutoSize = true;
            this.label5.Location = new System.Drawing.Point(5, 45);
            this.label5.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
            this.label5.Name = "label5";
            this.label5.Size = new System.Drawing.Size(57, 13);
            this.label5.TabIndex = 39;
            this.label5.Text = "BaseTime:";
            // 
            // pbBasePrice
            // 
            this.pbBasePrice.Location = new System.Drawing.Point(144, 16);
            this.pbBasePrice.Margin = new System.Windows.Forms.Padding(2);
            this.pbBasePrice.MaximumValue = new decimal(new int[] { 100, 0, 0, 0 });
            this.pbBasePrice.Name = "pbBasePrice";
            this.pbBasePrice.Size = new System.Drawing.Size(57, 20);
            this.pbBasePrice.TabIndex = 33;
            this.pbBasePrice.Text = "0,00 €";
            this.pbBasePrice.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            this.pbBasePrice.Value = new decimal(new int[] { 0, 0, 0, 131072 });
            // 
            // nbBaseTime
            // 
            this.nbBaseTime.Location = new System.Drawing.Point(144, 40);
            this.nbBaseTime.Margin = new System.Windows.Forms.Padding(2);
            this.nbBaseTime.MaximumValue = 65535L;
            this.nbBaseTime.MaxLength = 5;
            this.nbBaseTime.Name = "nbBaseTime";
            this.nbBaseTime.Size = new System.Drawing.Size(57, 20);
            this.nbBaseTime.TabIndex = 35;
            this.nbBaseTime.Text = "0";
            this.nbBaseTime.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            this.nbBaseTime.Value = 0L;
            // 
            // cbArtNo
            // 
            this.cbArtNo.AutoSize = true;
            this.cbArtNo.Location = new System.Drawing.Point(12, 208);
            this.cbArtNo.Name = "cbArtNo";
            this.cbArtNo.Size = new System.Drawing.Size(69, 17);
            this.cbArtNo.TabIndex = 32;
            this.cbArtNo.Text = "ArticleNo";
            this.cbArtNo.UseVisualStyleBackColor = true;
            this.cbArtNo.CheckedChanged += new System.EventHandler(this.ColumnViewChanged);
            // 
            // cbPrintPlusCopy
            // 
            this.cbPrintPlusCopy.AutoSize = true;
            this.cbPrintPlusCopy.Location = new System.Drawing.Point(12, 185);
            this.cbPrintPlusCopy.Name = "cbPrintPlusCopy";
            this.cbPrintPlusCopy.Size = new System.Drawing.Size(91, 17);
            this.cbPrintPlusCopy.TabIndex = 28;
            this.cbPrintPlusCopy.Text = "PrintPlusCopy";
            this.cbPrintPlusCopy.UseVisualStyleBackColor = true;
            this.cbPrintPlusCopy.CheckedChanged += new System.EventHandler(this.SetChangeFlag);
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(212, 181);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(52, 13);
            this.label2.TabIndex = 27;
            this.label2.Text = "ScanFlat:";
            // 
            // pbScanCharge
            // 
            this.pbScanCharge.Location = new System.Drawing.Point(342, 179);
            this.pbScanCharge.MaximumValue = new decimal(new int[] { 100, 0, 0, 0 });
            this.pbScanCharge.Name = "pbScanCharge";
            this.pbScanCharge.Size = new System.Drawing.Size(55, 20);
            this.pbScanCharge.TabIndex = 26;
            this.pbScanCharge.Text = "0,00 €";
            this.pbScanCharge.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            this.pbScanCharge.Value = new decimal(new int[] { 0, 0, 0, 131072 });
            this.pbScanCharge.TextChanged += new System.EventHandler(this.SetChangeFlag);
            // 
            // cbIntelligentDiscount
            // 
            this.cbIntelligentDiscount.AutoSize = true;
            this.cbIntelligentDiscount.Location = new System.Drawing.Point(12, 166);
            this.cbIntelligentDiscount.Name = "cbIntelligentDiscount";
            this.cbIntelligentDiscount.Size = new System.Drawing.Size(80, 17);
            this.cbIntelligentDiscount.TabIndex = 25;
            this.cbIntelligentDiscount.Text = "IntDiscount";
            this.cbIntelligentDiscount.UseVisualStyleBackColor = true;
            this.cbIntelligentDiscount.CheckedChanged += new System.EventHandler(this.SetChangeFlag);
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(213, 155);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(48, 13);
            this.label1.TabIndex = 24;
            this.label1.Text = "PrintFlat:";
            // 
            // pbPrintCharge
            // 
            this.pbPrintCharge.Location = new System.Drawing.Point(342, 153);
            this.pbPrintCharge.MaximumValue = new decimal(new int[] { 100, 0, 0, 0 });
            this.pbPrintCharge.Name = "pbPrintCharge";
            this.pbPrintCharge.Size = new System.Drawing.Size(55, 20);
            this.pbPrintCharge.TabIndex = 23;
            this.pbPrintCharge.Text = "0,00 €";
            this.pbPrintCharge.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            this.pbPrintCharge.Value = new decimal(new int[] { 0, 0, 0, 131072 });
            this.pbPrintCharge.TextChanged += new System.EventHandler(this.SetChangeFlag);
            // 
            // btRename
            // 
            this.btRename.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.btRename.ImageList = this.imageList1;
            this.btRename.Location = new System.Drawing.Point(12, 39);
            this.btRename.Name = "btRename";
            this.btRename.Size = new System.Drawing.Size(92, 23);
            this.btRename.TabIndex = 22;
            this.btRename.Text = "Rename";
            this.btRename.UseVisualStyleBackColor = true;
            this.btRename.Click += new System.EventHandler(this.btRename_Click);
            // 
            // imageList1
            // 
            this.imageList1.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imageList1.ImageStream")));
            this.imageList1.TransparentColor = System.Drawing.Color.Transparent;
            this.imageList1.Images.SetKeyName(0, "Minus.png");
            this.imageList1.Images.SetKeyName(1, "Plus.png");
            this.imageList1.Images.SetKeyName(2, "Kopie2.png");
            // 
            // comPricelists
            // 
            this.comPricelists.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comPricelists.FormattingEnabled = true;
            this.comPricelists.Location = new System.Drawing.Point(12, 12);
            this.comPricelists.Name = "comPricelists";
            this.comPricelists.Size = new System.Drawing.Size(386, 21);
            this.comPricelists.TabIndex = 21;
            this.comPricelists.SelectedIndexChanged += new System.EventHandler(this.comPricelists_SelectedIndexChanged);
            this.comPricelists.TextChanged += new System.EventHandler(this.comPricelists_TextChanged);
            this.comPricelists.Enter += new System.EventHandler(this.comPricelists_Enter);
            this.comPricelists.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.comPricelists_KeyPress);
            this.comPricelists.Leave += new System.EventHandler(this.comPricelists_Leave);
            // 
            // cbSepA3Discount
            // 
            this.cbSepA3Discount.AutoSize = true;
            this.cbSepA3Discount.Location = new System.Drawing.Point(12, 127);
            this.cbSepA3Discount.Name = "cbSepA3Discount";
            this.cbSepA3Discount.Size = new System.Drawing.Size(87, 17);
            this.cbSepA3Discount.TabIndex = 20;
            this.cbSepA3Discount.Text = "SepDiscount";
            this.cbSepA3Discount.UseVisualStyleBackColor = true;
            this.cbSepA3Discount.CheckedChanged += new System.EventHandler(this.SetChangeFlag);
            // 
            // btAddCopy
            // 
            this.btAddCopy.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.btAddCopy.Location = new System.Drawing.Point(306, 39);
            this.btAddCopy.Name = "btAddCopy";
            this.btAddCopy.Size = new System.Drawing.Size(92, 23);
            this.btAddCopy.TabIndex = 19;
            this.btAddCopy.Text = "AddCopy";
            this.btAddCopy.UseVisualStyleBackColor = true;
            this.btAddCopy.Click += new System.EventHandler(this.btAddCopy_Click);
            // 
            // btAdd
            // 
            this.btAdd.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.btAdd.ImageList = this.imageList1;
            this.btAdd.Location = new System.Drawing.Point(110, 39);
            this.btAdd.Name = "btAdd";
            this.btAdd.Size = new System.Drawing.Size(92, 23);
            this.btAdd.TabIndex = 18;
            this.btAdd.Text = "Add";
            this.btAdd.UseVisualStyleBackColor = true;
            this.btAdd.Click += new System.EventHandler(this.btAdd_Click);
            // 
            // btDelete
            // 
            this.btDelete.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.btDelete.Location = new System.Drawing.Point(208, 39);
            this.btDelete.Name = "btDelete";
            this.btDelete.Size = new System.Drawing.Size(92, 23);
            this.btDelete.TabIndex = 17;
            this.btDelete.Text = "Delete";
            this.btDelete.UseVisualStyleBackColor = true;
            this.btDelete.Click += new System.EventHandler(this.btDelete_Click);
            // 
            // cbSepA3Price
            // 
            this.cbSepA3Price.AutoSize = true;
            this.cbSepA3Price.Location = new System.Drawing.Point(12, 107);
            this.cbSepA3Price.Name = "cbSepA3Price";
            this.cbSepA3Price.Size = new System.Drawing.Size(82, 17);
            this.cbSepA3Price.TabIndex = 15;
            this.cbSepA3Price.Text = "SepA3Price";
            this.cbSepA3Price.UseVisualStyleBackColor = true;
            this.cbSepA3Price.CheckedChanged += new System.EventHandler(this.ColumnViewChanged);
            // 
            // cbBackDiscounts
            // 
            this.cbBackDiscounts.AutoSize = true;
            this.cbBackDiscounts.Location = new System.Drawing.Point(12, 88);
            this.cbBackDiscounts.Name = "cbBackDiscounts";
            this.cbBackDiscounts.Size = new System.Drawing.Size(98, 17);
            this.cbBackDiscounts.TabIndex = 14;
            this.cbBackDiscounts.Text = "BackDiscounts";
            this.cbBackDiscounts.UseVisualStyleBackColor = true;
            this.cbBackDiscounts.CheckedChanged += new System.EventHandler(this.SetChangeFlag);
            // 
            // cbTenth
            // 
            this.cbTenth.AutoSize = true;
            this.cbTenth.Location = new System.Drawing.Point(12, 68);
            this.cbTenth.Name = "cbTenth";
            this.cbTenth.Size = new System.Drawing.Size(76, 17);
            this.cbTenth.TabIndex = 13;
            this.cbTenth.Text = "TenthCent";
            this.cbTenth.UseVisualStyleBackColor = true;
            this.cbTenth.CheckedChanged += new System.EventHandler(this.cbTenth_CheckedChanged);
            // 
            // dgv
            // 
            this.dgv.AllowUserToAddRows = false;
            this.dgv.AllowUserToDeleteRows = false;
            this.dgv.AllowUserToResizeColumns = false;
            this.dgv.AllowUserToResizeRows = false;
            this.dgv.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.dgv.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.TabAnz,
            this.TabA4,
            this.TabArtA4,
            this.TabA3,
            this.TabArtA3,
            this.Tab1FA4,
            this.TabArt1FA4,
            this.Tab1FA3,
            this.TabArt1FA3,
            this.TabFA4,
            this.TabArtFA4,
            this.TabFA3,
            this.TabArtFA3,
            this.TabPA4,
            this.TabArtPA4,
            this.TabPA3,
            this.TabArtPA3,
            this.TabPFA4,
            this.TabArtPFA4,
            this.TabPFA3,
            this.TabArtPFA3,
            this.TabScan,
            this.TabArtScan});
            this.dgv.Dock = System.Windows.Forms.DockStyle.Fill;
            this.dgv.Location = new System.Drawing.Point(0, 0);
            this.dgv.Name = "dgv";
            this.dgv.RowHeadersBorderStyle = System.Windows.Forms.DataGridViewHeaderBorderStyle.None;
            this.dgv.RowHeadersVisible = false;
            this.dgv.RowHeadersWidthSizeMode = System.Windows.Forms.DataGridViewRowHeadersWidthSizeMode.DisableResizing;
            this.dgv.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.CellSelect;
            this.dgv.Size = new System.Drawing.Size(624, 85);
            this.dgv.TabIndex = 18;
            this.dgv.CellEndEdit += new System.Windows.Forms.DataGridViewCellEventHandler(this.dataGridView1_CellEndEdit);
            this.dgv.CellMouseDown += new System.Windows.Forms.DataGridViewCellMouseEventHandler(this.dataGridView1_CellMouseDown);
            this.dgv.CellValueChanged += new System.Windows.Forms.DataGridViewCellEventHandler(this.dataGridView1_CellValueChanged);
            // 
            // TabAnz
            // 
            dataGridViewCellStyle1.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleRight;
            this.TabAnz.DefaultCellStyle = dataGridViewCellStyle1;
            this.TabAnz.HeaderText = "dgCopyNo";
            this.TabAnz.MaximumValue = 10000L;
            this.TabAnz.Name = "TabAnz";
            this.TabAnz.Resizable = System.Windows.Forms.DataGridViewTriState.False;
            this.TabAnz.RowNullFixed = true;
            this.TabAnz.Width = 48;
            // 
            // TabA4
            // 
            dataGridViewCellStyle2.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleRight;
            this.TabA4.DefaultCellStyle = dataGridViewCellStyle2;
            this.TabA4.HeaderText = "dgCopyA4sw";
            this.TabA4.MaximumValue = new decimal(new int[] { 100, 0, 0, 0 });
            this.TabA4.Name = "TabA4";
            this.TabA4.Resizable = System.Windows.Forms.DataGridViewTriState.False;
            this.TabA4.Width = 64;
            // 
            // TabArtA4
            // 
            this.TabArtA4.HeaderText = "dgArtNoCopyA4sw";
            this.TabArtA4.MaximumValue = 9999999L;
            this.TabArtA4.Name = "TabArtA4";
            // 
            // TabA3
            // 
            dataGridViewCellStyle3.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleRight;
            this.TabA3.DefaultCellStyle = dataGridViewCellStyle3;
            this.TabA3.HeaderText = "dgCopyA3sw";
            this.TabA3.MaximumValue = new decimal(new int[] { 100, 0, 0, 0 });
            this.TabA3.Name = "TabA3";
            this.TabA3.Resizable = System.Windows.Forms.DataGridViewTriState.False;
            this.TabA3.Width = 64;
            // 
            // TabArtA3
            // 
            this.TabArtA3.HeaderText = "dgArtNoCopyA3sw";
            this.TabArtA3.MaximumValue = 9999999L;
            this.TabArtA3.Name = "TabArtA3";
            this.TabArtA3.Resizable = System.Windows.Forms.DataGridViewTriState.True;
            this.TabArtA3.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.Automatic;
            // 
            // Tab1FA4
            // 
            dataGridViewCellStyle4.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleRight;
            this.Tab1FA4.DefaultCellStyle = dataGridViewCellStyle4;
            this.Tab1FA4.HeaderText = "dgCopyA41C";
            this.Tab1FA4.MaximumValue = new decimal(new int[] { 100, 0, 0, 0 });
            this.Tab1FA4.Name = "Tab1FA4";
            this.Tab1FA4.Resizable = System.Windows.Forms.DataGridViewTriState.False;
            this.Tab1FA4.Width = 64;
            // 
            // TabArt1FA4
            // 
            this.TabArt1FA4.HeaderText = "dgArtNoCopyA41C";
            this.TabArt1FA4.MaximumValue = 9999999L;
            this.TabArt1FA4.Name = "TabArt1FA4";
            // 
            // Tab1FA3
            // 
            dataGridViewCellStyle5.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleRight;
            this.Tab1FA3.DefaultCellStyle = dataGridViewCellStyle5;
            this.Tab1FA3.HeaderText = "dgCopyA31C";
            this.Tab1FA3.MaximumValue = new decimal(new int[] { 100, 0, 0, 0 });
            this.Tab1FA3.Name = "Tab1FA3";
            this.Tab1FA3.Resizable = System.Windows.Forms.DataGridViewTriState.False;
            this.Tab1FA3.Width = 64;
            // 
            // TabArt1FA3
            // 
            this.TabArt1FA3.HeaderText = "dgArtNoCopyA31C";
            this.TabArt1FA3.MaximumValue = 9999999L;
            this.TabArt1FA3.Name = "TabArt1FA3";
            this.TabArt1FA3.Resizable = System.Windows.Forms.DataGridViewTriState.True;
            this.TabArt1FA3.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.Automatic;
            // 
            // TabFA4
            // 
            dataGridViewCellStyle6.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleRight;
            this.TabFA4.DefaultCellStyle = dataGridViewCellStyle6;
            this.TabFA4.HeaderText = "dgCopyA4fc";
            this.TabFA4.MaximumValue = new decimal(new int[] { 100, 0, 0, 0 });
            this.TabFA4.Name = "TabFA4";
            this.TabFA4.Resizable = System.Windows.Forms.DataGridViewTriState.False;
            this.TabFA4.Width = 64;
            // 
            // TabArtFA4
            // 
            this.TabArtFA4.HeaderText = "dgArtNoCopyA4fc";
            this.TabArtFA4.MaximumValue = 9999999L;
            this.TabArtFA4.Name = "TabArtFA4";
            this.TabArtFA4.Resizable = System.Windows.Forms.DataGridViewTriState.True;
            this.TabArtFA4.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.Automatic;
            // 
            // TabFA3
            // 
            dataGridViewCellStyle7.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleRight;
            this.TabFA3.DefaultCellStyle = dataGridViewCellStyle7;
            this.TabFA3.HeaderText = "dgCopyA3fc";
            this.TabFA3.MaximumValue = new decimal(new int[] { 100, 0, 0, 0 });
            this.TabFA3.Name = "TabFA3";
            this.TabFA3.Resizable = System.Windows.Forms.DataGridViewTriState.False;
            this.TabFA3.Width = 64;
            // 
            // TabArtFA3
            // 
            this.TabArtFA3.HeaderText = "dgArtNoCopyA3fc";
            this.TabArtFA3.MaximumValue = 9999999L;
            this.TabArtFA3.Name = "TabArtFA3";
            this.TabArtFA3.Resizable = System.Windows.Forms.DataGridViewTriState.True;
            this.TabArtFA3.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.Automatic;
            // 
            // TabPA4
            // 
            dataGridViewCellStyle8.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleRight;
            this.TabPA4.DefaultCellStyle = dataGridViewCellStyle8;
            this.TabPA4.HeaderText = "dgPrintA4sw";
            this.TabPA4.MaximumValue = new decimal(new int[] { 100, 0, 0, 0 });
            this.TabPA4.Name = "TabPA4";
            this.TabPA4.Resizable = System.Windows.Forms.DataGridViewTriState.False;
            this.TabPA4.Width = 64;
            // 
            // TabArtPA4
            // 
            this.TabArtPA4.HeaderText = "dgArtNoPrintA4sw";
            this.TabArtPA4.MaximumValue = 9999999L;
            this.TabArtPA4.Name = "TabArtPA4";
            this.TabArtPA4.Resizable = System.Windows.Forms.DataGridViewTriState.True;
            this.TabArtPA4.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.Automatic;
            // 
            // TabPA3
            // 
            dataGridViewCellStyle9.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleRight;
            this.TabPA3.DefaultCellStyle = dataGridViewCellStyle9;
            this.TabPA3.HeaderText = "dgPrintA3sw";
            this.TabPA3.MaximumValue = new decimal(new int[] { 100, 0, 0, 0 });
            this.TabPA3.Name = "TabPA3";
            this.TabPA3.Resizable = System.Windows.Forms.DataGridViewTriState.False;
            this.TabPA3.Width = 64;
            // 
            // TabArtPA3
            // 
            this.TabArtPA3.HeaderText = "dgArtNoPrintA3sw";
            this.TabArtPA3.MaximumValue = 9999999L;
            this.TabArtPA3.Name = "TabArtPA3";
            // 
            // TabPFA4
            // 
            dataGridViewCellStyle10.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleRight;
            this.TabPFA4.DefaultCellStyle = dataGridViewCellStyle10;
            this.TabPFA4.HeaderText = "dgPrintA4fc";
            this.TabPFA4.MaximumValue = new decimal(new int[] { 100, 0, 0, 0 });
            this.TabPFA4.Name = "TabPFA4";
            this.TabPFA4.Resizable = System.Windows.Forms.DataGridViewTriState.False;
            this.TabPFA4.Width = 64;
            // 
            // TabArtPFA4
            // 
            this.TabArtPFA4.HeaderText = "dgArtNoPrintA4fc";
            this.TabArtPFA4.MaximumValue = 9999999L;
            this.TabArtPFA4.Name = "TabArtPFA4";
            this.TabArtPFA4.Resizable = System.Windows.Forms.DataGridViewTriState.True;
            this.TabArtPFA4.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.Automatic;
            // 
            // TabPFA3
            // 
            dataGridViewCellStyle11.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleRight;
            this.TabPFA3.DefaultCellStyle = dataGridViewCellStyle11;
            this.TabPFA3.HeaderText = "dgPrintA3fc";
            this.TabPFA3.MaximumValue = new decimal(new int[] { 100, 0, 0, 0 });
            this.TabPFA3.Name = "TabPFA3";
            this.TabPFA3.Resizable = System.Windows.Forms.DataGridViewTriState.False;
            this.TabPFA3.Width = 64;
            // 
            // TabArtPFA3
            // 
            this.TabArtPFA3.HeaderText = "dgArtNoPrintA3fc";
            this.TabArtPFA3.MaximumValue = 9999999L;
            this.TabArtPFA3.Name = "TabArtPFA3";
            this.TabArtPFA3.Resizable = System.Windows.Forms.DataGridViewTriState.True;
            this.TabArtPFA3.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.Automatic;
            // 
            // TabScan
            // 
            dataGridViewCellStyle12.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleRight;
            this.TabScan.DefaultCellStyle = dataGridViewCellStyle12;
            this.TabScan.HeaderText = "dgScan";
            this.TabScan.MaximumValue = new decimal(new int[] { 100, 0, 0, 0 });
            this.TabScan.Name = "TabScan";
            this.TabScan.Resizable = System.Windows.Forms.DataGridViewTriState.False;
            this.TabScan.Width = 64;
            // 
            // TabArtScan
            // 
            this.TabArtScan.HeaderText = "dgArtNoScan";
            this.TabArtScan.MaximumValue = 9999999L;
            this.TabArtScan.Name = "TabArtScan";
            // 
            // btAddDiscountStep
            // 
            this.btAddDiscountStep.Location = new System.Drawing.Point(12, 6);
            this.btAddDiscountStep.Margin = new System.Windows.Forms.Padding(2);
            this.btAddDiscountStep.Name = "btAddDiscountStep";
            this.btAddDiscountStep.Size = new System.Drawing.Size(150, 23);
            this.btAddDiscountStep.TabIndex = 21;
            this.btAddDiscountStep.Text = "AddDiscountStep";
            this.btAddDiscountStep.UseVisualStyleBackColor = true;
            this.btAddDiscountStep.Click += new System.EventHandler(this.btAddDiscountStep_Click);
            // 
            // btCancel
            // 
            this.btCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btCancel.Location = new System.Drawing.Point(189, 6);
            this.btCancel.Name = "btCancel";
            this.btCancel.Size = new System.Drawing.Size(75, 23);
            this.btCancel.TabIndex = 19;
            this.btCancel.Text = "Cancel";
            this.btCancel.UseVisualStyleBackColor = true;
            // 
            // dataSet1
            // 
            this.dataSet1.DataSetName = "NewDataSet";
            // 
            // dataGridViewNumberBoxColumn1
            // 
            this.dataGridViewNumberBoxColumn1.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.None;
            dataGridViewCellStyle13.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleRight;
            this.dataGridViewNumberBoxColumn1.DefaultCellStyle = dataGridViewCellStyle13;
            this.dataGridViewNumberBoxColumn1.Frozen = true;
            this.dataGridViewNumberBoxColumn1.HeaderText = "Anzahl";
            this.dataGridViewNumberBoxColumn1.MaximumValue = 255L;
            this.dataGridViewNumberBoxColumn1.Name = "dataGridViewNumberBoxColumn1";
            this.dataGridViewNumberBoxColumn1.Resizable = System.Windows.Forms.DataGridViewTriState.False;
            this.dataGridViewNumberBoxColumn1.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.Automatic;
            this.dataGridViewNumberBoxColumn1.Width = 48;
            // 
            // dataGridViewPriceBoxColumn1
            // 
            dataGridViewCellStyle14.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleRight;
            this.dataGridViewPriceBoxColumn1.DefaultCellStyle = dataGridViewCellStyle14;
            this.dataGridViewPriceBoxColumn1.Frozen = true;
            this.dataGridViewPriceBoxColumn1.HeaderText = "s/w A4-Kopie";
            this.dataGridViewPriceBoxColumn1.MaximumValue = new decimal(new int[] { 0, 0, 0, 0 });
            this.dataGridViewPriceBoxColumn1.Name = "dataGridViewPriceBoxColumn1";
            this.dataGridViewPriceBoxColumn1.Resizable = System.Windows.Forms.DataGridViewTriState.True;
            this.dataGridViewPriceBoxColumn1.Width = 64;
            // 
            // dataGridViewPriceBoxColumn2
            // 
            dataGridViewCellStyle15.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleRight;
            this.dataGridViewPriceBoxColumn2.DefaultCellStyle = dataGridViewCellStyle15;
            this.dataGridViewPriceBoxColumn2.Frozen = true;
            this.dataGridViewPriceBoxColumn2.HeaderText = "s/w A3-Kopie";
            this.dataGridViewPriceBoxColumn2.MaximumValue = new decimal(new int[] { 0, 0, 0, 0 });
            this.dataGridViewPriceBoxColumn2.Name = "dataGridViewPriceBoxColumn2";
            this.dataGridViewPriceBoxColumn2.Resizable = System.Windows.Forms.DataGridViewTriState.True;
            this.dataGridViewPriceBoxColumn2.Width = 64;
            // 
            // dataGridViewPriceBoxColumn3
            // 
            dataGridViewCellStyle16.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleRight;
            this.dataGridViewPriceBoxColumn3.DefaultCellStyle = dataGridViewCellStyle16;
            this.dataGridViewPriceBoxColumn3.Frozen = true;
            this.dataGridViewPriceBoxColumn3.HeaderText = "1farbige A4-Kopie";
            this.dataGridViewPriceBoxColumn3.MaximumValue = new decimal(new int[] { 0, 0, 0, 0 });
            this.dataGridViewPriceBoxColumn3.Name = "dataGridViewPriceBoxColumn3";
            this.dataGridViewPriceBoxColumn3.Resizable = System.Windows.Forms.DataGridViewTriState.True;
            this.dataGridViewPriceBoxColumn3.Width = 64;
            // 
            // dataGridViewPriceBoxColumn4
            // 
            dataGridViewCellStyle17.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleRight;
            this.dataGridViewPriceBoxColumn4.DefaultCellStyle = dataGridViewCellStyle17;
            this.dataGridViewPriceBoxColumn4.Frozen = true;
            this.dataGridViewPriceBoxColumn4.HeaderText = "1farbige A3-Kopie";
            this.dataGridViewPriceBoxColumn4.MaximumValue = new decimal(new int[] { 0, 0, 0, 0 });
            this.dataGridViewPriceBoxColumn4.Name = "dataGridViewPriceBoxColumn4";
            this.dataGridViewPriceBoxColumn4.Resizable = System.Windows.Forms.DataGridViewTriState.True;
            this.dataGridViewPriceBoxColumn4.Width = 64;
            // 
            // dataGridViewPriceBoxColumn5
            // 
            dataGridViewCellStyle18.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleRight;
            this.dataGridViewPriceBoxColumn5.DefaultCellStyle = dataGridViewCellStyle18;
            this.dataGridViewPriceBoxColumn5.Frozen = true;
            this.dataGridViewPriceBoxColumn5.HeaderText = "Vollfarbige A4-Kopien";
            this.dataGridViewPriceBoxColumn5.MaximumValue = new decimal(new int[] { 0, 0, 0, 0 });
            this.dataGridViewPriceBoxColumn5.Name = "dataGridViewPriceBoxColumn5";
            this.dataGridViewPriceBoxColumn5.Resizable = System.Windows.Forms.DataGridViewTriState.True;
            this.dataGridViewPriceBoxColumn5.Width = 64;
            // 
            // dataGridViewPriceBoxColumn6
            // 
            dataGridViewCellStyle19.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleRight;
            this.dataGridViewPriceBoxColumn6.DefaultCellStyle = dataGridViewCellStyle19;
            this.dataGridViewPriceBoxColumn6.Frozen = true;
            this.dataGridViewPriceBoxColumn6.HeaderText = "Vollfarbige A3-Kopien";
            this.dataGridViewPriceBoxColumn6.MaximumValue = new decimal(new int[] { 0, 0, 0, 0 });
            this.dataGridViewPriceBoxColumn6.Name = "dataGridViewPriceBoxColumn6";
            this.dataGridViewPriceBoxColumn6.Resizable = System.Windows.Forms.DataGridViewTriState.True;
            this.dataGridViewPriceBoxColumn6.Width = 64;
            // 
            // dataGridViewPriceBoxColumn7
            // 
            dataGridViewCellStyle20.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleRight;
            this.dataGridViewPriceBoxColumn7.DefaultCellStyle = dataGridViewCellStyle20;
            this.dataGridViewPriceBoxColumn7.Frozen = true;
            this.dataGridViewPriceBoxColumn7.HeaderText = "s/w A4-Druck";
            this.dataGridViewPriceBoxColumn7.MaximumValue = new decimal(new int[] { 0, 0, 0, 0 });
            this.dataGridViewPriceBoxColumn7.Name = "dataGridViewPriceBoxColumn7";
            this.dataGridViewPriceBoxColumn7.Resizable = System.Windows.Forms.DataGridViewTriState.True;
            this.dataGridViewPriceBoxColumn7.Width = 64;
            // 
            // dataGridViewPriceBoxColumn8
            // 
            dataGridViewCellStyle21.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleRight;
            this.dataGridViewPriceBoxColumn8.DefaultCellStyle = dataGridViewCellStyle21;
            this.dataGridViewPriceBoxColumn8.Frozen = true;
            this.dataGridViewPriceBoxColumn8.HeaderText = "s/w A3-Druck";
            this.dataGridViewPriceBoxColumn8.MaximumValue = new decimal(new int[] { 0, 0, 0, 0 });
            this.dataGridViewPriceBoxColumn8.Name = "dataGridViewPriceBoxColumn8";
            this.dataGridViewPriceBoxColumn8.Resizable = System.Windows.Forms.DataGridViewTriState.True;
            this.dataGridViewPriceBoxColumn8.Width = 64;
            // 
            // dataGridViewPriceBoxColumn9
            // 
            dataGridViewCellStyle22.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleRight;
            this.dataGridViewPriceBoxColumn9.DefaultCellStyle = dataGridViewCellStyle22;
            this.dataGridViewPriceBoxColumn9.Frozen = true;
            this.dataGridViewPriceBoxColumn9.HeaderText = "Vollfarbiger A4-Druck";
            this.dataGridViewPriceBoxColumn9.MaximumValue = new decimal(new int[] { 0, 0, 0, 0 });
            this.dataGridViewPriceBoxColumn9.Name = "dataGridViewPriceBoxColumn9";
            this.dataGridViewPriceBoxColumn9.Resizable = System.Windows.Forms.DataGridViewTriState.True;
            this.dataGridViewPriceBoxColumn9.Width = 64;
            // 
            // dataGridViewPriceBoxColumn10
            // 
            dataGridViewCellStyle23.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleRight;
            this.dataGridViewPriceBoxColumn10.DefaultCellStyle = dataGridViewCellStyle23;
            this.dataGridViewPriceBoxColumn10.Frozen = true;
            this.dataGridViewPriceBoxColumn10.HeaderText = "Vollfarbiger A3-Druck";
            this.dataGridViewPriceBoxColumn10.MaximumValue = new decimal(new int[] { 0, 0, 0, 0 });
            this.dataGridViewPriceBoxColumn10.Name = "dataGridViewPriceBoxColumn10";
            this.dataGridViewPriceBoxColumn10.Resizable = System.Windows.Forms.DataGridViewTriState.True;
            this.dataGridViewPriceBoxColumn10.Width = 64;
            // 
            // dataGridViewPriceBoxColumn11
            // 
            dataGridViewCellStyle24.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleRight;
            this.dataGridViewPriceBoxColumn11.DefaultCellStyle = dataGridViewCellStyle24;
            this.dataGridViewPriceBoxColumn11.Frozen = true;
            this.dataGridViewPriceBoxColumn11.HeaderText = "Scan";
            this.dataGridViewPriceBoxColumn11.MaximumValue = new decimal(new int[] { 0, 0, 0, 0 });
            this.dataGridViewPriceBoxColumn11.Name = "dataGridViewPriceBoxColumn11";
            this.dataGridViewPriceBoxColumn11.Resizable = System.Windows.Forms.DataGridViewTriState.True;
            this.dataGridViewPriceBoxColumn11.Width = 64;
            // 
            // DlgEditPrices
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(624, 379);
            this.Controls.Add(this.splitContainer1);
            this.DoubleBuffered = true;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MinimumSize = new System.Drawing.Size(640, 418);
            this.Name = "DlgEditPrices";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "prPriceLists";
            this.groupBox2.ResumeLayout(false);
            this.groupBox2.PerformLayout();
            this.contextMenuStrip1.ResumeLayout(false);
            this.splitContainer1.Panel1.ResumeLayout(false);
            this.splitContainer1.Panel2.ResumeLayout(false);
            this.splitContainer1.ResumeLayout(false);
            this.splitContainer2.Panel1.ResumeLayout(false);
            this.splitContainer2.Panel1.PerformLayout();
            this.splitContainer2.Panel2.ResumeLayout(false);
            this.splitContainer2.ResumeLayout(false);
            this.groupBox1.ResumeLayout(false);
            this.groupBox1.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.dgv)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.dataSet1)).EndInit();
            this.ResumeLayout(false);
        }

        #endregion

        private System.Windows.Forms.GroupBox groupBox2;
        private System.Windows.Forms.CheckBox cbSepPrintPrice;
        private System.Windows.Forms.Button btSave;
        private System.Windows.Forms.SplitContainer splitContainer1;
        private System.Windows.Forms.SplitContainer splitContainer2;
        private System.Windows.Forms.Button btCancel;
        private System.Windows.Forms.ContextMenuStrip contextMenuStrip1;
        private System.Windows.Forms.ToolStripMenuItem AddRow;
        private System.Windows.Forms.ToolStripMenuItem RemoveRow;
        private System.Windows.Forms.DataGridView dgv;
        private System.Data.DataSet dataSet1;
        private System.Windows.Forms.RadioButton rbSingleColorSW;
        private System.Windows.Forms.RadioButton rbSingleColorSep;
        private System.Windows.Forms.RadioButton rbSingleColorFC;
        private System.Windows.Forms.CheckBox cbTenth;
        private System.Windows.Forms.CheckBox cbBackDiscounts;
        private System.Windows.Forms.CheckBox cbSepA3Price;
        private RENSALIN.DataGridViewNumberBoxColumn dataGridViewNumberBoxColumn1;
        private RENSALIN.DataGridViewPriceBoxColumn dataGridViewPriceBoxColumn1;
        private RENSALIN.DataGridViewPriceBoxColumn dataGridViewPriceBoxColumn2;
        private RENSALIN.DataGridViewPriceBoxColumn dataGridViewPriceBoxColumn3;
        private RENSALIN.DataGridViewPriceBoxColumn dataGridViewPriceBoxColumn4;
        private RENSALIN.DataGridViewPriceBoxColumn dataGridViewPriceBoxColumn5;
        private RENSALIN.DataGridViewPriceBoxColumn dataGridViewPriceBoxColumn6;
        private RENSALIN.DataGridViewPriceBoxColumn dataGridViewPriceBoxColumn7;
        private RENSALIN.DataGridViewPriceBoxColumn dataGridViewPriceBoxColumn8;
        private RENSALIN.DataGridViewPriceBoxColumn dataGridViewPriceBoxColumn9;
        private RENSALIN.DataGridViewPriceBoxColumn dataGridViewPriceBoxColumn10;
        private RENSALIN.DataGridViewPriceBoxColumn dataGridViewPriceBoxColumn11;
        private System.Windows.Forms.ToolStripMenuItem rabatteNeuBerechnen;
        private System.Windows.Forms.Button btAdd;
        private System.Windows.Forms.Button btDelete;
        private System.Windows.Forms.Button btAddCopy;
        private System.Windows.Forms.ImageList imageList1;
        private System.Windows.Forms.CheckBox cbSepA3Discount;
        private System.Windows.Forms.ComboBox comPricelists;
        private System.Windows.Forms.Button btRename;
        private RENSALIN.PriceBox pbPrintCharge;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.CheckBox cbIntelligentDiscount;
        private System.Windows.Forms.CheckBox cbPrintPlusCopy;
        private System.Windows.Forms.Label label2;
        private RENSALIN.PriceBox pbScanCharge;
        private System.Windows.Forms.Button btAddDiscountStep;
        private System.Windows.Forms.CheckBox cbArtNo;
        private RENSALIN.DataGridViewNumberBoxColumn TabAnz;
        private RENSALIN.DataGridViewPriceBoxColumn TabA4;
        private RENSALIN.DataGridViewNumberBoxColumn TabArtA4;
        private RENSALIN.DataGridViewPriceBoxColumn TabA3;
        private RENSALIN.DataGridViewNumberBoxColumn TabArtA3;
        private RENSALIN.DataGridViewPriceBoxColumn Tab1FA4;
        private RENSALIN.DataGridViewNumberBoxColumn TabArt1FA4;
        private RENSALIN.DataGridViewPriceBoxColumn Tab1FA3;
        private RENSALIN.DataGridViewNumberBoxColumn TabArt1FA3;
        private RENSALIN.DataGridViewPriceBoxColumn TabFA4;
        private RENSALIN.DataGridViewNumberBoxColumn TabArtFA4;
        private RENSALIN.DataGridViewPriceBoxColumn TabFA3;
        private RENSALIN.DataGridViewNumberBoxColumn TabArtFA3;
        private RENSALIN.DataGridViewPriceBoxColumn TabPA4;
        private RENSALIN.DataGridViewNumberBoxColumn TabArtPA4;
        private RENSALIN.DataGridViewPriceBoxColumn TabPA3;
        private RENSALIN.DataGridViewNumberBoxColumn TabArtPA3;
        private RENSALIN.DataGridViewPriceBoxColumn TabPFA4;
        private RENSALIN.DataGridViewNumberBoxColumn TabArtPFA4;
        private RENSALIN.DataGridViewPriceBoxColumn TabPFA3;
        private RENSALIN.DataGridViewNumberBoxColumn TabArtPFA3;
        private RENSALIN.DataGridViewPriceBoxColumn TabScan;
        private RENSALIN.DataGridViewNumberBoxColumn TabArtScan;
        private System.Windows.Forms.Label label4;
        private RENSALIN.NumberBox nbAddTime;
        private System.Windows.Forms.Label label5;
        private RENSALIN.NumberBox nbBaseTime;
        private RENSALIN.PriceBox pbBasePrice;
        private System.Windows.Forms.Label label6;
        private RENSALIN.PriceBox pbAddPrice;
        private System.Windows.Forms.Label label7;
        private System.Windows.Forms.Label label9;
        private RENSALIN.NumberBox numberBox3;
        private System.Windows.Forms.Label label8;
        private RENSALIN.NumberBox numberBox2;
        private System.Windows.Forms.GroupBox groupBox1;
        private System.Windows.Forms.Label label3;
        private RENSALIN.NumberBox numberBox1;
        private System.Windows.Forms.CheckBox cbFlatAdding;
    }
}

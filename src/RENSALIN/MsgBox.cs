/*
 * Shows a modal message dialog built on a Windows Forms form. Each static Show overload builds the
 * nested _MsgBox with a title, an optional icon, a button set and a default button. It then runs
 * ShowDialog and returns the DialogResult of the button that closed the dialog; the owner
 * overloads centre the dialog on that window. Inside the form, setting Symbol, Buttons or the
 * message text leads to CheckSizes, which places the icon, text and buttons and sizes the window.
 * Text changes first pass through textBox1_TextChanged, which wraps long lines and resizes the
 * text box. Button captions come from Global.lng lookups.
 */
namespace RENSALIN
{
    using System;
    using System.ComponentModel;
    using System.Drawing;
    using System.Drawing.Imaging;
    using System.Runtime.InteropServices;
    using System.Windows.Forms;

    public static class MsgBox
    {

        /// <summary>
        /// Without an owner the form keeps the CenterScreen position that OnCreate picks for a
        /// parentless form.
        /// </summary>
        public static DialogResult Show(string titel, params string[] messagetext)
        {
            _MsgBox f = new _MsgBox(titel, messagetext);
            return f.ShowDialog();
        }
        public static DialogResult Show(string titel, Icon symbol, params string[] messagetext)
        {
            _MsgBox f = new _MsgBox(titel, symbol, messagetext);
            return f.ShowDialog();
        }
        public static DialogResult Show(string titel, MessageBoxButtons buttons, params string[] messagetext)
        {
            _MsgBox f = new _MsgBox(titel, buttons, messagetext);
            return f.ShowDialog();
        }
        public static DialogResult Show(string titel, MessageBoxButtons buttons, MessageBoxDefaultButton defaultbutton, params string[] messagetext)
        {
            _MsgBox f = new _MsgBox(titel, buttons, defaultbutton, messagetext);
            return f.ShowDialog();
        }
        public static DialogResult Show(string titel, Icon symbol, MessageBoxButtons buttons, params string[] messagetext)
        {
            _MsgBox f = new _MsgBox(titel, symbol, buttons, messagetext);
            return f.ShowDialog();
        }
        public static DialogResult Show(string titel, Icon symbol, MessageBoxButtons buttons, MessageBoxDefaultButton defaultbutton, params string[] messagetext)
        {
            _MsgBox f = new _MsgBox(titel, symbol, buttons, defaultbutton, messagetext);
            return f.ShowDialog();
        }

        /// <summary>
        /// CenterParent is set after the constructor, so it replaces OnCreate's choice, and
        /// ShowDialog(owner) supplies the window to centre on.
        /// </summary>
        public static DialogResult Show(IWin32Window owner, string titel, params string[] messagetext)
        {
            _MsgBox f = new _MsgBox(titel, messagetext) { StartPosition = FormStartPosition.CenterParent };
            return f.ShowDialog(owner);
        }
        public static DialogResult Show(IWin32Window owner, string titel, Icon symbol, params string[] messagetext)
        {
            _MsgBox f = new _MsgBox(titel, symbol, messagetext) { StartPosition = FormStartPosition.CenterParent };
            return f.ShowDialog(owner);
        }
        public static DialogResult Show(IWin32Window owner, string titel, MessageBoxButtons buttons, params string[] messagetext)
        {
            _MsgBox f = new _MsgBox(titel, buttons, messagetext) { StartPosition = FormStartPosition.CenterParent };
            return f.ShowDialog(owner);
        }
        public static DialogResult Show(IWin32Window owner, string titel, MessageBoxButtons buttons, MessageBoxDefaultButton defaultbutton, params string[] messagetext)
        {
            _MsgBox f = new _MsgBox(titel, buttons, defaultbutton, messagetext) { StartPosition = FormStartPosition.CenterParent };
            return f.ShowDialog(owner);
        }
        public static DialogResult Show(IWin32Window owner, string titel, Icon symbol, MessageBoxButtons buttons, params string[] messagetext)
        {
            _MsgBox f = new _MsgBox(titel, symbol, buttons, messagetext) { StartPosition = FormStartPosition.CenterParent };
            return f.ShowDialog(owner);
        }
        public static DialogResult Show(IWin32Window owner, string titel, Icon symbol, MessageBoxButtons buttons, MessageBoxDefaultButton defaultbutton, params string[] messagetext)
        {
            _MsgBox f = new _MsgBox(titel, symbol, buttons, defaultbutton, messagetext) { StartPosition = FormStartPosition.CenterParent };
            return f.ShowDialog(owner);
        }

        /// <summary>
        /// Every property setter here touches textBox1, pictureBox1 or Controls, so
        /// InitializeComponent must run first; each constructor therefore starts with OnCreate.
        /// </summary>
        public class _MsgBox : System.Windows.Forms.Form
        {
            /// <summary>
            /// Releases the GDI bitmap handles that GetIconInfo hands out.
            /// </summary>
            [DllImport("gdi32.dll", EntryPoint = "DeleteObject", SetLastError = true)]
            [return: MarshalAs(UnmanagedType.Bool)]
            static extern bool DeleteObject(IntPtr hObject);

            /// <summary>
            /// Fills ICONINFO with colour and mask bitmap handles that the caller must delete
            /// afterwards.
            /// </summary>
            [DllImport("user32.dll")]
            static extern bool GetIconInfo(IntPtr hIcon, out ICONINFO piconinfo);
            /// <summary>
            /// The stored choice is reflected only in the buttons' tab order, set by the
            /// DefaultButton setter.
            /// </summary>
            private MessageBoxDefaultButton _defbutton;
            private Icon _symbol;

            #region public interface

            /// <summary>
            /// Assigning Lines raises TextChanged when the text differs, which wraps and measures
            /// it; CheckSizes then runs anyway, so the layout also updates when the text was
            /// unchanged.
            /// </summary>
            public string[] MessageText
            {
                get
                {
                    return this.textBox1.Lines;
                }
                set
                {
                    this.textBox1.Lines = value;
                    CheckSizes();
                }
            }

            #region DefaultButton
            public MessageBoxDefaultButton DefaultButton
            {
                get
                {
                    return _defbutton;
                }
                set
                {
                    this._defbutton = value;
                    // Before the first Buttons assignment there are no buttons, so only the value
                    // is stored.
                    if (this.btns != null)
                    {
                        // The start index makes the chosen button end up with TabIndex 1, the
                        // first of the buttons in tab order. Traced: Button2 with three buttons
                        // gives 3,1,2; with two gives 3,1; Button3 with three gives 2,3,1.
                        int index = 1;
                        switch (this._defbutton)
                        {
                            case MessageBoxDefaultButton.Button1:
                                index = 1;
                                break;
                            case MessageBoxDefaultButton.Button2:
                                index = 3;
                                break;
                            case MessageBoxDefaultButton.Button3:
                                index = 2;
                                break;
                        }
                        foreach (Button b in this.btns)
                        {
                            b.TabIndex = index++;
                            // Wraps back to 1 after 3, which covers the at most three buttons that
                            // Buttons creates.
                            index = index > 3 ? 1 : index;
                        }
                    }
                }
            }
            #endregion

            /// <summary>
            /// Converts an icon to a Bitmap and keeps per-pixel alpha where the icon has it; icons
            /// without it fall back to Icon.ToBitmap.
            /// </summary>
            private Bitmap IconToAlphaBitmap(Icon ico)
            {
                ICONINFO ii;
                GetIconInfo(ico.Handle, out ii);
                // FromHbitmap copies the GDI bitmap, so both handles from GetIconInfo can be
                // deleted right after.
                Bitmap bmp = Bitmap.FromHbitmap(ii.hbmColor);
                bool deleted1 = DeleteObject(ii.hbmColor);
                bool deleted2 = DeleteObject(ii.hbmMask);
                int PixelSize = Image.GetPixelFormatSize(bmp.PixelFormat);

                // Below 32 bits per pixel there is no alpha byte to keep, so the icon's own
                // conversion is used.
                if (PixelSize < 32)
                    return ico.ToBitmap();

                BitmapData bmpData;
                Rectangle r = new Rectangle(0, 0, bmp.Width, bmp.Height);
                bmpData = bmp.LockBits(r, ImageLockMode.ReadOnly, bmp.PixelFormat);
                // tmp reads the locked pixel memory directly as ARGB, so the alpha byte that
                // FromHbitmap keeps in the buffer becomes visible.
                Bitmap tmp = new Bitmap(bmpData.Width, bmpData.Height, bmpData.Stride, PixelFormat.Format32bppArgb, bmpData.Scan0);
                bool IsAlphaBitmap = false;
                for (int y = 0; y <= bmpData.Height - 1; y++)
                {
                    for (int x = 0; x <= bmpData.Width - 1; x++)
                    {
                        // Each pixel is 4 bytes at Stride*y + 4*x, e.g. pixel (2,1) with a stride
                        // of 128 starts at byte 136.
                        Color pColor = Color.FromArgb(Marshal.ReadInt32(bmpData.Scan0, (bmpData.Stride * y) + (4 * x)));
                        // Only a partly transparent pixel proves real alpha data; pixels with
                        // alpha 0 or 255 alone do not count.
                        if (pColor.A > 0 & pColor.A < 255)
                        {
                            IsAlphaBitmap = true;
                            break;
                        }
                    }
                    if (IsAlphaBitmap)
                        break;
                }
                // tmp points into the locked buffer, so it is copied into its own memory before
                // UnlockBits frees that buffer.
                if (IsAlphaBitmap)
                    tmp = new Bitmap(tmp);
                bmp.UnlockBits(bmpData);

                if (IsAlphaBitmap)
                    return tmp;
                else
                    return new Bitmap(ico.ToBitmap());
            }

            /// <summary>
            /// Setting null keeps the old image in the picture box, but CheckSizes then moves the
            /// picture box away and lays out the text without it.
            /// </summary>
            public Icon Symbol
            {
                get
                {
                    return this._symbol;
                }
                set
                {
                    this._symbol = value;
                    if (this._symbol != null)
                        this.pictureBox1.Image = IconToAlphaBitmap(this._symbol);
                    CheckSizes();
                }
            }

            // Gets/Sets the buttons
            public MessageBoxButtons Buttons
            {
                get
                {
                    return this._buttons;
                }
                set
                {
                    // Each assignment replaces the whole button set and its default.
                    this._buttons = value;

                    // remove old buttons
                    if (this.btns != null)
                    {
                        // The old buttons leave Controls before new ones are made, so stale
                        // buttons do not stay on the form.
                        for (int i = 0; i < this.btns.Length; i++)
                            this.Controls.Remove(this.btns[i]);
                    }
                    this.btns = null;

                    // create buttons set
                    string OK = Global.lng["MsgBox_OK"];
                    // Every caption is looked up in Global.lng, even those the chosen set does not
                    // use.
                    string Yes = Global.lng["MsgBox_Yes"];
                    string No = Global.lng["MsgBox_No"];
                    string Abort = Global.lng["MsgBox_Abort"];
                    string Cancel = Global.lng["MsgBox_Cancel"];
                    string Retry = Global.lng["MsgBox_Retry"];
                    string Ignore = Global.lng["MsgBox_Ignore"];
                    // Each case creates its buttons left to right and adds them to Controls. It
                    // gives each one a DialogResult, so clicking it closes the modal dialog with
                    // that result, and then picks a default; constructors that take a default
                    // button set it afterwards, which replaces this one.
                    switch (this._buttons)
                    {
                        case MessageBoxButtons.AbortRetryIgnore:
                            this.btns = new Button[3];
                            for (int i = 0; i < this.btns.Length; i++)
                            {
                                this.btns[i] = new Button();
                                this.Controls.Add(this.btns[i]);
                            }
                            this.btns[0].Text = Abort;
                            this.btns[0].DialogResult = DialogResult.Abort;
                            this.btns[1].Text = Retry;
                            this.btns[1].DialogResult = DialogResult.Retry;
                            this.btns[2].Text = Ignore;
                            this.btns[2].DialogResult = DialogResult.Ignore;
                            DefaultButton = MessageBoxDefaultButton.Button2;
                            break;
                        case MessageBoxButtons.OKCancel:
                            this.btns = new Button[2];
                            for (int i = 0; i < this.btns.Length; i++)
                            {
                                this.btns[i] = new Button();
                                this.Controls.Add(this.btns[i]);
                            }
                            this.btns[0].Text = OK;
                            this.btns[0].DialogResult = DialogResult.OK;
                            this.btns[1].Text = Cancel;
                            this.btns[1].DialogResult = DialogResult.Cancel;
                            DefaultButton = MessageBoxDefaultButton.Button2;
                            break;
                        case MessageBoxButtons.RetryCancel:
                            this.btns = new Button[2];
                            for (int i = 0; i < this.btns.Length; i++)
                            {
                                this.btns[i] = new Button();
                                this.Controls.Add(this.btns[i]);
                            }
                            this.btns[0].Text = Retry;
                            this.btns[0].DialogResult = DialogResult.Retry;
                            this.btns[1].Text = Cancel;
                            this.btns[1].DialogResult = DialogResult.Cancel;
                            DefaultButton = MessageBoxDefaultButton.Button1;
                            break;
                        case MessageBoxButtons.YesNo:
                            this.btns = new Button[2];
                            for (int i = 0; i < this.btns.Length; i++)
                            {
                                this.btns[i] = new Button();
                                this.Controls.Add(this.btns[i]);
                            }
                            this.btns[0].Text = Yes;
                            this.btns[0].DialogResult = DialogResult.Yes;
                            this.btns[1].Text = No;
                            this.btns[1].DialogResult = DialogResult.No;
                            DefaultButton = MessageBoxDefaultButton.Button2;
                            break;
                        case MessageBoxButtons.YesNoCancel:
                            this.btns = new Button[3];
                            for (int i = 0; i < this.btns.Length; i++)
                            {
                                this.btns[i] = new Button();
                                this.Controls.Add(this.btns[i]);
                            }
                            this.btns[0].Text = Yes;
                            this.btns[0].DialogResult = DialogResult.Yes;
                            this.btns[1].Text = No;
                            this.btns[1].DialogResult = DialogResult.No;
                            this.btns[2].Text = Cancel;
                            this.btns[2].DialogResult = DialogResult.Cancel;
                            DefaultButton = MessageBoxDefaultButton.Button3;
                            break;
                        // OK and any unlisted value both give a single OK button.
                        case MessageBoxButtons.OK:
                        default:
                            this.btns = new Button[1];
                            for (int i = 0; i < this.btns.Length; i++)
                            {
                                this.btns[i] = new Button();
                                this.Controls.Add(this.btns[i]);
                            }
                            this.btns[0].Text = OK;
                            this.btns[0].DialogResult = DialogResult.OK;
                            DefaultButton = MessageBoxDefaultButton.Button1;
                            break;
                    }
                    CheckSizes();
                }
            }
            #endregion public interface

            #region intern helpers functions
            /// <summary>
            /// Lays out the icon, text and buttons from the margin and the current control sizes,
            /// then sets ClientSize to fit.
            /// </summary>
            private void CheckSizes()
            {
                // The picture box's top from the designer (12) is used as the margin.
                int margin = this.pictureBox1.Top;
                // Without a symbol the picture box moves to x 1000, and the checks below read Left
                // == margin as meaning that the icon is shown.
                this.pictureBox1.Left = this._symbol != null ? margin : 1000;
                int fHeight = this.pictureBox1.Left == margin ? this.pictureBox1.Height + this.pictureBox1.Margin.Top + this.pictureBox1.Margin.Bottom : 0;
                // With a 48-pixel icon and a margin of 12 the text starts at 12+48+12 = 72;
                // without an icon it starts at 12.
                this.textBox1.Left = margin + (this.pictureBox1.Left == margin ? this.pictureBox1.Width + margin : 0);
                this.textBox1.Top = margin;
                fHeight = fHeight < this.textBox1.Height ? this.textBox1.Height : fHeight;
                int fWidth = this.textBox1.Left + this.textBox1.Width + margin;
                int minWidth = 2 * margin;
                // Buttons sit one margin under the content block; the width must hold all of them
                // with margins between and around, e.g. three 75-pixel buttons need 24+225+24 =
                // 273.
                if (this.btns != null)
                {
                    foreach (Button b in this.btns)
                    {
                        b.Top = 2 * margin + fHeight;
                        minWidth += b.Width;
                    }
                    minWidth += margin * (this.btns.Length - 1);
                    // Adds the gap above the buttons, the button height and the bottom margin to
                    // the content height.
                    fHeight += 3 * margin + this.btns[0].Height;
                }
                fWidth = fWidth < minWidth ? minWidth : fWidth;
                ClientSize = new Size(fWidth, fHeight);
                if (this.btns != null)
                {
                    // Three buttons go left, centre and right; the centre one is placed using the
                    // first button's width, which fits only when all widths are equal. Two buttons
                    // go to the edges and one is centred.
                    switch (this.btns.Length)
                    {
                        case 3:
                            this.btns[0].Left = margin;
                            this.btns[1].Left = fWidth / 2 - this.btns[0].Width / 2;
                            this.btns[2].Left = fWidth - this.btns[2].Width - margin;
                            break;
                        case 2:
                            this.btns[0].Left = margin;
                            this.btns[1].Left = fWidth - this.btns[1].Width - margin;
                            break;
                        case 1:
                        default:
                            this.btns[0].Left = fWidth / 2 - this.btns[0].Width / 2;
                            break;
                    }
                }
            }

            /// <summary>
            /// Splits lines longer than 100 characters, measures the result with the text box font,
            /// and sizes the text box to fit before the form layout runs.
            /// </summary>
            private void textBox1_TextChanged(object sender, EventArgs e)
            {
                float w = 0;
                float h = 0;
                System.Collections.Generic.List<string> lstLines = new System.Collections.Generic.List<string>();
                for (int i = 0; i < this.textBox1.Lines.Length; i++)
                {
                    string line = this.textBox1.Lines[i];
                    while (line.Length > 100)
                    {
                        // Searches back from index 100 for a space, e.g. a 130-character line with
                        // its last such space at 95 gives a 95-character line and a 34-character
                        // rest; with no space the cut is made at exactly 100.
                        int sppos = line.LastIndexOf(' ', 100);
                        if (sppos < 0)
                        {
                            lstLines.Add(line.Substring(0, 100));
                            line = line.Substring(100);
                            continue;
                        }
                        lstLines.Add(line.Substring(0, sppos));
                        line = line.Substring(sppos + 1);
                    }
                    lstLines.Add(line);
                }
                // If this assignment raises TextChanged again, the nested call finds every line
                // already within 100 characters and rebuilds the same text.
                this.textBox1.Text = String.Join("\r\n", lstLines.ToArray());
                System.Drawing.SizeF size;
                foreach(string s in this.textBox1.Lines)
                {
                    // Width is the widest line and height is the sum of the line heights.
                    size = System.Drawing.Graphics.FromHwnd(this.Handle).MeasureString(s, this.textBox1.Font);
                    w = w < size.Width ? size.Width : w;
                    // The first line counts twice plus 0.6, e.g. three 13-pixel lines give
                    // 26.6+13+13 = 52.6, which rounds to 53.
                    h += h == 0 ? size.Height*2+0.6f : size.Height;
                }

                // Convert.ToInt32 rounds to the nearest integer; with no lines both sizes are
                // zero.
                this.textBox1.ClientSize = new Size(System.Convert.ToInt32(w + 0.6f), System.Convert.ToInt32(h));
                CheckSizes();
            }
            #endregion

            #region intern highlevel funktions
            public _MsgBox() { OnCreate(); }

            /// <summary>
            /// Builds the controls, then a single OK button, so btns is never null after
            /// construction.
            /// </summary>
            private void OnCreate()
            {
                // base initialisation
                InitializeComponent();
                // Start position of the mesagebox
                StartPosition = (Parent != null) ? FormStartPosition.CenterParent : FormStartPosition.CenterScreen;
                // set default properties
                Buttons = MessageBoxButtons.OK;
                // Gives the text box one empty line until a constructor supplies the message.
                this.textBox1.Lines = new[] { "" };
                Text = "MsgBox";
                this._symbol = null;
            }

            /// <summary>
            /// Title, then Symbol, then Buttons, then DefaultButton (after Buttons, because Buttons
            /// sets its own default), with the lines last. Those lines go straight to the text box,
            /// so the final layout comes from TextChanged.
            /// </summary>
            public _MsgBox(string titel, params string[] messagetext) { OnCreate(); Text = titel; this.textBox1.Lines = messagetext; }
            public _MsgBox(string titel, Icon symbol, params string[] messagetext) { OnCreate(); Text = titel; Symbol = symbol; this.textBox1.Lines = messagetext; }
            public _MsgBox(string titel, MessageBoxButtons buttons, params string[] messagetext) { OnCreate(); Text = titel; Buttons = buttons; this.textBox1.Lines = messagetext; }
            public _MsgBox(string titel, MessageBoxButtons buttons, MessageBoxDefaultButton defaultbutton, params string[] messagetext) { OnCreate(); Text = titel; Buttons = buttons; DefaultButton = defaultbutton; this.textBox1.Lines = messagetext; }
            public _MsgBox(string titel, Icon symbol, MessageBoxButtons buttons, params string[] messagetext) { OnCreate(); Text = titel; Symbol = symbol; Buttons = buttons; this.textBox1.Lines = messagetext; }
            public _MsgBox(string titel, Icon symbol, MessageBoxButtons buttons, MessageBoxDefaultButton defaultbutton, params string[] messagetext) { OnCreate(); Text = titel; Symbol = symbol; Buttons = buttons; DefaultButton = defaultbutton; this.textBox1.Lines = messagetext; }
            #endregion intern highlevel funktions

            #region windows code

            #region internal structs
            /// <summary>
            /// Field order and types match the Win32 ICONINFO layout; bool marshals as the 4-byte
            /// BOOL that layout needs.
            /// </summary>
            public struct ICONINFO
            {
                public bool fIcon;
                public int xHotspot;
                public int yHotspot;
                public IntPtr hbmMask;
                public IntPtr hbmColor;
            }
            #endregion

            private System.Windows.Forms.PictureBox pictureBox1;
            private System.Windows.Forms.TextBox textBox1;
            /// <summary>
            /// OnCreate replaces this starting value with OK.
            /// </summary>
            private MessageBoxButtons _buttons = System.Windows.Forms.MessageBoxButtons.OKCancel;
            /// <summary>
            /// Holds the buttons left to right; null only until the first Buttons assignment.
            /// </summary>
            private System.Windows.Forms.Button[] btns;

            /// <summary>
            /// Erforderliche Designervariable.
            /// </summary>
            private System.ComponentModel.IContainer components = null;

            /// <summary>
            /// Verwendete Ressourcen bereinigen.
            /// </summary>
            /// <param name="disposing">True, wenn verwaltete Ressourcen gelöscht werden sollen; andernfalls False.</param>
            protected override void Dispose(bool disposing)
            {
                // Disposes designer components only on an explicit Dispose, not from finalization.
                if (disposing && (this.components != null))
                {
                    this.components.Dispose();
                }
                base.Dispose(disposing);
            }

            #region Vom Windows Form-Designer generierter Code

            /// <summary>
            /// Erforderliche Methode für die Designerunterstützung.
            /// Der Inhalt der Methode darf nicht mit dem Code-Editor geändert werden.
            /// </summary>
            private void InitializeComponent()
            {
                this.pictureBox1 = new System.Windows.Forms.PictureBox();
                this.textBox1 = new System.Windows.Forms.TextBox();
                ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).BeginInit();
                this.SuspendLayout();
                // 
                // pictureBox1
                // 
                this.pictureBox1.Location = new System.Drawing.Point(12, 12);
                this.pictureBox1.Name = "pictureBox1";
                this.pictureBox1.Size = new System.Drawing.Size(48, 48);
                this.pictureBox1.TabIndex = 0;
                this.pictureBox1.TabStop = false;
                this.pictureBox1.SizeMode = System.Windows.Forms.PictureBoxSizeMode.AutoSize;
                // 
                // textBox1
                // 
                this.textBox1.AcceptsReturn = true;
                this.textBox1.BackColor = System.Drawing.SystemColors.Control;
                this.textBox1.BorderStyle = System.Windows.Forms.BorderStyle.None;
                this.textBox1.Location = new System.Drawing.Point(66, 12);
                this.textBox1.Multiline = true;
                this.textBox1.Name = "textBox1";
                this.textBox1.ReadOnly = true;
                this.textBox1.Size = new System.Drawing.Size(206, 48);
                this.textBox1.TabIndex = 3;
                this.textBox1.TabStop = false;
                this.textBox1.TextChanged += new System.EventHandler(this.textBox1_TextChanged);
                // 
                // MsgBox
                // 
                this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
                this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
                this.ClientSize = new System.Drawing.Size(276, 95);
                this.ControlBox = false;
                this.Controls.Add(this.textBox1);
                this.Controls.Add(this.pictureBox1);
                this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.Fixed3D;
                this.MaximizeBox = false;
                this.MinimizeBox = false;
                this.Name = "MsgBox";
                this.ShowIcon = false;
                this.ShowInTaskbar = false;
                this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
                this.Text = "MsgBox";
                this.TopMost = true;
                ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit();
                this.ResumeLayout(false);
                this.PerformLayout();
            }

            #endregion

            #endregion
        }
    }
}

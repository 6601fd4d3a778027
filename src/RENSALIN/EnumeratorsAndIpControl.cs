/*
 * Provides array enumerators and a WinForms IP address entry control. CopiersEnum and
 * CollectionEnum<T> walk a supplied array by an index that starts at -1, so MoveNext must be
 * called before Current. ipControl keeps Text as four dot-separated parts and draws each character
 * itself into a centered grid of twelve digit cells and three dot cells. A selection is tracked as
 * SelStart and SelLen over Text. Key, key-press and mouse handlers edit Text and the selection,
 * while OnPaint measures the font and recomputes the grid origin that SetCursor and
 * MouseCursor2TextCursor read, so caret and hit positions depend on a paint having run. The caret
 * is a native Win32 caret that is created on focus and destroyed on focus loss.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Net;
using System.Windows.Forms;
using System.Diagnostics;
using System.Collections;
using System.ComponentModel;
using System.Drawing;

namespace RENSALIN
{
    /// <summary>
    /// Copier data enumerator
    /// </summary>
    public class CopiersEnum : System.Collections.IEnumerator
    {
        /// <summary>
        /// The list of copiers
        /// </summary>
        public CopierData[] _l;
        /// <summary>
        /// The current move
        /// </summary>
        private int pos = -1;
        /// <summary>
        /// A constructor which takes an array as a parameter
        /// </summary>
        /// <param name="data">an array of copies to enumerate through</param>
        public CopiersEnum(CopierData[] data)
        {
            // The array is held by reference, so later changes to its elements show through the
            // enumeration.
            _l = data;
        }
        /// <summary>
        /// Move to next copier
        /// </summary>
        /// <returns></returns>
        public bool MoveNext()
        {
            pos++;
            // Starting from -1, a three-element array gives true for positions 0, 1 and 2, then
            // false at 3; further calls keep incrementing pos and keep returning false.
            return (pos < _l.Length);
        }
        /// <summary>
        /// Reset position to first copier
        /// </summary>
        public void Reset()
        {
            // Back to -1, so the next MoveNext lands on index 0.
            pos = -1;
        }

        /// <summary>
        /// Return an object of the type CopierData of the current copies
        /// </summary>
        object System.Collections.IEnumerator.Current
        {
            get
            {
                return this.Current;
            }
        }
        /// <summary>
        /// Return CopyterData of current copiers
        /// </summary>
        public CopierData Current
        {
            get
            {
                // This rejects -1, the position before the first MoveNext; for pos equal to
                // _l.Length the test passes and the array access below raises the same exception
                // type.
                if (pos < 0 || pos > _l.Length) throw new IndexOutOfRangeException();
                return _l[pos];
            }
        }
    }
}
namespace RENSALIN
{
    /// <summary>
    /// A generic typesafe collection enumerator
    /// </summary>
    /// <typeparam name="T"></typeparam>
    public class CollectionEnum<T> : IEnumerator
    {
        #region Class Fields
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        protected T[] internalList;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        protected int position = -1;
        #endregion
        #region Constructors and Destructors
        /// <summary>
        /// A contructor which takes an arry as a parameter
        /// </summary>
        /// <param name="array">an array to enumerate through</param>
        public CollectionEnum(T[] array)
        {
            // Held by reference, so Dispose later clears the caller's own array as well.
            internalList = array;
        }
        #endregion
        #region IEnumerator Members
        /// <summary>
        /// Move to next object
        /// </summary>
        /// <returns>Success</returns>
        public virtual bool MoveNext()
        {
            position++;
            // From -1, the first call gives position 0; after the last element it returns false
            // and position keeps growing on repeated calls.
            return (position < internalList.Length);
        }
        /// <summary>
        /// Move back to first object
        /// </summary>
        public virtual void Reset()
        {
            position = -1;
        }
        /// <summary>
        /// Return the current object with the type T
        /// </summary>
        public virtual T Current
        {
            get
            {
                try
                {
                    // Any out-of-range position, whether -1 before MoveNext or past the end, is
                    // reported as InvalidOperationException rather than an index error.
                    return internalList[position];
                }
                catch (IndexOutOfRangeException)
                {
                    throw new InvalidOperationException();
                }
            }
        }
        /// <summary>
        /// Return the current object
        /// </summary>
        object System.Collections.IEnumerator.Current
        {
            get
            {
                try
                {
                    return internalList[position];
                }
                catch (IndexOutOfRangeException)
                {
                    throw new InvalidOperationException();
                }
            }
        }
        #endregion
        #region Cleanup
        /// <summary>
        /// Clear local memory
        /// </summary>
        public virtual void Dispose()
        {
            int i;
            // Each slot is overwritten with default(T), and because the array is shared, the
            // caller sees its elements cleared too. After internalList is set to null, MoveNext
            // and Current throw NullReferenceException.
            for (i = 0; i < internalList.Length; i++)
            {
                internalList[i] = default(T);
            }
            internalList = null;
            return;
        }
        #endregion
    }
}
namespace RENSALIN
{
    /// <summary>
    /// Summary description for ipControl.
    /// </summary>
    public class ipControl : System.Windows.Forms.UserControl
    {
        /// <summary>
        /// The control paints its own text, so it drives the Win32 caret directly through these
        /// imports instead of relying on a text box caret.
        /// </summary>
        [DllImport("user32.dll", PreserveSig = true)]
        public extern static int CreateCaret(
            IntPtr hwnd,        // identifies owner window
            IntPtr hbm,         // identifies caret shape
            int cx,             // caret width
            int cy              // caret height
        );
        [DllImport("user32.dll", PreserveSig = true)]
        public extern static int DestroyCaret(
        );
        [DllImport("user32.dll", PreserveSig = true)]
        public extern static int SetCaretPos(
            int x,              // new horizontal position
            int y               // new vertical position
        );
        [DllImport("user32.dll", PreserveSig = true)]
        public extern static int ShowCaret(
            IntPtr hwnd         // identifies owner window
        );
        [DllImport("user32.dll", PreserveSig = true)]
        public extern static int HideCaret(
            IntPtr hwnd         // identifies owner window
        );

        /// <summary>
        /// Index into Text where the selection or caret begins; it counts the dots, so it ranges
        /// from 0 to Text.Length.
        /// </summary>
        private int SelStart;
        /// <summary>
        /// Number of characters selected from SelStart; 0 means a bare caret.
        /// </summary>
        private int SelLen;
        public bool NowEnter = false;
        /// <summary>
        /// Pixel sizes of a "0" and of a "." in the current font, measured in OnPaint; they give
        /// the widths of the digit cells and dot cells.
        /// </summary>
        private Size nsz, psz;
        /// <summary>
        /// Top-left of the cell grid, set in OnPaint so the twelve digits and three dots are
        /// centered in the control.
        /// </summary>
        private int xpos, ypos;
        /// <summary>
        /// Mouse X at the left-button press; a drag compares against it to decide which end of the
        /// selection follows the mouse.
        /// </summary>
        int mx;
        /// <summary>
        /// True when the moving end of the selection is its right end; SetCursor then places the
        /// caret at SelStart + SelLen instead of SelStart.
        /// </summary>
        bool SelRight = false;

        /// <summary>
        /// IP address represenatation
        /// </summary>
        [Description("IP address"),DefaultValue(0), Browsable(false)]
        public IPAddress IP_Address
        {
            get
            {
                // Parsed from the displayed Text on each read, so empty parts come back as 0.
                return ParseIP(Text);
            }
            set
            {
                // Assigning Text runs OnTextChanged, which pads or trims the string to four
                // dot-separated parts.
                Text = value.ToString();
                Invalidate();
            }
        }


        /// <summary>
        /// SelectionStart
        /// </summary>
        [Description("SelectionStart"),DefaultValue(0), Browsable(false)]
        public int SelectionStart
        {
            get { return SelStart; }
            set
            {
                // Out-of-range values are ignored but still cause a repaint.
                if (value >= 0 && value <= Text.Length) SelStart = value;
                Invalidate();
            }
        }

        /// <summary>
        /// SelectionLength
        /// </summary>
        [Description("SelectionLength"),DefaultValue(0), Browsable(false)]
        public int SelectionLength
        {
            get { return SelLen; }
            set
            {
                // The bound uses the current SelStart, so SelectionStart must be set before
                // SelectionLength.
                if (value >= 0 && value <= (Text.Length - SelStart)) SelLen = value;
                Invalidate();
            }
        }

        /// <summary>
        /// Text
        /// </summary>
        [Description("Text"), DefaultValue(0), Browsable(true)]
        public override string Text { get { return base.Text; } set { base.Text = value; } }


        /// <summary>
        /// A constructor which initializes the IP box
        /// </summary>
        public ipControl()
        {
            SelStart = 0;
            SelLen = 0;
            SetStyle(ControlStyles.OptimizedDoubleBuffer, true);
            SetStyle(ControlStyles.UserPaint, true);
            // Goes through OnTextChanged like any other assignment; a four-part string is left as
            // it is.
            Text = new IPAddress(new byte[] { 192, 168, 1, 12 }).ToString();
        }

        /// <summary>
        /// A function to set the cursor position
        /// </summary>
        private void SetCursor()
        {
            string[] rt = Text.Split('.');
            string[] s;
            if (SelRight)
                s = Text.Substring(0, Math.Min(Text.Length, SelStart + SelLen)).Split('.');
            else
                s = Text.Substring(0, Math.Min(Text.Length, SelStart)).Split('.');
            int j = s.Length - 1;
            int n = 3;
            if (j >= 0)
                n = j * 3 + (3 - rt[j].Length) + s[s.Length - 1].Length;
            // Twelve digit cells exist, so 12 is the position after the last digit.
            if (n > 12) n = 12;
            SetCaretPos(xpos + nsz.Width * n + psz.Width * j, ypos);
        }

        /// <summary>
        /// Change the text
        /// </summary>
        protected override void OnTextChanged(EventArgs e)
        {
            string[] s = Text.Split('.');
            switch (s.Length)
            {
                case 0:
                case 1: Text += "..."; break;
                case 2: Text += ".."; break;
                case 3: Text += "."; break;
                case 4: break;
                default: Text = s[0] + "." + s[1] + "." + s[2] + "." + s[3]; break;
            }

            base.OnTextChanged(e);
        }

        /// <summary>
        /// Change focus
        /// </summary>
        protected override void OnGotFocus(EventArgs e)
        {
            // A 1-pixel-wide caret as tall as the font; SetCursor places it using the grid from
            // the last paint.
            CreateCaret(Handle, IntPtr.Zero, 1, Font.Height);
            SetCursor();
            ShowCaret(Handle);
            base.OnGotFocus(e);
        }

        /// <summary>
        /// Change focus
        /// </summary>
        protected override void OnLostFocus(EventArgs e)
        {
            // The caret is owned per focus, so it is destroyed here and created again in
            // OnGotFocus.
            DestroyCaret();
            base.OnLostFocus(e);
        }

        /// <summary>
        /// Change focus
        /// </summary>
        protected override void OnEnter(EventArgs e)
        {
            NowEnter = true;
            // Each entry starts with the caret at the first character and no selection.
            SelStart = 0;
            SelLen = 0;
            SetCursor();
            this.Refresh();
            // Taking focus makes OnGotFocus create and show the caret.
            this.Focus();
            base.OnEnter(e);
        }
        /// <summary>
        /// Change focus
        /// </summary>
        protected override void OnLeave(EventArgs e)
        {
            // The selection is dropped on leave so that the next paint shows no highlight.
            SelStart = 0;
            SelLen = 0;
            FormatText(Text);

            base.OnLeave(e);
        }
        /// <summary>
        /// Format the text to IP
        /// </summary>
        /// <param name="text"></param>
        private void FormatText(string text)
        {
            for (int i = 0; i < text.Length; i++)
            {
                if (!char.IsDigit(text[i])) text.Remove(i, 1);
            }
            Text = text;
        }

        protected override void OnFontChanged(EventArgs e)
        {
            // A repaint makes OnPaint remeasure nsz and psz for the new font, which moves every
            // cell.
            Invalidate();
            base.OnFontChanged(e);
        }
        protected override void OnPreviewKeyDown(PreviewKeyDownEventArgs e)
        {
            // Index of the part that holds the selection end, found by counting the dots before
            // it.
            int j = Text.Substring(0, Math.Min(Text.Length, SelStart + SelLen)).Split('.').Length - 1;
            switch (e.KeyCode)
            {
                // Marking these keys as input keys routes them to OnKeyDown instead of letting the
                // form use them for navigation.
                case Keys.Back:
                case Keys.Escape:
                case Keys.End:
                case Keys.Home:
                case Keys.Left:
                case Keys.Up:
                case Keys.Right:
                case Keys.Down:
                case Keys.Delete:
                    e.IsInputKey = true; break;
                case Keys.Tab:
                    // Tab stays inside the control only while there is a part to move to.
                    // Shift+Tab in part 0, or Tab in part 3, is left to the form, which moves
                    // focus.
                    if (e.Shift)
                    {
                        if (j > 0) e.IsInputKey = true;
                    }
                    else
                    {
                        if (j < 3) e.IsInputKey = true;
                    }
                    break;
            }
            base.OnPreviewKeyDown(e);
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            // Clamps first so the Substring and Remove calls below never get indices past Text.
            CheckSelection();
            int sdot = Text.Substring(0, Math.Min(Text.Length, SelStart + SelLen)).Split('.').Length - 1;
            string[] s = Text.Split('.');
            // Kept so that clearing an existing selection still triggers a repaint below.
            int oldLen = SelLen;
            switch (e.KeyCode)
            {
                case Keys.Back:
                    if (SelLen > 0)
                    {
                        Text = Text.Remove(SelStart, SelLen);
                        SelLen = 0;
                    }
                    else if (SelStart > 0 && Text[SelStart - 1] != '.')
                    {
                        SelStart--; Text = Text.Remove(SelStart, 1);
                    }
                    e.Handled = true;
                    Refresh();
                    break;
                case Keys.Delete:
                    if (SelLen > 0)
                    {
                        Text = Text.Remove(SelStart, SelLen);
                        SelLen = 0;
                    }
                    else if (SelStart < Text.Length && Text[SelStart] != '.')
                        Text = Text.Remove(SelStart, 1);
                    Refresh();
                    e.Handled = true;
                    break;
                case Keys.Tab:
                    if (e.Shift)
                    {
                        if (sdot > 0)
                        {
                            SelStart = sdot - 1;
                            for (int i = 0; i < (sdot - 1); i++) SelStart += s[i].Length;
                            SelLen = s[sdot - 1].Length;
                            e.Handled = true;
                        }
                    }
                    else
                    {
                        if (sdot < 3)
                        {
                            SelStart = sdot + 1;
                            for (int i = 0; i <= sdot; i++) SelStart += s[i].Length;
                            SelLen = s[sdot + 1].Length;
                            e.Handled = true;
                        }
                    }
                    break;
                case Keys.C:
                    if (e.Control)
                    {
                        if (SelLen > 0) Clipboard.SetText(Text.Substring(SelStart, SelLen));
                        e.Handled = true;
                    }
                    break;
                case Keys.X:
                    if (e.Control)
                    {
                        if (SelLen > 0)
                        {
                            Clipboard.SetText(Text.Substring(SelStart, SelLen));
                            Text = Text.Remove(SelStart, SelLen);
                            SelLen = 0;
                        }
                        e.Handled = true;
                    }
                    break;
                case Keys.V:
                    if (e.Control)
                    {
                        if (SelLen > 0) Text = Text.Remove(SelStart, SelLen);
                        // Clipboard text is inserted as it is; OnTextChanged only normalizes the
                        // number of parts afterwards.
                        Text = Text.Insert(SelStart, Clipboard.GetText());
                        SelLen = 0;
                        e.Handled = true;
                    }
                    break;
                case Keys.A:
                    if (e.Control)
                    {
                        SelStart = 0;
                        SelLen = Text.Length;
                        e.Handled = true;
                    }
                    break;
                case Keys.Left:
                    // Moves only when there is room to the left, either of the start or, for a
                    // right-active selection, of its end.
                    if (SelStart > 0 || ((SelLen + SelStart > 0) && SelRight))
                    {
                        if (e.Modifiers == Keys.Shift)
                        {
                            // A right-active selection shrinks from its right end and steps back
                            // over a dot, so it does not end just after a dot. Once empty, it
                            // starts growing leftward instead.
                            if (SelRight)
                            {
                                if (SelLen > 0)
                                {
                                    SelLen--;
                                    if ((SelStart + SelLen < Text.Length) && (SelStart + SelLen > 0) && (Text[SelStart + SelLen - 1] == '.'))
                                        SelLen--;
                                }
                                else
                                {
                                    if ((SelStart <= Text.Length) && (SelStart > 0) && (Text[SelStart - 1] == '.'))
                                    {
                                        SelStart--; SelLen++;
                                    }
                                    SelStart--; SelLen++;
                                    SelRight = false;
                                }
                            }
                            else
                            {
                                // A left-active selection grows leftward, taking a preceding dot
                                // and the character before it in one step.
                                if ((SelStart <= Text.Length) && (SelStart > 0) && (Text[SelStart - 1] == '.'))
                                {
                                    SelStart--; SelLen++;
                                }
                                SelStart--; SelLen++;
                                SelRight = false;
                            }
                            // These steps keep SelLen non-negative and SelStart at 0 or above
                            // after the edits above.
                            if (SelLen < 0)
                            {
                                SelStart += SelLen; SelLen *= -1;
                            }
                            if (SelStart < 0)
                            {
                                SelLen -= SelStart;
                                SelStart = 0;
                            }
                        }
                        else
                        {
                            // A plain Left collapses any selection to its start; without one, the
                            // caret moves one character, including onto a dot.
                            if (SelLen > 0) SelLen = 0;
                            else
                                SelStart--;
                            if (SelStart < 0) SelStart = 0;
                        }
                    }
                    e.Handled = true;
                    break;
                case Keys.Right:
                    if (e.Modifiers == Keys.Shift)
                    {
                        if (SelStart < Text.Length)
                        {
                            // A left-active selection shrinks from its left end and skips a dot it
                            // would otherwise start on.
                            if (!SelRight && SelLen > 0)
                            {
                                SelStart++; SelLen--;
                                if ((SelStart < Text.Length) && (SelStart > 0) && (Text[SelStart] == '.'))
                                {
                                    SelStart++; SelLen--;
                                }
                            }
                            else
                            {
                                // Otherwise the right end grows by one character, plus one more if
                                // it would end just after a dot.
                                if (SelStart + SelLen < Text.Length)
                                    SelLen++;
                                SelRight = true;
                                if ((SelStart + SelLen < Text.Length) && (SelStart + SelLen > 0) && (Text[SelStart + SelLen - 1] == '.'))
                                {
                                    SelLen++;
                                }
                            }
                            // Keeps the selection end within Text.
                            if (SelStart + SelLen > Text.Length)
                            {
                                SelLen -= Text.Length - SelStart - SelLen;
                                if (SelLen < 0)
                                {
                                    SelStart += SelLen; SelLen = 0;
                                }
                            }
                        }
                    }
                    else
                    {
                        // A plain Right goes one past the selection end, or one character on
                        // without a selection: SelStart 3 with SelLen 1 gives 5. The result is
                        // capped at Text.Length.
                        SelStart += SelLen + 1;
                        SelLen = 0;
                        if (SelStart > Text.Length) SelStart = Text.Length;
                    }
                    e.Handled = true;
                    break;
                case Keys.Home:
                    if (e.Modifiers == Keys.Shift)
                    {
                        // Shift+Home keeps the selection end fixed and stretches the start to 0:
                        // SelStart 4 with SelLen 2 becomes 0 with 6.
                        SelLen += SelStart;
                    }
                    else SelLen = 0;
                    SelStart = 0;
                    e.Handled = true;
                    break;
                case Keys.End:
                    if (e.Modifiers == Keys.Shift)
                    {
                        // Shift+End extends the selection from SelStart to the end of Text.
                        SelLen += Text.Length - SelStart - SelLen;
                    }
                    else
                    {
                        SelStart = Text.Length; SelLen = 0;
                    }
                    e.Handled = true;
                    break;
                // Up and Down are swallowed so they have no effect in the control.
                case Keys.Up:
                    e.Handled = true; break;
                case Keys.Down:
                    e.Handled = true; break;
            }
            if (e.Handled)
            {
                // A repaint is needed only when a selection was shown before or after the key,
                // because caret moves alone use the native caret.
                CheckSelection();
                if (oldLen > 0 || SelLen > 0) this.Refresh();
                SetCursor();
            }
            base.OnKeyDown(e);
        }

        /// <summary>
        /// Holds the invariant 0 &lt;= SelStart &lt;= SelStart + SelLen &lt;= Text.Length after
        /// Text has shrunk.
        /// </summary>
        private void CheckSelection()
        {
            if (SelStart > Text.Length)
            {
                SelStart = Text.Length;
                SelLen = 0;
            }
            else
                if ((SelStart + SelLen) > Text.Length)
                {
                    SelLen = Text.Length - SelStart;
                }
        }

        protected override void OnKeyPress(KeyPressEventArgs e)
        {
            // Index of the part that holds the caret, found by counting the dots before SelStart.
            int dots = Text.Substring(0, Math.Min(Text.Length, SelStart)).Split('.').Length - 1;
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
                    // Builds the candidate text with the selection replaced by the digit. Note
                    // that SelLen is cleared on the next line even if the digit is then rejected.
                    string d = Text.Substring(0, SelStart) + Convert.ToString(e.KeyChar) +
                        Text.Substring(SelStart + SelLen);
                    SelLen = 0;
                    // Разбор октета
                    string[] s = d.Split('.');
                    // The "0" prefix lets an empty part parse as 0. In part "25", typing 6 gives
                    // 256, which is refused, while typing 5 gives 255, which is accepted.
                    if (Convert.ToUInt16("0" + s[dots]) <= 255)
                    {
                        Text = d;
                        SelStart++;
                        // A third digit in parts 0 to 2 selects the whole next part, so typing
                        // goes on there.
                        if (dots < 3 && (s[dots].Length == 3))
                        {
                            // Скачок к следующему октету
                            SelStart = dots + 1;
                            for (int i = 0; i <= dots; i++) SelStart += s[i].Length;
                            SelLen = s[dots + 1].Length;
                        }
                        Refresh();
                        SetCursor();
                    }
                    e.Handled = true;
                    break;
                case '.':
                case ',':
                    // A dot or a comma moves to and selects the next part, but only from a
                    // non-empty part that is not the last one.
                    if (dots < 3)
                    {
                        string[] ss = Text.Split('.');
                        if (ss[dots].Length > 0)
                        {
                            SelStart = dots + 1;
                            for (int i = 0; i <= dots; i++) SelStart += ss[i].Length;
                            SelLen = ss[dots + 1].Length;
                            Refresh();
                            SetCursor();
                        }
                    }
                    e.Handled = true;
                    break;
            }
            base.OnKeyPress(e);
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            // Shows a text cursor over the whole control.
            Cursor.Current = Cursors.IBeam;
            if (e.Button == MouseButtons.Left)
            {
                int mp = MouseCursor2TextCursor(e.Location);
                // At or left of the press point, the left end follows the mouse and the length
                // absorbs the difference: with the anchor at 5 and the mouse at index 3, the
                // selection becomes start 3, length 2.
                if (e.X <= mx)
                {
                    SelLen += SelStart - mp;
                    SelStart = mp;
                    SelRight = false;
                }
                else
                {
                    // Right of the press point, the selection runs from SelStart to the mouse
                    // position.
                    SelLen = mp - SelStart;
                    SelRight = true;
                }
                Refresh();
                SetCursor();
            }
            base.OnMouseMove(e);
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Left)
            {
                // Sets the drag anchor; the caret is hidden during the drag and shown again in
                // OnMouseUp.
                SelStart = MouseCursor2TextCursor(e.Location);
                SelLen = 0;
                mx = e.X;
                Refresh();
            }
            HideCaret(Handle);
            base.OnMouseDown(e);
        }
        protected override void OnMouseUp(MouseEventArgs e)
        {
            ShowCaret(Handle);
            SetCursor();
            base.OnMouseUp(e);
        }
        /// <summary>
        /// Get position for caret
        /// </summary>
        /// <param name="mousepos"></param>
        /// <returns></returns>
        private int MouseCursor2TextCursor(Point mousepos)
        {
            // Walks the X offset from the grid origin cell by cell, counting dots as cells: after
            // three digit widths, every fourth step subtracts a dot width. n then counts digits
            // plus dots, matching Text indices except for blank leading cells.
            int mx = mousepos.X - xpos;
            int n = 0;
            while (mx > psz.Width)
            {
                ++n;
                if ((n & 3) == 0)
                    mx -= psz.Width;
                else
                    mx -= nsz.Width;
            }
            string[] s = Text.Split('.');
            // Поправка на дополнение предидущими нулями
            int cr = 3 - s[0].Length;
            if (n > 4) cr += 3 - s[1].Length;
            if (n > 8) cr += 3 - s[2].Length;
            if (n > 12) cr += 3 - s[3].Length;
            // Clicks left of a short first octet or right of the last digit stay inside Text.
            return Math.Max(0, Math.Min(Text.Length, n - cr));
        }
        protected override void OnPaint(PaintEventArgs e)
        {
            // NoPadding measures the glyph box only, so cell widths match what DrawText below
            // places.
            nsz = TextRenderer.MeasureText(e.Graphics, "0", Font, new Size(int.MaxValue, int.MaxValue), TextFormatFlags.NoPadding);
            psz = TextRenderer.MeasureText(e.Graphics, ".", Font, new Size(int.MaxValue, int.MaxValue), TextFormatFlags.NoPadding);
            ypos = (Size.Height - nsz.Height) >> 1;
            // Centers twelve digit cells and three dot cells: a width of 120 with nsz 7 and psz 3
            // gives xpos = (120 - 84 - 9) >> 1 = 13.
            xpos = (Size.Width - 12 * nsz.Width - 3 * psz.Width) >> 1;
            // Drawing happens only when visual-style text box rendering is available; the
            // measurements above are taken either way.
            if (TextBoxRenderer.IsSupported)
            {
                TextBoxRenderer.DrawTextBox(e.Graphics, new Rectangle(0, 0, Size.Width, Size.Height), System.Windows.Forms.VisualStyles.TextBoxState.Normal);
                TextBoxRenderer.DrawTextBox(e.Graphics, new Rectangle(0, 0, Size.Width, Size.Height), System.Windows.Forms.VisualStyles.TextBoxState.Normal);
                bool sel;
                int j = 0, pos = 0, m = 0;
                // The extra dots ensure that s[m] exists for every part index up to 3.
                string[] s = (Text + "...").Split('.');
                xpos = (Size.Width - nsz.Width * 12 - psz.Width * 3) >> 1;
                Point pt = new Point(xpos, ypos);
                foreach (char c in Text)
                {
                    // A character is highlighted when its index lies in [SelStart, SelStart +
                    // SelLen); dots are cleared of this below.
                    if ((pos >= SelStart) && (pos < (SelStart + SelLen))) sel = true; else sel = false;
                    // Cell = three per earlier part, plus blank leading cells, plus digit
                    // position: the "0" of part "10" has m 0 and j 1, giving n = 0 + 1 + 1 = 2. A
                    // dot lands at m * 3 + 3, right after its part's cells.
                    int n = m * 3 + (3 - s[m].Length) + j;
                    pt.X = xpos + nsz.Width * n + psz.Width * m;
                    // The caret follows each drawn character while focused; the handlers call
                    // SetCursor after Refresh to put it back at the selection.
                    if (Focused) SetCaretPos(pt.X, pt.Y);
                    // A dot moves on to the next part, and j restarts at -1 so the next digit gets
                    // 0; dots are never highlighted.
                    if (c == '.') { m++; j = -1; sel = false; }
                    if (sel)
                        TextRenderer.DrawText(e.Graphics, c.ToString(), Font, pt, SystemColors.HighlightText,
                            SystemColors.Highlight, TextFormatFlags.NoPadding);
                    else
                        TextRenderer.DrawText(e.Graphics, c.ToString(), Font, pt, ForeColor, TextFormatFlags.NoPadding);
                    j++; pos++;
                }
            }
        }

        /// <summary>
        /// Format IP address
        /// </summary>
        /// <param name="ipstring"></param>
        /// <returns></returns>
        IPAddress ParseIP(String ipstring)
        {
            // The "0" prefix turns an empty part into 0, and the mask keeps the low byte, so "300"
            // gives 44. The four-slot array relies on Text having at most four parts, as
            // OnTextChanged keeps it.
            byte[] ip = new byte[4];
            int i = 0;
            foreach (string octet in ipstring.Split('.'))
            {
                ip[i]= (byte)(Convert.ToUInt32(String.Format("0{0}", octet)) & 0xFF);
                i++;
            }
            return new IPAddress(ip);
        }
    }
}

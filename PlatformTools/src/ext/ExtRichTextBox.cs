using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace PlatformTools.ext
{
    /// <summary>
    /// RichTextBox that appends coloured text while keeping the user's selection and scroll
    /// position.
    /// </summary>
    public class ExtRichTextBox : RichTextBox
    {
        // Scroll states
        private readonly NativeMethods.SCROLLINFO[] savedScrollInfo =
            new NativeMethods.SCROLLINFO[2];

        // Scroll position arrays
        private readonly int[] scrollBars = { NativeMethods.SB_VERT, NativeMethods.SB_HORZ };

        /// <summary>
        /// Paired by index with scrollBars: entry 0 is the vertical bar, entry 1 the horizontal.
        /// </summary>
        private readonly int[] scrollMessages = { NativeMethods.WM_VSCROLL, NativeMethods.WM_HSCROLL };

        // Saved selection info
        private Point savedSelectionInfo;
        private Color savedSelectionColor;

        #region Color setting

        /// <summary>
        ///     Begin update.
        ///     http://support.microsoft.com/kb/323168
        /// </summary>
        public void BeginUpdate()
        {
            // WM_SETREDRAW with wParam 0 stops redrawing until EndUpdate sends wParam 1.
            if (IsHandleCreated)
                NativeMethods.SendMessage(Handle, NativeMethods.WM_SETREDRAW, NativeMethods.NullHandle, NativeMethods.NullHandle);
        }

        /// <summary>
        ///     End update
        /// </summary>
        public void EndUpdate()
        {
            if (!IsHandleCreated) return;

            NativeMethods.SendMessage(Handle, NativeMethods.WM_SETREDRAW, NativeMethods.OneHandle, NativeMethods.NullHandle);
            Invalidate();
        }

        /// <summary>
        ///     Save scroll state.
        ///     http://cboard.cprogramming.com/windows-programming/64257-win32-edit-control-scrollbars.html
        /// </summary>
        public bool SaveScrollState(int index)
        {
            // No handle, no return
            if (!IsHandleCreated) return false;

            // GetScrollInfo needs cbSize set to the struct size before the call.
            savedScrollInfo[index].cbSize = (uint) Marshal.SizeOf(typeof(NativeMethods.SCROLLINFO));
            savedScrollInfo[index].fMask = NativeMethods.SIF_RANGE | NativeMethods.SIF_PAGE | NativeMethods.SIF_POS | NativeMethods.SIF_TRACKPOS;

            // Index must be 0 or 1; anything else overruns both arrays.
            return NativeMethods.GetScrollInfo(Handle, scrollBars[index], ref savedScrollInfo[index]);
        }

        /// <summary>
        ///     Save state of both scrollbars
        /// </summary>
        public bool SaveScrollState()
        {
            // Both slots are emptied first: a bar whose state cannot be read, or that the first
            // failure leaves unread, is not restored from older values.
            Array.Clear(savedScrollInfo, 0, savedScrollInfo.Length);
            for (var i = 0; i < scrollBars.Length; i++)
                if (!SaveScrollState(i)) return false;

            return true;
        }

        public void RestoreScrollState()
        {
            if (!IsHandleCreated)
                return;

            var nullptr = new IntPtr(0);

            // A zero page size means nothing was saved for this bar, so it is left alone.
            for (var index = 0; index < scrollBars.Length; index++)
                if (savedScrollInfo[index].nPage != 0)
                {
                    // min+max-page=0 if we a scrolled to bottom
                    // scroll state might get unsaved here
                    if (index == 0
                        && Math.Abs(savedScrollInfo[index].nPos
                                    + savedScrollInfo[index].nPage
                                    - savedScrollInfo[index].nMax) < 35)
                    {
                        // Within 35 units of the bottom counts as at the bottom: the state is
                        // re-read after the append and moved to the new maximum so the view
                        // follows new lines.
                        SaveScrollState(index);
                        savedScrollInfo[index].nPos = savedScrollInfo[index].nMax;
                    }

                    // Reset conrol's scroll state
                    NativeMethods.SetScrollInfo(Handle, scrollBars[index], ref savedScrollInfo[index], true);
                    // Low word 5 is the thumb-position code and the high word carries the
                    // position, e.g. nPos 40 gives 0x280005.
                    NativeMethods.SendMessage(Handle, scrollMessages[index],
                        new IntPtr(5 + 0x10000 * savedScrollInfo[index].nPos), nullptr);
                }
        }

        /// <summary>
        ///     Render a single line of text using given color.
        ///     Example:
        ///     color = Color.FromArgb(168, 1, 1);
        ///     AppendText("This is important alert!", color, true);
        ///     newLine=true appends a line break after the string
        /// </summary>
        public void AppendText(string text, Color foreColor, bool scrollToEnd = false, bool newLine = true)
        {
            // Every begin is paired with an end in finally so redrawing is always re-enabled.
            BeginAppendText(scrollToEnd);

            try
            {
                SafeAppendText(text, foreColor, newLine);
            }
            finally
            {
                EndAppendText(scrollToEnd);
            }
        }

        public void AppendLines(IEnumerable<ColorizedLine> lines, bool scrollToEnd = false, bool preClear = false)
        {
            BeginAppendText(scrollToEnd);

            try
            {
                // Clearing inside the update block keeps the clear and refill as one redraw.
                if (preClear)
                    Clear();

                foreach (var line in lines)
                    SafeAppendText(line.Text, line.Color, true);
            }
            finally
            {
                EndAppendText(scrollToEnd);
            }
        }

        private void BeginAppendText(bool scrollToEnd)
        {
            BeginUpdate();

            if (!scrollToEnd)
                // Save scroll state
                SaveScrollState();

            // Save initial render parameters
            savedSelectionColor = SelectionColor;
            // X holds the selection start and Y its length.
            savedSelectionInfo = new Point(SelectionStart, SelectionLength);
        }

        private void EndAppendText(bool scrollToEnd)
        {
            // Reset initial render parameters
            SelectionColor = savedSelectionColor;
            // Read once after all appends so both branches use the final text length.
            var textLength = TextLength;

            if (scrollToEnd)
            {
                SelectionLength = 0;
                SelectionStart = textLength;
                ScrollToCaret();
            }
            else
            {
                // Clamped because preClear can shrink the text below the old selection start.
                SelectionStart = Math.Min(textLength, savedSelectionInfo.X);

                var upper = SelectionStart + savedSelectionInfo.Y;

                // Shortens the selection so it ends at the text end, e.g. start 8, length 5, text
                // 10 gives length 2.
                if (upper > textLength)
                    savedSelectionInfo.Y -= upper - textLength;
                SelectionLength = savedSelectionInfo.Y;

                // Restore scroll state
                RestoreScrollState();
            }

            EndUpdate();
        }

        private void SafeAppendText(string text, Color foreColor, bool newLine)
        {
            try
            {
                if (!string.IsNullOrEmpty(text))
                {
                    /* NOTE: Selection operations are not thread safe even after cross threas checks are disabled!
                     * http://stackoverflow.com/questions/261683/why-richtextbox-selectioncolor-property-is-thread-safe
                     */
                    SelectionLength = 0;
                    // Moving the caret to the end makes the colour apply only to the appended
                    // text.
                    SelectionStart = TextLength;
                    SelectionColor = foreColor;
                    AppendText(text);
                }

                if (newLine)
                    AppendText(Environment.NewLine);
            }
            catch (Exception exc)
            {
                // Append errors are only logged, so one bad line never aborts a batch.
                Debug.WriteLine("SafeSelectedText:" + exc.Message);
            }
        }

        #endregion

        #region Nested Type

        /// <summary>
        /// One line of text with its colour, used by AppendLines.
        /// </summary>
        public struct ColorizedLine
        {
            public string Text;
            public Color Color;
        }

        #endregion
    }
}

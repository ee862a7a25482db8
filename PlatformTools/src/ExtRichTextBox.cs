/*
 * Extends RichTextBox with colored appends that keep the user's view. Each append suspends
 * redrawing, saves the selection, its color and, unless scrolling to the end, both scroll bars,
 * adds text at the end in its own color, then either moves the caret to the end or restores the
 * old selection and scroll positions before redrawing resumes. The saved fields are shared, so a
 * nested append would overwrite them.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace PlatformTools
{
	public class ExtRichTextBox : RichTextBox
	{
		/// <summary>
		/// WM_SETREDRAW stops repainting until EndUpdate; without a handle there is nothing to
		/// suspend.
		/// </summary>
		public void BeginUpdate()
		{
			if (IsHandleCreated)
				NativeMethods.SendMessage(Handle, NativeMethods.WM_SETREDRAW, NativeMethods.NullHandle, NativeMethods.NullHandle);
		}

		public void EndUpdate()
		{
			if (!IsHandleCreated) return;

			NativeMethods.SendMessage(Handle, NativeMethods.WM_SETREDRAW, NativeMethods.OneHandle, NativeMethods.NullHandle);
			Invalidate();
		}

		#region Scroll Info Stuff

		Point savedSelectionInfo;
		Color savedSelectionColor;
		readonly NativeMethods.SCROLLINFO[] savedScrollInfo = new NativeMethods.SCROLLINFO[2];
		readonly int[] scrollBars = { NativeMethods.SB_VERT, NativeMethods.SB_HORZ };
		readonly int[] scrollMessages = { NativeMethods.WM_VSCROLL, NativeMethods.WM_HSCROLL };

		/// <summary>
		/// Fills one slot, 0 vertical or 1 horizontal, with the bar's position, page and range.
		/// </summary>
		public bool SaveScrollState(int index)
		{
			if (!IsHandleCreated) return false;

			savedScrollInfo[index].cbSize = (uint)Marshal.SizeOf(typeof(NativeMethods.SCROLLINFO));
			savedScrollInfo[index].fMask = NativeMethods.SIF_POS | NativeMethods.SIF_TRACKPOS | NativeMethods.SIF_PAGE | NativeMethods.SIF_RANGE;
			return NativeMethods.GetScrollInfo(Handle, scrollBars[index], ref savedScrollInfo[index]);
		}

		public bool SaveScrollState()
		{
			// Stops at the first failure, so a false result may leave the horizontal slot unsaved.
			// Both slots are emptied first, so an unsaved bar is not restored from older values.
			Array.Clear(savedScrollInfo, 0, savedScrollInfo.Length);
			for (int i = 0; i < scrollBars.Length; i++)
				if (!SaveScrollState(i))
					return false;

			return true;
		}

		public void RestoreScrollState()
		{
			if (!IsHandleCreated) return;

			IntPtr lParam = new IntPtr(0);

			for (int i = 0; i < scrollBars.Length; i++)
			{
				// A zero page means the slot was cleared or not filled, so that bar is left alone.
				if (savedScrollInfo[i].nPage > 0)
				{
					// vertical scrollbar, caret at the end, about to overshoot
					if (i == 0 && Math.Abs(savedScrollInfo[i].nPos + savedScrollInfo[i].nPage - savedScrollInfo[i].nMax) < 35)
					{
						// Near the bottom, e.g. nPos 900, nPage 100, nMax 1010 gives 10, it
						// re-reads the bar so nMax includes the new text and pins the view to it.
						SaveScrollState(i);
						savedScrollInfo[i].nPos = savedScrollInfo[i].nMax;
					}

					NativeMethods.SetScrollInfo(Handle, scrollBars[i], ref savedScrollInfo[i], true);
					// The position goes in the high word of wParam so the content scrolls to match
					// the bar.
					NativeMethods.SendMessage(Handle, scrollMessages[i], new IntPtr(5 + 0x10000 * savedScrollInfo[i].nPos), lParam);
				}
			}
		}
		#endregion

		public void AppendText(string text, Color foreColor, bool scrollToEnd = false, bool newLine = true)
		{
			BeginAppendText(scrollToEnd);

			try { SafeAppendText(text, foreColor, newLine); }
			finally { EndAppendText(scrollToEnd); }
		}

		public struct ColorizedLine
		{
			public string Text;
			public Color Color;
		}

		public void AppendLines(IEnumerable<ColorizedLine> lines, bool scrollToEnd = false, bool preClear = false)
		{
			BeginAppendText(scrollToEnd);

			try
			{
				if (preClear)
					Clear();

				foreach (var item in lines)
					SafeAppendText(item.Text, item.Color, true);
			}
			finally { EndAppendText(scrollToEnd); }
		}

		#region private

		void BeginAppendText(bool scrollToEnd)
		{
			BeginUpdate();
			if (!scrollToEnd)
				SaveScrollState();

			// save selection and color so that we can revert to this exact state later
			savedSelectionColor = SelectionColor;
			savedSelectionInfo = new Point(SelectionStart, SelectionLength);
		}

		void EndAppendText(bool scrollToEnd)
		{
			SelectionColor = savedSelectionColor;
			var tl = TextLength;
			if (scrollToEnd)
			{
				// move caret to end
				SelectionLength = 0;
				SelectionStart = tl;
				ScrollToCaret();
			}
			else
			{
				// revert to prev selection
				SelectionStart = Math.Min(tl, savedSelectionInfo.X);
				// Trims the selection to end at the text end: saved (50, 20) with 60 characters
				// gives length 10.
				var selEnd = SelectionStart + savedSelectionInfo.Y;
				if (selEnd > tl)
					savedSelectionInfo.Y -= (selEnd - tl);

				SelectionLength = savedSelectionInfo.Y;
				RestoreScrollState();
			}
			EndUpdate();
		}

		void SafeAppendText(string text, Color foreColor, bool newLine)
		{
			try
			{
				if (!String.IsNullOrEmpty(text))
				{
					// An empty selection at the end makes SelectionColor apply to the text
					// inserted next.
					SelectionLength = 0;
					SelectionStart = TextLength;
					SelectionColor = foreColor;
					base.AppendText(text); // rtb.AppendText() changes rtb.SelectionColor :/
				}

				// Runs for null or empty text too, adding an empty line.
				if (newLine)
					base.AppendText(Environment.NewLine);
			}
			catch (Exception) { }
		}
		#endregion
	}
}

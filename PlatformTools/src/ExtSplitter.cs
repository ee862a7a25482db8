/*
 * Draws a splitter as a MainColor rectangle with a BackColor inset whose alpha fades up on mouse
 * enter and down on leave. StartEffect hands the FillAlpha property, by name, to a SmoothEffect,
 * and the FillAlpha setter repaints on each change.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace PlatformTools
{
	public sealed class ExtSplitter : Splitter
	{
		int fillAlpha;
		Color mainColor;
		SmoothEffect effect;

		public ExtSplitter()
		{
			// DesignMode is still false in a constructor; the LicenseManager knows.
			fillAlpha = LicenseManager.UsageMode == LicenseUsageMode.Designtime ? 255 : 0;
			mainColor = SystemColors.Control;
			BackColor = SystemColors.ControlDark;
			DoubleBuffered = true;
		}

		public Color MainColor
		{
			get { return mainColor; }
			set
			{
				if (mainColor == value) return;

				mainColor = value;
				Invalidate();
			}
		}

		public int FillAlpha
		{
			get { return fillAlpha; }
			set
			{
				if (fillAlpha == value) return;

				fillAlpha = value;
				Invalidate();
			}
		}

		/// <summary>
		/// Cancels any running effect before starting one toward the new target; the lambda passed
		/// in resets the field to null.
		/// </summary>
		void StartEffect(int to)
		{
			if (DesignMode) return;

			if (effect != null)
				effect.Cancel(false);

			effect = new SmoothEffect(this, "FillAlpha", to, 30, () => effect = null, null);
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			using (var brush = new SolidBrush(mainColor))
				e.Graphics.FillRectangle(brush, 0, 0, Width, Height);
			// The inset leaves Padding.All on each side: 8 wide with padding 2 gives 4.
			using (var brush = new SolidBrush(Color.FromArgb(fillAlpha, BackColor)))
				e.Graphics.FillRectangle(brush, Padding.All, Padding.All, Width - Padding.All * 2, Height - Padding.All * 2);
			base.OnPaint(e);
		}

		protected override void OnMouseEnter(EventArgs e)
		{
			base.OnMouseEnter(e);
			StartEffect(255);
		}

		protected override void OnMouseLeave(EventArgs e)
		{
			base.OnMouseLeave(e);
			StartEffect(0);
		}
	}
}

/*
 * A splitter that paints a MainColor frame around a BackColor highlight. The highlight's alpha
 * fades to opaque when the mouse enters and to transparent when it leaves. Fades run through
 * SmoothEffect, which drives the FillAlpha property by name. A running fade is cancelled before a
 * new one starts.
 */
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace PlatformTools.ext
{
    public sealed class ExtSplitter : Splitter
    {
        int fillAlpha;
        Color mainColor;

        SmoothEffect effect;

        public ExtSplitter()
        {
            // Starts with the highlight hidden at run time; the hover effect fades it in.
            // DesignMode is still false in a constructor; the LicenseManager knows.
            fillAlpha = LicenseManager.UsageMode == LicenseUsageMode.Designtime ? 255 : 0;
            mainColor = SystemColors.Control;
            BackColor = SystemColors.ControlDark;
            DoubleBuffered = true;
        }

        public Color MainColor
        {
            get => mainColor;
            set
            {
                if (mainColor == value)
                    return;

                mainColor = value;
                Invalidate();
            }
        }

        public int FillAlpha
        {
            get => fillAlpha;
            set
            {
                // Skipping equal values avoids repaints, while each real change invalidates, so
                // every fade step is redrawn.
                if (fillAlpha == value)
                    return;

                fillAlpha = value;
                Invalidate();
            }
        }

        private void StartEffect(int to)
        {
            // No fades run in the designer, where the highlight stays fully opaque.
            if (DesignMode)
                return;

            // Cancelling first keeps two effects from driving FillAlpha at once. The completion
            // callback clears the field.
            if (effect != null)
                effect.Cancel(false);

            effect = new SmoothEffect(this, nameof(FillAlpha), to, 30, () => effect = null);
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            using (var brush = new SolidBrush(mainColor))
                e.Graphics.FillRectangle(brush, 0, 0, Width, Height);
            // The highlight is inset by Padding.All on each side. For example, a 6-wide splitter
            // with padding 1 gets a 4-wide fill. BackColor's own alpha is replaced by fillAlpha.
            using (var brush = new SolidBrush(Color.FromArgb(fillAlpha, BackColor)))
                e.Graphics.FillRectangle(brush, Padding.All, Padding.All, Width - Padding.All * 2, Height - Padding.All * 2);
            base.OnPaint(e);
        }

        protected override void OnMouseEnter(System.EventArgs e)
        {
            base.OnMouseEnter(e);
            StartEffect(255);
        }

        protected override void OnMouseLeave(System.EventArgs e)
        {
            base.OnMouseLeave(e);
            StartEffect(0);
        }
    }
}

/*
 * Panel that fills its whole area with a two-colour linear gradient drawn by one cached
 * LinearGradientBrush. Changing FromColor, ToColor or GradinetKind rebuilds the brush and
 * repaints, and a resize does the same. Painting also rebuilds the brush, without another repaint,
 * whenever the size it was built for no longer matches the panel. The gradient runs from one edge
 * to the opposite edge along the centre line.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace PlatformTools
{
    public sealed class ExtGradientPanel : Panel
    {
        public ExtGradientPanel()
        {
            toColor = Color.White;
            fromColor = Color.Blue;
            DoubleBuffered = true;
            dir = Direction.Right;
            gradientSize = new Size(0, 0);
            // No repaint is requested while constructing, and a brush is built here only if the
            // panel already has a non-zero size.
            RebuildBrush(false);
        }

        Direction dir;

        /// <summary>
        /// Size the current brush was built for; OnPaint compares it with the panel size to spot a
        /// stale brush.
        /// </summary>
        Size gradientSize;
        Brush gradientBrush;

        Color fromColor;

        public Color FromColor
        {
            get { return fromColor; }
            set
            {
                if (value == fromColor)
                    return;

                fromColor = value;

                RebuildBrush(true);
            }
        }

        Color toColor;

        public Color ToColor
        {
            get { return toColor; }
            set
            {
                if (value == toColor)
                    return;

                toColor = value;

                RebuildBrush(true);
            }
        }

        public Direction GradinetKind
        {
            get { return dir; }

            set
            {
                if (value == dir)
                    return;

                dir = value;

                RebuildBrush(true);
            }
        }

        /// <summary>
        /// Picks start and end points from dir. For example, Right on a 200x100 panel runs from
        /// (0,50) to (200,50). Bottom takes the default case, top to bottom.
        /// </summary>
        void RebuildBrush(bool repaint = true)
        {
            // With a zero or negative size no brush is built and gradientSize keeps its old value,
            // so a later paint or resize tries again.
            if (Width <= 0 || Height <= 0)
                return;

            Point from, to;
            Point center = new Point(Width / 2, Height / 2);

            switch (dir)
            {
                case Direction.Left:
                    from = new Point(Width, center.Y);
                    to = new Point(0, center.Y);
                    break;

                case Direction.Top:
                    from = new Point(center.X, Height);
                    to = new Point(center.X, 0);
                    break;

                case Direction.Right:
                    from = new Point(0, center.Y);
                    to = new Point(Width, center.Y);
                    break;
                default:
                    from = new Point(center.X, 0);
                    to = new Point(center.X, Height);
                    break;
            }

            // Recorded before the brush is swapped so OnPaint sees a match and does not rebuild
            // again.
            gradientSize = new Size(Width, Height);

            if (gradientBrush != null)
                gradientBrush.Dispose();
            gradientBrush = new LinearGradientBrush(from, to, fromColor, toColor);

            // OnPaint passes false because it is already painting and needs no further paint
            // request.
            if (repaint)
                Invalidate();
        }

        protected override void OnResize(EventArgs e)
        {
            RebuildBrush(true);
            base.OnResize(e);
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            // For example, a brush built at 200x100 is rebuilt here when the panel is now 300x100,
            // before the fill uses it.
            if (gradientSize.Width != Width || gradientSize.Height != Height)
                RebuildBrush(false);

            e.Graphics.FillRectangle(gradientBrush, 0, 0, Width, Height);
        }

        protected override void Dispose(bool disposing)
        {
            // The last brush goes with the panel; RebuildBrush frees the ones before it.
            if (disposing && gradientBrush != null)
                gradientBrush.Dispose();
            base.Dispose(disposing);
        }

        public enum Direction { Left, Top, Right, Bottom }
    }
}

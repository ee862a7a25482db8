/*
 * A panel that fills its whole area with a two-colour linear gradient. The brush is cached and
 * rebuilt when either colour, the direction or the size changes. OnPaint rebuilds it again if the
 * size recorded at the last build no longer matches. Setters ignore equal values to avoid needless
 * rebuilds.
 */
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using System;

namespace PlatformTools.ext
{
    public sealed class ExtGradientPanel : Panel
    {
        public enum Direction { Left, Top, Right, Bottom }

        private Direction dir;

        private Size gradientSize;

        private Brush gradientBrush;

        private Color fromColor, toColor;

        public ExtGradientPanel()
        {
            toColor = Color.White;
            fromColor = Color.Blue;
            DoubleBuffered = true;
            dir = Direction.Right;
            gradientSize = new Size(0, 0);
            // Builds the first brush without invalidating, since the panel is not shown yet.
            RebuildBrush(false);
        }
        
        public Color FromColor { get => fromColor; set { if (value == fromColor) return; fromColor = value; RebuildBrush(); } }

        public Color ToColor { get => toColor; set { if (value == toColor) return; toColor = value; RebuildBrush(); } }

        public Direction GradinetKind { get => dir; set { if (value == dir) return; dir = value; RebuildBrush(); } }


        /// <summary>
        /// Creates the brush used to paint the control's background.
        /// The gradient runs from <see cref="FromColor"/> to <see cref="ToColor"/> towards the
        /// side given by <see cref="GradinetKind"/>.
        /// </summary>
        private void RebuildBrush(bool repaint = true)
        {
            // A zero-sized control has no gradient line, so the old brush and recorded size are
            // kept.
            if (Width <= 0 || Height <= 0)
                return;

            Point p1, p2;
            var mid = new Point(Width / 2, Height / 2);

            // The line runs across the middle toward the named side. For example, Right on a
            // 200x100 panel goes from (0,50) to (200,50). Bottom is handled by the default branch.
            switch (dir)
            {
                case Direction.Left:
                    p1 = new Point(Width, mid.Y);
                    p2 = new Point(0, mid.Y);
                    break;

                case Direction.Top:
                    p1 = new Point(mid.X, Height);
                    p2 = new Point(mid.X, 0);
                    break;

                case Direction.Right:
                    p1 = new Point(0, mid.Y);
                    p2 = new Point(Width, mid.Y);
                    break;

                default:
                    p1 = new Point(mid.X, 0);
                    p2 = new Point(mid.X, Height);
                    break;
            }

            // Records the size the brush was built for, which OnPaint compares against.
            gradientSize = new Size(Width, Height);
            if (gradientBrush != null) gradientBrush.Dispose();
            gradientBrush = new LinearGradientBrush(p1, p2, fromColor, toColor);

            if (repaint)
                Invalidate();
        }

        protected override void OnResize(EventArgs e)
        {
            RebuildBrush();
            base.OnResize(e);
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            // Rebuilds without invalidating, because a paint is already under way.
            if (gradientSize.Width != Width || gradientSize.Height != Height)
                RebuildBrush(false);

            e.Graphics.FillRectangle(gradientBrush, 0, 0, Width, Height);
        }
    }
}

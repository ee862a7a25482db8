/*
 * Draws a WinForms progress bar by hand, filling the inner area with a cached linear gradient
 * brush and animating one-unit increments. Raising Value by exactly one records how long the
 * previous step took and starts a 10 ms timer that only repaints. OnPaint then moves the fill
 * toward the next unit over that recorded duration. Any other Value change, a Minimum or Maximum
 * change, or a resize cancels the animation. Changes to the colors, the direction or the size
 * rebuild the brush.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace PlatformTools.Controls
{
    /// <summary>
    /// 从一种颜色渐变到另一种颜色的平滑进度条
    /// </summary>
    public sealed class ExtProgressBar : ProgressBar 
    {
        public enum Direction
        {
            Left,
            Top,
            Right,
            Bottom,
        }

        /// <summary>
        /// Pen width of the outline, also used to inset the gradient fill inside it.
        /// </summary>
        private const int BORDER_WIDTH = 1; 

        private Direction dir;
        private Size gradientSize;
        private Brush gradientBrush;
        private Color fromColor; 
        private Color toColor;

        /// <summary>
        /// Length in milliseconds of the animation for the current step; zero turns interpolation
        /// off in OnPaint.
        /// </summary>
        private long smoothMillsPerStep;
        private readonly Timer smoothTimer;
        private readonly Stopwatch smoothStepTimer;

        public ExtProgressBar()
        {
            toColor   = Color.White; 
            fromColor = Color.Blue; 
            dir       = Direction.Right; 
            gradientSize = new Size(0, 0);

            this.SetStyle(ControlStyles.UserPaint, true);
			this.SetStyle(ControlStyles.DoubleBuffer, true);

            // Ticks only invalidate; OnPaint switches the timer off once the step duration has
            // passed.
            smoothTimer = new Timer { Interval = 10, Enabled = false };
            smoothTimer.Tick += (s, e) => this.Invalidate();
            smoothStepTimer = new Stopwatch();
            SmoothReset();

            RebuildBrush(false);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                smoothTimer.Dispose(); 
            }
            base.Dispose(disposing);
        }

        public Color FromColor
        {
            get { return fromColor; }
            set
            {
                if (value == fromColor) return;
                fromColor = value;
                RebuildBrush();
            }
        }

        public Color ToColor
        {
            get { return toColor; }
            set
            {
                if (value == toColor) return;
                toColor = value;
                RebuildBrush();
            }
        }

        public Direction GradinetKind
        {
            get { return dir; }
            set
            {
                if (value == dir) return;
                dir = value;
                RebuildBrush();
            }
        }

        [Browsable(false)]
        public new int Minimum
        {
            get { return base.Minimum; }
            set
            {
                if (base.Minimum == value) return;
                base.Minimum = value;
                SmoothReset();
            }
        }

        [Browsable(false)]
        public new int Maximum
        {
            get { return base.Maximum; }
            set
            {
                if (base.Maximum == value) return;
                base.Maximum = value;
                SmoothReset();
            }
        }

        [Browsable(false)]
        public new int Value
        {
            get { return base.Value; }
            set
            {
                if (base.Value == value) return;
                // Only a +1 step animates. For example, if 500 ms passed since the previous step
                // or reset, the fill glides forward over 500 ms.
                if (value - base.Value == 1)
                {
                    base.Value = value;
                    // Read before Restart, so this is the time since the previous step or reset.
                    smoothMillsPerStep = smoothStepTimer.ElapsedMilliseconds;
                    smoothTimer.Enabled = true;
                    smoothStepTimer.Restart();
                }
                else
                {
                    base.Value = value;
                    SmoothReset();
                }
            }
        }

        private void SmoothReset()
        {
            // Restarting the stopwatch here makes the next +1 step measure its duration from this
            // moment.
            smoothMillsPerStep = 0;
            smoothTimer.Enabled = false;
            smoothStepTimer.Restart();
        }

        private void RebuildBrush(bool repaint = true)
        {
            // With no area the brush is left as it is; gradientSize then differs from the
            // control's size, so OnPaint retries later.
            if (this.Width <= 0 || this.Height <= 0) return;
            // Points sit on the center line, and the gradient runs from fromColor toward the side
            // the direction names. For example, Right goes from x = 0 to x = Width, and any value
            // not listed falls through to top-to-bottom.
            var startPoint = new Point(this.Width / 2, this.Height / 2);
			Point endPoint;
            switch (dir)
            {
                case Direction.Left:    startPoint = new Point(this.Width, startPoint.Y); endPoint = new Point(0, startPoint.Y); break;
                case Direction.Top:     startPoint = new Point(startPoint.X, this.Height); endPoint = new Point(startPoint.X, 0); break;
                case Direction.Right:   startPoint = new Point(0, startPoint.Y); endPoint = new Point(this.Width, startPoint.Y); break;
                default:                startPoint = new Point(startPoint.X, 0); endPoint = new Point(startPoint.X, this.Height); break;
            }
            // Stored so OnPaint can detect that the control was resized without this method
            // running.
            gradientSize = new Size(this.Width, this.Height);
            if (gradientBrush != null) gradientBrush.Dispose();
            gradientBrush = new LinearGradientBrush(startPoint, endPoint, fromColor, toColor);
            if (repaint) this.Invalidate();
        }

        protected override void OnResize(EventArgs e)
        {
            SmoothReset();
            // Resizing changes the pixel width of one unit, so any running animation is cancelled.
            RebuildBrush();
            base.OnResize(e);
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            int diff = Maximum - Minimum;
            // Rebuilt without Invalidate, because painting is already under way.
            if (gradientSize.Width != this.Width || gradientSize.Height != this.Height) RebuildBrush(false);
            // One pixel smaller than the client area, so the outline drawn with DrawRectangle
            // stays visible.
            var fillRect = new Rectangle(0, 0, this.Width - 1, this.Height - 1);
            double fraction = (double)(Value - Minimum) / diff;

            // Interpolation example: with Minimum 0, Maximum 10 and Value 3, fraction is 0.3, next
            // is 0.4 and step is 0.1. At 250 of 500 ms the fill is drawn at 0.35.
            if (fraction < 1 && smoothMillsPerStep > 0)
            {
                double next = (double)(Value - Minimum + 1) / diff;
                double step = next - fraction;
                long ms = smoothStepTimer.ElapsedMilliseconds;
                // Clamping keeps the extra amount from going past one step while the last ticks
                // arrive late.
                if (ms > smoothMillsPerStep) ms = smoothMillsPerStep;
                fraction += step * ((double)ms / smoothMillsPerStep);
                
                if (ms >= smoothMillsPerStep)
                    smoothTimer.Enabled = false;
            }

            using (var backgroundBrush = new SolidBrush(this.BackColor))
            {
                e.Graphics.FillRectangle(backgroundBrush, fillRect);
            }
            using (Pen pen = new Pen(this.ForeColor, BORDER_WIDTH))
            {
                e.Graphics.DrawRectangle(pen, fillRect);
            }
            // Inset by the border plus a one-pixel gap, so the fill doesn't touch the outline.
            fillRect.Inflate(-(BORDER_WIDTH + 1), -(BORDER_WIDTH + 1));
            // Only the width scales with progress, whatever the gradient direction is.
            fillRect.Width = (int)(fillRect.Width * fraction);
			fillRect.Height += 1;

			e.Graphics.FillRectangle(gradientBrush, fillRect);
        }
    }
}

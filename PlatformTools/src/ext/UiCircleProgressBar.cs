/*
 * Draws a ring-shaped progress indicator into a reusable bitmap, freshly rendered on each PaintOn
 * call or Image read. With MaxValue 0 it is indeterminate: one of six segments is highlighted,
 * chosen from the time since construction, so the highlight moves between repaints. Otherwise an
 * arc from the top covers Value/MaxValue of the circle and, if PrecentFont is set, a percentage is
 * drawn in the middle, its colour changing over the first second. Nothing here repaints by itself;
 * motion appears only when the caller repaints repeatedly.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;

namespace PlatformTools.ext
{
    public class UiCircleProgressBar
    {
        /// <summary>
        /// Milliseconds per rotation step; the setter keeps it at least 10.
        /// </summary>
        private int frameTime;
        private int size;

        /// <summary>
        /// Time the percentage text was first drawn; cleared in indeterminate mode so that the
        /// colour change repeats when progress becomes determinate again.
        /// </summary>
        private DateTime? textTimeOffset;
        private readonly DateTime frameTimeOffset;

        private Bitmap backBuffer;
        /// <summary>
        /// X holds Value and Y holds MaxValue; the setters keep X no greater than Y.
        /// </summary>
        private Point progress;

        public UiCircleProgressBar()
        {
            size = 24;
            frameTime = 10; // максимально 100 кадров в секунду
            progress = new Point(0, 100);
            frameTimeOffset = DateTime.Now;

            BackgroundColor = Color.White;
            ForeColor = Color.LawnGreen;
            BackColor = Color.Silver;
        }

        private void Render()
        {
            int steps = 6;//количество сегментов
            int stepAngle = 360 / steps;
            // At the default size 24 this gives a ring width of 4 and an outer margin of 1.
            int borderWidth = size / 6;//ширина рамки
            int border = Math.Max(1, size / 24); //отступ самой рамки

            // The bitmap is reused and only recreated when Size has changed.
            if (backBuffer == null || backBuffer.Width != size || backBuffer.Height != size) backBuffer = new Bitmap(size, size);

            int angleShift = (int)DateTime.Now.Subtract(frameTimeOffset).TotalMilliseconds / frameTime % 360 * 4;//расчитываем угол поворота часовой стрелки

            // MaxValue is never negative, so 0 selects this mode and also keeps the divisions
            // below from dividing by zero.
            bool indeterminate = progress.Y <= 0;

            using (var g = Graphics.FromImage(backBuffer))
            {
                SolidBrush outerBrush = new SolidBrush(BackColor);
                SolidBrush innerBrush = new SolidBrush(BackgroundColor);

                g.Clear(BackgroundColor);
                g.SmoothingMode = SmoothingMode.HighQuality;//less contrast for the contour of the circle

                // The inner fill in the background colour leaves a ring borderWidth wide.
                g.FillEllipse(outerBrush, border, border, size - border * 2 - 1, size - border * 2 - 1);//внешний круг
                g.FillEllipse(innerBrush, border + borderWidth, border + borderWidth, size - (border + borderWidth) * 2 - 1, size - (border + borderWidth) * 2 - 1);//внутренний круг

                int startAngle;
                int sweepAngle;
                if (indeterminate)
                {
                    // Snapping to a multiple of 60° makes the highlight jump a whole segment at a
                    // time.
                    startAngle = angleShift / stepAngle * stepAngle;
                    sweepAngle = stepAngle;
                    textTimeOffset = null;
                }
                else
                {
                    // In GDI+ angles 0° points right and grows clockwise, so -90° starts the arc
                    // at the top.
                    startAngle = -90;
                    // Example: Value 25 of 200 gives 45°; long keeps a large Value from overflowing.
                    sweepAngle = (int)((long)progress.X * 360 / progress.Y);

                    if (PrecentFont != null)
                    {
                        if (textTimeOffset == null) textTimeOffset = DateTime.Now;
                        int textTimeout = (int)DateTime.Now.Subtract((DateTime)textTimeOffset).TotalMilliseconds;
                        // For the first 1000 ms GraphicHelper.ShiftColor gets a step from 0 to 99,
                        // e.g. 500 ms gives 50; after that the ring's outer brush is used.
                        SolidBrush textBrush = textTimeout < 1000 ? new SolidBrush(GraphicHelper.ShiftColor(BackgroundColor, BackColor, textTimeout * 100 / 1000)) : outerBrush;
                        // Integer division truncates: 25 of 200 shows 12%.
                        string text = string.Format("{0}%", (long)progress.X * 100 / progress.Y);
                        SizeF textSize = g.MeasureString(text, PrecentFont);
                        g.DrawString(text, PrecentFont, textBrush, size / 2 - textSize.Width / 2, size / 2 - textSize.Height / 2);
                    }
                }

                //рисуем вращающуюся часть
                g.DrawArc(new Pen(new SolidBrush(ForeColor), borderWidth + border * 2), new Rectangle(border + borderWidth / 2, border + borderWidth / 2, size - (border + borderWidth / 2) * 2 - 1, size - (border + borderWidth / 2) * 2 - 1), startAngle, sweepAngle);

                //рисуем разделительные линии рамки
                if (indeterminate)
                {
                    // Background-coloured spokes every 60° cut the ring into the six segments.
                    Pen linePen = new Pen(innerBrush, border);
                    Point center = new Point(size / 2, size / 2);
                    for (int i = 0; i < steps; i++)
                        g.DrawLine(linePen, center.X, center.Y,
                            (float)(center.X + Math.Cos(i * stepAngle * Math.PI / 180) * size / 2),
                            (float)(center.Y + Math.Sin(i * stepAngle * Math.PI / 180) * size / 2));
                }
            }
        }

        public void PaintOn(Graphics g, Point location) { PaintOn(g, location.X, location.Y); }

        public void PaintOn(Graphics g, int x, int y)
        {
            Render();
            // Draws at the given position without scaling.
            g.DrawImage(backBuffer, x, y);
        }

        public int Size
        {
            get { return size; }
            set { size = Math.Max(1, value); }
        }

        public int FrameTime
        {
            get { return frameTime; }
            set { frameTime = Math.Max(10, value); }
        }

        public int MaxValue
        {
            get { return progress.Y; }
            set
            {
                // Shrinking MaxValue pulls Value down with it.
                progress.Y = Math.Max(0, value);
                if (progress.X > progress.Y) progress.X = progress.Y;
            }
        }

        public int Value
        {
            get { return progress.X; }
            // Capped only from above, by MaxValue.
            set { progress.X = Math.Min(value, progress.Y); }
        }

        public Color BackgroundColor { get; set; }

        public Color BackColor { get; set; }

        public Color ForeColor { get; set; }

        /// <summary>
        /// Returns the same bitmap instance, which the next render overwrites.
        /// </summary>
        public Bitmap Image { get { Render(); return backBuffer; } }

        public Font PrecentFont { get; set; }

    }
}

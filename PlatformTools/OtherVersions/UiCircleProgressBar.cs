using System;
using System.Drawing;
using System.Drawing.Drawing2D;

namespace PlatformTools
{
    /// <summary>
    /// Provides the tools for paiting the circle progress links
    /// </summary>
    public class UiCircleProgressBar
    {
        #region Constructors and Destructors

        /// <summary>
        /// Constructs the circle progress bar control
        /// </summary>
        public UiCircleProgressBar()
        {
            size = 24;
            frameTime = 10;
            progress = new Point(0, 100);
            frameTimeOffset = DateTime.Now;

            this.BackgroundColor = Color.White;
            this.ForeColor = Color.LawnGreen;
            this.BackColor = Color.Silver;
        }
        #endregion

        #region Fields
        private int frameTime;
        private int size;

        private DateTime frameTimeOffset;
        private DateTime? textTimeOffset = null;

        private Bitmap backBuffer;
        private Point progress;
        private Color backgroundColor;
        private Color backColor;
        private Color foreColor;
        private Font precentFont;
        #endregion

        #region Methods and Operators
        private void Render()
        {
            
            var steps = 6; //The count of circles in the control;
            var step = 360 / steps; //degrees step per circle

            var ringWidth = size / 6;//ring width for circles
            var borderWidth = Math.Max(1, size / 24); //border with of images (if maxValue is setted) or background circle border(if progression is set)
            
            //creating the back buffer
            if (backBuffer == null || backBuffer.Width != size || backBuffer.Height != size) backBuffer = new Bitmap(size, size);

            //evaluating the current frame count offset
            var frame = (int)DateTime.Now.Subtract(frameTimeOffset).TotalMilliseconds / frameTime % 360 * 4;
            var indeterminate = this.progress.Y <= 0;

            using (var g = Graphics.FromImage(backBuffer))
            {
                var brushBorder = new SolidBrush(backColor);
                var brushBackground = new SolidBrush(backgroundColor);
                g.Clear(backgroundColor);

                g.SmoothingMode = SmoothingMode.HighQuality;

                g.FillEllipse(brushBorder, borderWidth, borderWidth, size - borderWidth * 2 - 1, size - borderWidth * 2 - 1);
                g.FillEllipse(brushBackground, borderWidth + ringWidth, borderWidth + ringWidth, size - (borderWidth + ringWidth) * 2 - 1, size - (borderWidth + ringWidth) * 2 - 1);
                
                //calculating the arc's start and sweep angles on the control
                var start = 0;
                var sweep = 0;

                if (indeterminate)
                {
                    start = frame / step * step;
                    sweep = step;
                    textTimeOffset = null;
                }
                else
                {
                    start = -90;
                    sweep = (int)(this.progress.X * 360d / this.progress.Y);

                    if (this.PrecentFont != null)
                    {
                        if (textTimeOffset == null) textTimeOffset = DateTime.Now;
                        var time = (int)DateTime.Now.Subtract(textTimeOffset.Value).TotalMilliseconds;

                        var percentBrush = brushBorder;
                        if (time < 1000) percentBrush = new SolidBrush(GraphicHelper.ShiftColor(backgroundColor, backColor, time * 100 / 1000));

                        var text = string.Format("{0}%", (long)this.progress.X * 100 / this.progress.Y);
                        var textSize = g.MeasureString(text, this.PrecentFont);
                        g.DrawString(text, this.PrecentFont, percentBrush, this.size / 2 - textSize.Width / 2, this.size / 2 - textSize.Height / 2);
                    }
                }
                g.DrawArc(new Pen(new SolidBrush(foreColor), Convert.ToSingle(ringWidth + borderWidth * 2)), new Rectangle(borderWidth + ringWidth / 2, borderWidth + ringWidth / 2, size - (borderWidth + ringWidth / 2) * 2 - 1, size - (borderWidth + ringWidth / 2) * 2 - 1), start, sweep);

                if (indeterminate)
                {
                    var linePen = new Pen(brushBackground, borderWidth);
                    var center = new Point(size / 2, size / 2);
                    for (int i = 0; i < steps; i++) g.DrawLine(linePen, center.X, center.Y,
                        Convert.ToSingle(center.X + Math.Cos(i * step * Math.PI / 180) * size / 2),
                        Convert.ToSingle(center.Y + Math.Sin(i * step * Math.PI / 180) * size / 2));
                }
            }
        }
        /// <summary>
        /// Paints the control on the specified graphics
        /// </summary>
        /// <param name="g">Graphics</param>
        /// <param name="location">Location of the top-left corner of the control</param>
        public void PaintOn(Graphics g, Point location)
        {
            PaintOn(g, location.X, location.Y);
        }
        /// <summary>
        /// Paints the control on the specified coardinates the graphics
        /// </summary>
        /// <param name="g">Graphics</param>
        /// <param name="x">X coardinate of the top-left corner of the control</param>
        /// <param name="y">Y coardinate of the top-left corner of the control</param>
        public void PaintOn(Graphics g, int x, int y)
        {
            Render();
            g.DrawImage(backBuffer, x, y);
        }
        #endregion

        #region Properties and Indexers

        /// <summary>
        /// Gets or sets the control size
        /// </summary>
        public int Size
        {
            get
            {
                return size;
            }
            set
            {
                size = Math.Max(1, value);
            }
        }
        /// <summary>
        /// Gets or sets the speed of control animation
        /// </summary>
        public int FrameTime
        {
            get
            {
                return frameTime;
            }
            set
            {
                frameTime = Math.Max(10, value);
            }
        }
        /// <summary>
        /// Gets or sets the max value of the control progress
        /// </summary>
        public int MaxValue
        {
            get
            {
                return progress.Y;
            }
            set
            {
                progress.Y = Math.Max(0, value);
                if (progress.X > progress.Y) progress.X = progress.Y;
            }
        }
        /// <summary>
        /// Gets or sets the progress value
        /// </summary>
        public int Value
        {
            get
            {
                return progress.X;
            }
            set
            {
                progress.X = Math.Min(value, progress.Y);
            }
        }
        /// <summary>
        /// Gets or sets the background color
        /// </summary>
        public Color BackgroundColor { get => backgroundColor; set => backgroundColor = value; }
        /// <summary>
        /// Gets or sets the border color
        /// </summary>
        public Color BackColor { get => backColor; set => backColor = value; }
        /// <summary>
        /// Gets or sets te progress color
        /// </summary>
        public Color ForeColor { get => foreColor; set => foreColor = value; }
        /// <summary>
        /// Gets a control bitmap
        /// </summary>
        public Bitmap Image
        {
            get
            {
                Render();
                return backBuffer;
            }
        }
        /// <summary>
        /// Gets or sets te progress points font of control
        /// </summary>
        public Font PrecentFont { get => precentFont; set => precentFont = value; }
        #endregion
    }
}

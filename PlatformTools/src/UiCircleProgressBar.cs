/*
 * Draws a ring progress indicator into a reused bitmap each time PaintOn or Image is used. With
 * MaxValue above 0 it draws an arc from the top covering Value/MaxValue, plus percent text when
 * PrecentFont is set. With MaxValue 0 it draws one sixth of the ring that moves with the time
 * since construction, cut by six spokes in the background color.
 */
using System;
using System.Linq;
using System.Drawing;
using System.Drawing.Drawing2D;

namespace PlatformTools
{
	public class UiCircleProgressBar
	{
		private int frameTime;
		private int size;
		private DateTime? textTimeOffset;
		private readonly DateTime frameTimeOffset;

		public UiCircleProgressBar()
		{
			size = 24;

			frameTime = 10;
			progress = new Point(0, 100);

			frameTimeOffset = DateTime.Now;

			BackgroundColor = Color.White;
			ForeColor = Color.LawnGreen;
			BackColor = Color.Silver;
		}

		private void Render()
		{
			var spokes = 6;
			var spokeAngle = 360 / spokes;
			// At the default size 24, lineWidth is 1 and ringWidth 4, so the BackColor ring lies
			// between insets 1 and 5, and the arc pen, 6 wide and centred at inset 3, covers
			// insets 0 to 6.
			var lineWidth = Math.Max(1, size / 24);
			var ringWidth = size / 6;

			if (backBuffer == null || backBuffer.Width != size || backBuffer.Height != size)
				backBuffer = new Bitmap(size, size);

			var offset = DateTime.Now.Subtract(frameTimeOffset);
			// The cast applies before dividing; at frameTime 10, 250 ms gives 25 % 360 * 4 = 100,
			// which the indeterminate start snaps down to 60, so the segment jumps 60 degrees
			// every 150 ms.
			int angleShift = (int)offset.TotalMilliseconds / frameTime % 360 * 4;

			var indeterminate = progress.Y <= 0;

			using (var g = Graphics.FromImage(backBuffer))
			{
				var backBrush = new SolidBrush(BackColor);
				var bgBrush = new SolidBrush(BackgroundColor);

				g.Clear(BackgroundColor);
				g.SmoothingMode = SmoothingMode.HighQuality;
				g.FillEllipse(backBrush, lineWidth, lineWidth, size - lineWidth * 2 - 1, size - lineWidth * 2 - 1);
				g.FillEllipse(bgBrush, lineWidth + ringWidth, lineWidth + ringWidth, size - (lineWidth + ringWidth) * 2 - 1, size - (lineWidth + ringWidth) * 2 - 1);

				int startAngle = 0;
				int sweepAngle = 0;

				if (indeterminate)
				{
					startAngle = angleShift / spokeAngle * spokeAngle;
					sweepAngle = spokeAngle;

					// Reset so that the text timing starts over when the bar becomes determinate
					// again.
					textTimeOffset = null;
				}
				else
				{
					// GDI+ measures angles clockwise from 3 o'clock, so -90 starts at the top.
					// Value 25 of 100 sweeps 90 degrees; long keeps a large Value from overflowing.
					startAngle = -90;
					sweepAngle = (int)((long)progress.X * 360 / progress.Y);

					if (PrecentFont != null)
					{
						if (!textTimeOffset.HasValue)
							textTimeOffset = DateTime.Now;

						var elapsed = (int)(DateTime.Now.Subtract(textTimeOffset.Value).TotalMilliseconds);

						var brush = backBrush;
						// For the first second the brush comes from ShiftColor with
						// elapsed*100/1000, e.g. 50 at 500 ms; after that the text uses BackColor.
						if (elapsed < 1000)
							brush = new SolidBrush(GraphicHelper.ShiftColor(BackgroundColor, BackColor, elapsed * 100 / 1000));

						// Whole percent, rounded down: 37 of 50 gives 74%.
						var text = string.Format("{0}%", ((long)progress.X * 100 / progress.Y));
						var dimens = g.MeasureString(text, PrecentFont);
						g.DrawString(text, PrecentFont, brush, size / 2 - dimens.Width / 2, size / 2 - dimens.Height / 2);
					}
				}

				// ring
				g.DrawArc(
					new Pen(new SolidBrush(ForeColor), ringWidth + lineWidth * 2)
					, new Rectangle(lineWidth + ringWidth / 2, lineWidth + ringWidth / 2, size - (lineWidth + ringWidth / 2) * 2 - 1, size - (lineWidth + ringWidth / 2) * 2 - 1)
					, startAngle
					, sweepAngle
				);

				if (indeterminate)
				{
					// knife
					var knife = new Pen(bgBrush, lineWidth);
					var center = new Point(size / 2, size / 2);

					for (var i = 0; i < spokes; i++)
						g.DrawLine(knife, center.X, center.Y, (float)(center.X + Math.Cos(i * spokeAngle * Math.PI / 180) * size / 2), (float)(center.Y + Math.Sin(i * spokeAngle * Math.PI / 180) * size / 2));
				}
			}
		}

		public void PaintOn(Graphics g, Point location)
		{
			PaintOn(g, location.X, location.Y);
		}

		public void PaintOn(Graphics g, int x, int y)
		{
			Render();
			g.DrawImage(backBuffer, x, y);
		}

		private Bitmap backBuffer;
		private Point progress;

		public int Size
		{
			get { return size; }
			set
			{
				size = Math.Max(1, value);
			}
		}

		public int FrameTime
		{
			get { return frameTime; }
			set
			{
				// At least 10 ms, which also keeps the division by frameTime in Render away from
				// zero.
				frameTime = Math.Max(10, value);
			}
		}

		public int MaxValue
		{
			get { return progress.Y; }
			set
			{
				progress.Y = Math.Max(0, value);
				if (progress.X > progress.Y)
					progress.X = progress.Y;
			}
		}

		public int Value
		{
			get { return progress.X; }
			set
			{
				// Capped at MaxValue only, so set MaxValue first: with MaxValue 0, setting 40
				// stores 0.
				progress.X = Math.Min(value, progress.Y);
			}
		}

		public Color BackgroundColor { get; set; }

		public Color BackColor { get; set; }

		public Color ForeColor { get; set; }

		public Bitmap Image
		{
			get
			{
				Render();
				// The returned bitmap is the buffer the next Render draws over, unless Size has
				// changed.
				return backBuffer;
			}
		}

		public Font PrecentFont { get; set; }
	}
}

/*
 * Plays a sweep animation and opens a web address when clicked. Entering the grid parks the blink
 * element one control width off the left edge, shows it, and starts a 20 ms dispatcher timer. Each
 * tick slides it right until it passes the right edge, which stops the timer.
 */
using System;
using System.Diagnostics;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;

namespace PlatformTools.Wpf.Controls
{
    /// <summary>
    /// Interaction logic for StatusLogo.xaml
    /// </summary>
    public sealed partial class StatusLogo : UserControl
    {
        private readonly DispatcherTimer timer;

        public StatusLogo()
        {
            InitializeComponent();

            timer = new DispatcherTimer {Interval = TimeSpan.FromMilliseconds(20)};
            timer.Tick += (s, e) =>
                {
                    var left = Canvas.GetLeft(blink);
                    // Steps 10 px while left of -2, then 4 px. For example, with width 100 the
                    // element goes -100, -90 … -10, 0, then 4, 8 ….
                    left += left < -2 ? 10 : 4;

                    if (left > ActualWidth)
                        timer.IsEnabled = false;

                    Canvas.SetLeft(blink, left);
                };
        }

        private void Grid_MouseEnter(object sender, MouseEventArgs e)
        {
            // Re-entering restarts the sweep from the left, even mid-animation.
            Canvas.SetLeft(blink, -ActualWidth);
            blink.Visibility = System.Windows.Visibility.Visible;
            timer.IsEnabled = true;
        }

        private void Grid_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            Process.Start("http://www.company.example/");
        }
    }
}

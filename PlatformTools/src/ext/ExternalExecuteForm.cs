/*
 * Runs a given external process while showing a small progress dialog with the program path and
 * the elapsed time. The constructor sets the process to run hidden without the shell and builds a
 * low-priority background worker, but nothing starts until the Shown handler starts the one-second
 * timer and the worker. The worker closes the form through Invoke, setting the OK result only on
 * exit code 0; otherwise the result stays Abort, as set in the constructor. Closing without OK
 * aborts the worker from a separate thread.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;

namespace PlatformTools.ext 
{
    public partial class ExternalExecuteForm : Form
    {
        private readonly Thread worker;
        private readonly DateTime startTime;

        public ExternalExecuteForm(Process process)
        {
            if (process == null) throw new ArgumentNullException("process");

            InitializeComponent();

            // Taken at construction rather than at Shown, so the elapsed time also counts any
            // delay before the form appears.
            this.startTime = DateTime.Now;
            // The space left for the path is the panel width minus the prefix label's auto-sized
            // width and left offset, minus a 2 px margin; with the designer sizes that is 308 - 37
            // - 33 - 2 = 236 px.
            this.pathLabel.Text = string.Format("Путь: {0}",
                GetCompactedString(process.StartInfo.FileName, pathLabel.Font, carrierPanel.Width - pathLabel.Width - pathLabel.Left - 2));
            // CreateNoWindow only takes effect when UseShellExecute is false.
            process.StartInfo.UseShellExecute = false;
            process.StartInfo.CreateNoWindow = true;
            process.EnableRaisingEvents = true;
            process.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;

            this.worker = new Thread(() =>
            {
                try
                {
                    process.Start();
                }
                catch (System.ComponentModel.Win32Exception)
                {
                    // A program that cannot be started closes the dialog with Abort.
                    this.Invoke(new Action(this.Close));
                    return;
                }
                try
                {
                    process.WaitForExit();
                }
                finally
                {
                    // Refresh makes HasExited reflect the current state; if the wait was
                    // interrupted while the process still runs, it is killed rather than reported.
                    process.Refresh();
                    if (!process.HasExited)
                        process.Kill();
                    else
                        this.Invoke(new Action(() =>
                            {
                                // A nonzero exit code leaves the DialogResult at Abort.
                                if (process.ExitCode == 0)
                                    this.DialogResult = DialogResult.OK;
                                this.Close();
                            }));
                }
            });          
            this.worker.IsBackground = true;
            this.worker.Priority = ThreadPriority.Lowest;
            // Start failure, cancel and nonzero exit all end with this default result.
            this.DialogResult = DialogResult.Abort;
        }

        public static string GetCompactedString(string stringToCompact, Font font, int maxWidth)
        {
            // ModifyString lets MeasureText write the ellipsized path into the string it measures,
            // so a copy is worked on instead of the caller's string.
            var result = string.Copy(stringToCompact);
            var measureSize = new Size(maxWidth, 0);
            var flags = TextFormatFlags.ModifyString | TextFormatFlags.PathEllipsis;
            TextRenderer.MeasureText(result, font, measureSize, flags);
            return result;
        }

        private void cancelButton_Click(object sender, EventArgs e)
        {
            Close();
        }

        private void ExternalExecuteForm_Shown(object sender, EventArgs e)
        {
            // One immediate tick fills the label before the first 1000 ms interval ends.
            this.refreshTimeTimer_Tick(this.refreshTimeTimer, EventArgs.Empty);
            this.refreshTimeTimer.Enabled = true;
            this.worker.Start();
        }

        private void ExternalExecuteForm_FormClosed(object sender, FormClosedEventArgs e)
        {
            this.refreshTimeTimer.Enabled = false;
            // If the abort interrupts the wait, the worker's finally block kills the process that
            // is still running.
            if (this.DialogResult != DialogResult.OK)
                new Thread(() => { this.worker.Abort(); }).Start();
        }

        private void refreshTimeTimer_Tick(object sender, EventArgs e)
        {
            var t = DateTime.Now.Subtract(this.startTime);
            // Only the Hours component is shown, so whole days drop out; 3725 s shows as 01:02:05.
            this.timeLabel.Text = string.Format("Прошло времени: {0}", string.Format("{0:D2}:{1:D2}:{2:D2}", t.Hours, t.Minutes, t.Seconds));
        }
    }
}

/*
 * Starts a small WinForms demo that reads settings from an XML file named on the command line. It
 * shows a log tab and a marker model editor tab, and reports whether an external database is set
 * up. It can close itself after a delay, and on exit it writes the window title back to the
 * settings.
 */
using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using Obbelix.Lite;
using PlatformTools.ext;

namespace PlatformTools.Example
{
    /// <summary>
    /// The arguments the example takes: settings=FILE, closeAfter=MS.
    /// </summary>
    internal sealed class ExampleArgs : BelriniaStartArgs
    {
        public ExampleArgs(string[] args) : base(args) { }

        /// <summary>
        /// A settings argument given on the command line wins; otherwise the program uses
        /// settings.xml next to the executable.
        /// </summary>
        public string SettingsFile { get { return this["settings"] ?? Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "settings.xml"); } }

        public int? CloseAfter { get { return SafeGetInt("closeAfter"); } }
    }

    internal static class Program
    {
        [STAThread]
        private static void Main(string[] args)
        {
            new BelriniaApplication(BelriniaApplication.NATIVES_DEFAULT);
            var startArgs = new ExampleArgs(args);
            var settings = new XmlSettings(true, startArgs.SettingsFile);

            var form = new Form { Text = settings.GetKeyString("window:title", "PlatformTools"), Width = 800, Height = 500 };
            // The tab strip draws its buttons from the program's images.
            var images = new ImageList();
            // These keys must be spelled as listed; each one gets a blank 16x16 bitmap.
            foreach (var key in new[] { "page_close_normal", "page_close_hovered", "page_close_pressed", "page_add_normal", "page_add_hovered" })
                images.Images.Add(key, new Bitmap(16, 16));
            var tabs = new PlatformTools.ExtTabControl { Dock = DockStyle.Fill, Images = images };
            var log = new PlatformTools.ExtRichTextBox();
            tabs.AddTab(log, "Журнал");
            tabs.AddTab(new MarkerModelEditor { Model = new MarkerModel() }, "Модель промерщика");
            tabs.SelectedIndex = 0;
            var status = new StatusStrip();
            var logo = new ToolStripStatusLabel();
            status.Items.Add(logo);
            // Order matters for docking: the status strip, added last, is laid out first at the
            // bottom, and the filled tab control takes the space left over.
            form.Controls.Add(tabs);
            form.Controls.Add(status);

            // The logo helper lives for the whole message loop and is disposed only after the form
            // closes.
            using (new ActiveStatusLogo(logo))
            {
                LiteSharedTools.DatabaseState state;
                var database = LiteSharedTools.GetExternalDatabaseParams(settings, out state);
                log.AppendText("Настройки: " + startArgs.SettingsFile, Color.Gray);
                log.AppendText(database == null ? "Внешняя БД не задана" : "Внешняя БД: " + database.Host, Color.DarkBlue);
                if (startArgs.CloseAfter.HasValue)
                    UiBackgroundProcess.DelayExecute(form, form.Close, startArgs.CloseAfter.Value);
                Application.Run(form);
            }

            // This runs after Application.Run returns, so the title of the closed form is saved
            // every time, even when it has not changed.
            settings.SetKeyValue("window:title", form.Text);
            settings.Save();
        }
    }
}

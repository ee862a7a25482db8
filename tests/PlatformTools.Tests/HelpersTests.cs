/*
 * Tests static helpers in PlatformTools and, where one exists, their ext twin against the same
 * expectations. They cover Russian plural endings, byte sizes in Russian units, a date-stamped
 * file name, small string utilities, and enum reading through attributes and flags. They also
 * cover a delegate-based comparer, recursive copy and search of files, and WinForms helpers that
 * name the program after the main form and share fill weights between grid columns.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Xunit;

namespace PlatformTools.Tests
{
    public class HelpersTests
    {
        [Flags]
        private enum Rights
        {
            [Description("Чтение")] Read = 1,
            [DefaultValue("W"), Description("Запись")] Write = 2,
            [DefaultValue(" ")] Delete = 4,
        }

        [Fact]
        public void StringHelpersPickRussianEndingsAndTrafficUnits()
        {
            var forms = new[] { "альбом", "альбома", "альбомов" };
            var culture = Thread.CurrentThread.CurrentCulture;
            // The invariant culture makes the decimal separator '.', so "1.50 кБ" matches on any
            // machine; the finally block restores the thread's culture.
            Thread.CurrentThread.CurrentCulture = CultureInfo.InvariantCulture;
            try
            {
                foreach (var pair in new[] {
                    new Func<int, string[], string>(StringHelper.GetNumEnding),
                    ext.StringHelper.GetNumEnding })
                {
                    // Worked cases: 1 and 21 take the first form and 4 and 1002 the second; 5
                    // takes the third, and so do 11 and 111, because 11 to 14 take it whatever the
                    // last digit.
                    Assert.Equal(new[] { "альбом", "альбома", "альбомов", "альбомов", "альбом", "альбомов", "альбома" },
                        new[] { 1, 4, 5, 11, 21, 111, 1002 }.Select(n => pair(n, forms)));
                }
                foreach (var traffic in new[] { new Func<int, string>(StringHelper.ToTrafficString), ext.StringHelper.ToTrafficString })
                    Assert.Equal(new[] { "1023 Б", "1.50 кБ", "2.00 мБ" }, new[] { 1023, 1536, 2 * 1024 * 1024 }.Select(traffic));
            }
            finally
            {
                Thread.CurrentThread.CurrentCulture = culture;
            }

            var now = DateTime.Now;
            // The expected name is day.month.two-digit-year with no zero padding, built from the
            // clock just as the helper does.
            Assert.Equal(string.Format("log_{0}.{1}.{2}", now.Day, now.Month, now.Year - 2000), "log".GetMagicFileName());
            Assert.Equal("hELLO", "HELLO".LowerFirstChar());
            Assert.Equal("hELLO", ext.StringHelper.LowerFirstChar("HELLO"));
            Assert.Equal("00000042", StringHelper.NetworkAddressToString(42));
            Assert.Equal("no", ext.StringHelper.ConditionToString(false));
            var text = StringHelper.ExceptionToString(new InvalidOperationException("outer", new ArgumentException("inner")));
            // The outer message must come first, then the "Inner:" marker, then the inner
            // exception's type name.
            Assert.True(text.IndexOf("outer") < text.IndexOf("Inner:") && text.IndexOf("Inner:") < text.IndexOf("ArgumentException"));
            Assert.Throws<ArgumentNullException>(() => ext.StringHelper.ExceptionToString(null));
        }

        [Fact]
        public void EnumHelperReadsNamesAttributesAndFlags()
        {
            Assert.Equal("Чтение", EnumHelper<Rights>.FriendlyName(Rights.Read));
            Assert.Equal("W", EnumHelper<Rights>.DefaultName(Rights.Write));
            // A whitespace DefaultValue counts as absent, so DefaultName falls back to the member
            // name.
            Assert.Equal("Delete", EnumHelper<Rights>.DefaultName(Rights.Delete));
            Assert.True(EnumHelper<Rights>.HasAttribute<DefaultValueAttribute>(Rights.Delete));
            Assert.False(EnumHelper<Rights>.HasAttribute<DefaultValueAttribute>(Rights.Read));
            Assert.True(EnumHelper<Rights>.CheckFlag(Rights.Read | Rights.Delete, Rights.Delete));
            // CheckFlag is true only when every bit of the second value is set: Read alone lacks
            // Write.
            Assert.False(EnumHelper<Rights>.CheckFlag(Rights.Read, Rights.Read | Rights.Write));
            // Values come back in declaration order.
            Assert.Equal(new[] { Rights.Read, Rights.Write, Rights.Delete }, EnumHelper<Rights>.Values());
        }

        [Fact]
        public void ComparerAndFileSystemHelpers()
        {
            var list = new List<string> { "ccc", "a", "bb" };
            // DefaultComparer lets a Comparison delegate serve as an IComparer, here sorting by
            // length.
            list.Sort(new DefaultComparer<string>((x, y) => x.Length.CompareTo(y.Length)));
            Assert.Equal(new[] { "a", "bb", "ccc" }, list);

            var root = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N")));
            try
            {
                var source = root.CreateSubdirectory("source");
                File.WriteAllText(Path.Combine(source.FullName, "a.txt"), "a");
                File.WriteAllText(Path.Combine(source.CreateSubdirectory("sub").FullName, "b.txt"), "b");
                File.WriteAllText(Path.Combine(source.FullName, "c.log"), "c");
                // The copy takes the whole tree, subfolder and .log file included, and creates the
                // target folder.
                FileSystemHelper.CopyFiles(source.FullName, Path.Combine(root.FullName, "copy"));

                var found = new List<FileInfo>();
                // FindInDir searches recursively and appends to the given list, files of a folder
                // before those of its subfolders, so a.txt precedes b.txt.
                FileSystemHelper.FindInDir(new DirectoryInfo(Path.Combine(root.FullName, "copy")), "*.txt", found);
                Assert.Equal(new[] { "a.txt", "b.txt" }, found.Select(f => f.Name));
                Assert.Equal("b", File.ReadAllText(found[1].FullName));
                // A second copy onto the existing target throws IOException instead of
                // overwriting.
                Assert.Throws<IOException>(() => FileSystemHelper.CopyFiles(source.FullName, Path.Combine(root.FullName, "copy")));
            }
            finally
            {
                root.Delete(true);
            }
        }

        [Fact]
        public void GuiHelperNamesTheProgramAndWeighsGridColumns()
        {
            // Before any form is shown there is no main form, and the program name falls back to
            // ProductName.
            Assert.Null(GuiHelper.MainForm);
            Assert.Equal(GuiHelper.ProductName, GuiHelper.DefaultProgramName);
            using (var form = new Form { Text = "Main", Width = 600 })
            {
                var grid = new DataGridView { Width = 500, AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill };
                var name = new DataGridViewTextBoxColumn();
                var size = new DataGridViewTextBoxColumn();
                grid.Columns.AddRange(name, size);
                form.Controls.Add(grid);
                form.Show();
                // Once shown, the form becomes MainForm and its Text becomes the program name.
                Assert.Same(form, GuiHelper.MainForm);
                Assert.Equal("Main", GuiHelper.DefaultProgramName);

                GuiHelper.RecalculateDataGridViewColumnWidth(name, size, 100);
                // Given a total of 100, the size column is expected to get 20 and the name column
                // the remaining 80.
                Assert.Equal(20f, size.FillWeight);
                Assert.Equal(80f, name.FillWeight);
                // Only required not to throw on a live grid.
                GuiHelper.EnableDoubleBuffered(grid);
            }
        }
    }
}

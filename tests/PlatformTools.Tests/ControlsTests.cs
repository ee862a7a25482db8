/*
 * Exercises the library's WinForms controls, many of them in two variants (one from
 * PlatformTools.Controls and one from the ext namespace), by hosting each in a shown form and then
 * checking its state, its painted pixels or its reaction to window messages. Shared helpers drive
 * the controls without real input: Host docks a control in a visible form, Click calls the
 * protected mouse handlers by reflection, Snapshot and Colored read back what was painted, and
 * SysCommand hands a form a system-menu message. Where two variants share no common type, dynamic
 * access or reflection reaches the members they both declare. Animated controls are checked
 * through TestHost.PumpUntil with a time limit rather than with fixed sleeps.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;
using PlatformTools.Controls;
using Xunit;

namespace PlatformTools.Tests
{
    public class ControlsTests
    {
        private static Bitmap Snapshot(Control control)
        {
            // The bitmap matches the control's current size, so a snapshot taken after a resize
            // covers the new area.
            var bitmap = new Bitmap(control.Width, control.Height);
            control.DrawToBitmap(bitmap, new Rectangle(Point.Empty, control.Size));
            return bitmap;
        }

        private static Form Host(Control control, int width = 500, int height = 300)
        {
            // The control fills the form, so its size follows the width and height given here; the
            // caller disposes the returned form, which also disposes the hosted control.
            var form = new Form { Width = width, Height = height };
            control.Dock = DockStyle.Fill;
            form.Controls.Add(control);
            form.Show();
            return form;
        }

        private static void Mouse(Control control, string handler, int x, int y)
        {
            // The protected On* handler is invoked directly, so the control's own mouse logic runs
            // synchronously with no window message or real cursor involved; the event always
            // reports a single left-button click at (x, y).
            typeof(Control).GetMethod(handler, BindingFlags.Instance | BindingFlags.NonPublic)
                .Invoke(control, new object[] { new MouseEventArgs(MouseButtons.Left, 1, x, y, 0) });
        }

        private static void Click(Control control, Point at)
        {
            // The move comes first so the control has seen the pointer at the spot before the
            // press and release, as with a real click.
            Mouse(control, "OnMouseMove", at.X, at.Y);
            Mouse(control, "OnMouseDown", at.X, at.Y);
            Mouse(control, "OnMouseUp", at.X, at.Y);
        }

        private static ImageList TabImages()
        {
            // Blank 16×16 bitmaps under these keys, so the tab tests depend only on the keys and
            // image size, not on what the pictures show.
            var images = new ImageList { ImageSize = new Size(16, 16) };
            foreach (var key in new[] { "page_close_hovered", "page_close_normal", "page_close_pressed", "page_add_hovered", "page_add_normal" })
                images.Images.Add(key, new Bitmap(16, 16));
            return images;
        }

        private static Point Center(ExtTabControl.TabObject item)
        {
            // Location gives the item's origin on the strip while Bounds supplies only its size;
            // for an item at (100, 4) sized 80×20 the click lands at (140, 14).
            return new Point(item.Location.X + item.Bounds.Width / 2, item.Location.Y + item.Bounds.Height / 2);
        }

        [Fact]
        public void TabControlClosesAndAppendsTabsFromItsStrip()
        {
            var control = new ExtTabControl { Images = TabImages() };
            using (Host(control))
            {
                control.NewPageButton.State = ExtTabControl.TabObjectState.Normal;
                // TabCount is read when the button is clicked, so after the close below leaves two
                // tabs the new one is named "new 2".
                control.NewPageButton.OnClick += (s, e) => control.AddTab(new Label(), "new " + control.TabCount);
                foreach (var name in new[] { "a", "b", "c" })
                {
                    var tab = control.AddTab(new Label { Text = name }, name);
                    tab.CloseButton.State = ExtTabControl.TabObjectState.Normal;
                    tab.CloseButton.OnClick += (s, e) => control.RemoveTab(tab);
                }
                control.SelectedIndex = 1;
                // The strip is repainted after every change and before every click, so the
                // positions read by Center are taken after a fresh paint.
                control.tabs.Refresh();

                // Tabs are a, b, c with b selected; clicking c must select it, show c's content
                // and hide b's.
                Click(control.tabs, Center(control[2]));
                Assert.Equal(2, control.SelectedIndex);
                Assert.True(control[2].Content.Visible);
                Assert.False(control[1].Content.Visible);

                control.tabs.Refresh();
                // Clicking c's close button runs its handler, leaving a and b with the selection
                // moving back to b at index 1.
                Click(control.tabs, Center(control[2].CloseButton));
                Assert.Equal(new[] { "a", "b" }, Enumerable.Range(0, control.TabCount).Select(i => control[i].Text));
                Assert.Equal(1, control.SelectedIndex);

                control.tabs.Refresh();
                Click(control.tabs, Center(control.NewPageButton));
                Assert.Equal("new 2", control[2].Text);

                // A hidden tab leaves the others clickable.
                control.AddTab(new Label(), "hidden").State = ExtTabControl.TabObjectState.Hidden;
                control.SelectedIndex = 0;
                control.tabs.Refresh();
                Click(control.tabs, Center(control[2]));
                Assert.Equal(2, control.SelectedIndex);
            }
        }

        [Fact]
        public void RemovingATabKeepsTheSelectionOnTheSameTab()
        {
            var control = new ExtTabControl { Images = TabImages() };
            using (Host(control))
            {
                var pages = new[] { "a", "b", "c", "d" }.Select(n => control.AddTab(new Label(), n)).ToList();
                // With a, b, c, d and c selected, removing a shifts c to index 1, and the
                // selection must follow it there rather than stay at index 2.
                control.SelectedIndex = 2;
                control.RemoveTab(0);
                Assert.Same(pages[2], control[control.SelectedIndex]);
                Assert.True(pages[2].Content.Visible);

                // Removing the selected c leaves a, b, d with b selected; removing b with the
                // extra true argument then leaves a and d and no selection at all.
                control.RemoveTab(control.SelectedIndex);
                Assert.Same(pages[1], control[control.SelectedIndex]);
                control.RemoveTab(control.SelectedIndex, true);
                Assert.Equal(-1, control.SelectedIndex);
                Assert.Throws<ArgumentOutOfRangeException>(() => control.RemoveTab(5));
                // EndUpdate without a matching BeginUpdate must throw instead of going unnoticed.
                Assert.Throws<InvalidOperationException>(() => control.EndUpdate());
            }
        }

        [Fact]
        public void ExtTabControlSelectsAndClosesTabs()
        {
            var control = new ext.ExtTabControl { Images = TabImages() };
            using (Host(control))
            {
                var a = control.AddTab(new Label(), "a");
                var b = control.AddTab(new Label(), "b");
                b.CloseButton.State = ext.ExtTabControl.TabObjectState.Normal;
                b.CloseButton.OnClick += (s, e) => control.RemoveTab(b);
                control.tabs.Refresh();
                // Selecting b puts it at index 1; after its close button removes it, one tab
                // remains and the selection falls back to a at index 0.
                Click(control.tabs, new Point(b.Location.X + b.Bounds.Width / 2, b.Location.Y + b.Bounds.Height / 2));
                Assert.Equal(1, control.SelectedIndex);
                control.tabs.Refresh();
                Click(control.tabs, new Point(b.CloseButton.Location.X + b.CloseButton.Bounds.Width / 2, b.CloseButton.Location.Y + b.CloseButton.Bounds.Height / 2));
                Assert.Equal(1, control.TabCount);
                Assert.Equal(0, control.SelectedIndex);

                // A hidden tab leaves the others clickable.
                var c = control.AddTab(new Label(), "c");
                control.AddTab(new Label(), "hidden").State = ext.ExtTabControl.TabObjectState.Hidden;
                control.SelectedIndex = 0;
                control.tabs.Refresh();
                // Tabs are a, c and a hidden one; the click on c must select c even though a
                // hidden tab follows it.
                Click(control.tabs, new Point(c.Location.X + c.Bounds.Width / 2, c.Location.Y + c.Bounds.Height / 2));
                Assert.Same(c, control[control.SelectedIndex]);
            }
        }
    
        /// <summary>
        /// Counts pixels whose ARGB value equals the colour exactly, so a named colour and FromArgb
        /// with the same channels count alike, while any anti-aliased or blended pixel is left out.
        /// </summary>
        private static int Colored(Bitmap bitmap, Color color)
        {
            var count = 0;
            for (var x = 0; x < bitmap.Width; x++)
                for (var y = 0; y < bitmap.Height; y++)
                    if (bitmap.GetPixel(x, y).ToArgb() == color.ToArgb())
                        count++;
            return count;
        }

        [Fact]
        public void RichTextBoxesAppendColouredLinesAndKeepTheScrollState()
        {
            foreach (var box in new RichTextBox[] { new ExtRichTextBox(), new ext.ExtRichTextBox() })
                using (Host(box))
                {
                    // Both rich text boxes declare AppendText(string, Color) without a shared
                    // type, so the call goes through dynamic.
                    dynamic rtb = box;
                    rtb.AppendText("alert", Color.Red);
                    // Each class has its own nested ColorizedLine, so the array is built by
                    // reflection from the box's own type.
                    var type = box.GetType().GetNestedType("ColorizedLine");
                    var lines = Array.CreateInstance(type, 2);
                    foreach (var i in new[] { 0, 1 })
                    {
                        var line = Activator.CreateInstance(type);
                        type.GetField("Text").SetValue(line, "line" + i);
                        type.GetField("Color").SetValue(line, i == 0 ? Color.Green : Color.Blue);
                        lines.SetValue(line, i);
                    }
                    box.GetType().GetMethod("AppendLines").Invoke(box, new object[] { lines, true, false });
                    // Each appended line ends with a newline, hence the empty last element; "\r"
                    // is trimmed because line endings may differ between the variants.
                    Assert.Equal(new[] { "alert", "line0", "line1", "" }, box.Text.Split('\n').Select(x => x.TrimEnd('\r')));
                    box.Select(box.Text.IndexOf("line1"), 5);
                    Assert.Equal(Color.Blue.ToArgb(), box.SelectionColor.ToArgb());
                    // A selection made before an append must survive it: start 0, length 2 is
                    // checked after "more" is added.
                    box.Select(0, 2);
                    rtb.AppendText("more", Color.Red);
                    Assert.Equal(0, box.SelectionStart);
                    Assert.Equal(2, box.SelectionLength);
                }
        }

        [Fact]
        public void ScrollStateIsRestoredAndFollowsTheEndWhenNearIt()
        {
            var box = new ExtRichTextBox();
            using (Host(box))
            {
                // cbSize 28 is the size of the struct below, seven 4-byte fields; the range 0–500
                // with a 100-line page and position 100 leaves a position the box can save.
                var info = new SCROLLINFO { cbSize = 28, fMask = 0x17, nMax = 500, nPage = 100, nPos = 100 };
                // Bar 1 is the vertical scroll bar.
                SetScrollInfo(box.Handle, 1, ref info, true);
                // SaveScrollState(0) must report success; the position is then moved to 0 so the
                // restore has something to undo.
                Assert.True(box.SaveScrollState(0));
                info.nPos = 0;
                SetScrollInfo(box.Handle, 1, ref info, true);
                box.RestoreScrollState();
                Assert.True(GetScrollInfo(box.Handle, 1, ref info));
                Assert.Equal(100, info.nPos);

                // A view within 35 of the end follows the end.
                info.nPos = 380;
                SetScrollInfo(box.Handle, 1, ref info, true);
                box.SaveScrollState(0);
                box.RestoreScrollState();
                GetScrollInfo(box.Handle, 1, ref info);
                Assert.Equal(500, info.nPos);
            }
        }

        [StructLayout(LayoutKind.Sequential)]
        private struct SCROLLINFO
        {
            public uint cbSize, fMask;
            public int nMin, nMax;
            public uint nPage;
            public int nPos, nTrackPos;
        }

        [DllImport("user32.dll")]
        private static extern bool GetScrollInfo(IntPtr hWnd, int bar, ref SCROLLINFO info);

        [DllImport("user32.dll")]
        private static extern int SetScrollInfo(IntPtr hWnd, int bar, ref SCROLLINFO info, bool redraw);

        [Fact]
        public void ProgressBarAndGradientPanelsDrawTheirGradient()
        {
            // From and to colours are both red, so the filled part is solid red and the red pixel
            // count grows with Value.
            var bar = new ExtProgressBar { FromColor = Color.Red, ToColor = Color.Red, Maximum = 100, Value = 50 };
            using (Host(bar, 200, 60))
            {
                var red = Colored(Snapshot(bar), Color.Red);
                bar.Value = 100;
                // Doubling Value from 50 to 100 must add at least half again as many red pixels.
                Assert.True(Colored(Snapshot(bar), Color.Red) > red * 3 / 2);
                Assert.True(red > 0);
            }
            foreach (var panel in new Panel[] { new ExtGradientPanel(), new ext.ExtGradientPanel() })
                using (Host(panel, 200, 100))
                {
                    dynamic p = panel;
                    p.FromColor = Color.Red;
                    p.ToColor = Color.Blue;
                    var image = Snapshot(panel);
                    // With a red-to-blue gradient the red channel near the left edge must exceed
                    // the one near the right edge at mid-height.
                    Assert.True(image.GetPixel(1, 50).R > image.GetPixel(image.Width - 2, 50).R);
                }

            // The brush built for an old size is freed (a freed brush can't be cloned), and the last
            // one with the panel.
            var gradient = new ExtGradientPanel();
            // The private gradientBrush field is read by reflection to reach the brush the panel
            // currently holds.
            var brush = typeof(ExtGradientPanel).GetField("gradientBrush", BindingFlags.Instance | BindingFlags.NonPublic);
            using (var form = Host(gradient, 200, 100))
            {
                var first = (Brush)brush.GetValue(gradient);
                // Widening the form resizes the docked panel, so the brush made for the old size
                // must be disposed by now.
                form.Width += 20;
                Assert.Throws<ArgumentException>(() => first.Clone());
            }
            // The form's using block has disposed the panel, and the brush it last held with it.
            Assert.Throws<ArgumentException>(() => ((Brush)brush.GetValue(gradient)).Clone());
        }

        [Fact]
        public void CircleProgressBarsAndGraphicHelperDraw()
        {
            var circle = new UiCircleProgressBar { Size = 48, MaxValue = 100, Value = 50 };
            // At half of 100 the ring must contain at least one pixel in the exact ForeColor.
            Assert.True(Colored(circle.Image, circle.ForeColor) > 0);
            // Half of a large maximum fills the right half of the ring, from the top clockwise.
            circle.MaxValue = 20000000;
            circle.Value = 10000000;
            // (42, 24) lies 6 pixels inside the right edge at half the 48-pixel height, on the
            // right side of the ring.
            Assert.Equal(circle.ForeColor.ToArgb(), circle.Image.GetPixel(42, 24).ToArgb());
            var extLarge = new ext.UiCircleProgressBar { Size = 48, MaxValue = 20000000, Value = 10000000 };
            Assert.Equal(extLarge.ForeColor.ToArgb(), extLarge.Image.GetPixel(42, 24).ToArgb());
            // MaxValue 0 is an edge case; painting at (5, 5) on a 60×60 target must still draw the
            // background colour.
            var extCircle = new ext.UiCircleProgressBar { Size = 48, MaxValue = 0 };
            using (var target = new Bitmap(60, 60))
            {
                using (var g = Graphics.FromImage(target))
                    extCircle.PaintOn(g, 5, 5);
                Assert.True(Colored(target, extCircle.BackColor) > 0);

                // SetPixel fills in the handle on first use through the ref argument; Release must
                // run before the bitmap is read.
                GraphicHelper.PixelHandle handle = null;
                using (var g = Graphics.FromImage(target))
                {
                    g.SetPixel(ref handle, 2, 3, GraphicHelper.ColorToColorRef(Color.FromArgb(0x12, 0x34, 0x56)));
                    handle.Release();
                }
                Assert.Equal(Color.FromArgb(0x12, 0x34, 0x56).ToArgb(), target.GetPixel(2, 3).ToArgb());
            }
            // A COLORREF holds red in the low byte, so (0x12, 0x34, 0x56) becomes 0x563412.
            Assert.Equal(0x563412u, GraphicHelper.ColorToColorRef(Color.FromArgb(0x12, 0x34, 0x56)));
            // Shifting 50 percent from 0 to 255 gives 127 in each channel; 101 percent lies
            // outside the range and throws.
            Assert.Equal(Color.FromArgb(127, 127, 127), GraphicHelper.ShiftColor(Color.Black, Color.White, 50));
            Assert.Throws<ArgumentOutOfRangeException>(() => GraphicHelper.ShiftColor(Color.Black, Color.White, 101));
            // A hue of 480 wraps to 120, which at full saturation and value is pure green.
            Assert.Equal(Color.FromArgb(0, 255, 0), GraphicHelper.HsvToColor(480, 1, 1));
        }

        [Fact]
        public void SplittersFadeInAndOutUnderTheMouse()
        {
            foreach (var splitter in new Splitter[] { new ExtSplitter(), new ext.ExtSplitter() })
                using (var form = new Form())
                {
                    splitter.Dock = DockStyle.Left;
                    form.Controls.Add(splitter);
                    form.Show();
                    dynamic s = splitter;
                    // OnMouseEnter and OnMouseLeave are called by reflection, so the fades start
                    // without a real cursor.
                    typeof(Control).GetMethod("OnMouseEnter", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(splitter, new object[] { EventArgs.Empty });
                    // The fill must reach full opacity, 255, within 3000 ms of entering and drop
                    // back to 0 within 3000 ms of leaving.
                    Assert.True(TestHost.PumpUntil(() => s.FillAlpha == 255, 3000));
                    typeof(Control).GetMethod("OnMouseLeave", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(splitter, new object[] { EventArgs.Empty });
                    Assert.True(TestHost.PumpUntil(() => s.FillAlpha == 0, 3000));
                }
        }

        /// <summary>
        /// Byte properties for the SmoothEffect test, one for each variant so the two effects run
        /// side by side without sharing a target.
        /// </summary>
        public class Level
        {
            public byte Value { get; set; }
            public byte Other { get; set; }
        }

        [Fact]
        public void SmoothEffectStepsToItsTargetOrIsCancelled()
        {
            var panel = new Panel { Width = 0 };
            var done = false;
            // Width goes from 0 to 10 in steps of 3, calling back once the target is reached.
            var effect = new SmoothEffect(panel, "Width", 10, 3, () => done = true);
            Assert.False(effect.Completed);
            var widths = new List<int>();
            panel.Resize += (s, e) => widths.Add(panel.Width);
            Assert.True(TestHost.PumpUntil(() => effect.Completed, 3000));
            // The steps run 3, 6, 9, and the last is clamped to 10 instead of overshooting to 12.
            Assert.Equal(new[] { 3, 6, 9, 10 }, widths);
            Assert.True(done);
            // Cancelling an effect that has already completed returns false.
            Assert.False(effect.Cancel());

            var back = new ext.SmoothEffect(panel, "Width", 100, 1, null, 50);
            // Cancel(true) on a running effect returns true, leaves Width at 50 (the last
            // constructor argument) and marks the effect completed.
            Assert.True(back.Cancel(true));
            Assert.Equal(50, panel.Width);
            Assert.True(back.Completed);
            // A byte property steps in bytes.
            var level = new Level();
            // Target 9 in steps of 4 gives 4, 8, then 9 clamped, all as bytes.
            var bytes = new SmoothEffect(level, "Value", (byte)9, (byte)4);
            var extBytes = new ext.SmoothEffect(level, "Other", (byte)9, (byte)4);
            Assert.True(TestHost.PumpUntil(() => bytes.Completed && extBytes.Completed, 3000));
            Assert.Equal(9, level.Value);
            Assert.Equal(9, level.Other);
            // A double target for the int Width property, and a property name that does not exist,
            // are both refused when the effect is made.
            Assert.Throws<InvalidOperationException>(() => new SmoothEffect(panel, "Width", 10.0, 1.0));
            Assert.Throws<InvalidOperationException>(() => new SmoothEffect(panel, "Missing", 1, 1));
        }

        [Fact]
        public void StatusLogoAnimatesOnHover()
        {
            var label = new ToolStripStatusLabel();
            using (var form = new Form())
            {
                form.Controls.Add(new StatusStrip { Items = { label } });
                form.Show();
                using (new ext.ActiveStatusLogo(label))
                {
                    // The logo sets an image as soon as it is attached to the label.
                    var first = label.Image;
                    Assert.NotNull(first);
                    typeof(ToolStripItem).GetMethod("OnMouseEnter", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(label, new object[] { EventArgs.Empty });
                    // Hovering must change the image within 2000 ms.
                    Assert.True(TestHost.PumpUntil(() => label.Image != first, 2000));
                }
                // Dispose takes the freed bitmap off the label, so the strip still paints.
                Assert.Null(label.Image);
                form.Refresh();
            }
        }

        private sealed class MenuForm : SysMenuForm
        {
            public readonly List<string> Clicked = new List<string>();

            protected override IEnumerable<SysMenuCommand> GetSysMenuCommands()
            {
                // Three commands, the middle one built without a handler or text, so the base
                // form's menu holds more entries than the ext one.
                yield return new SysMenuCommand((s, e) => Clicked.Add("about"), "About");
                yield return new SysMenuCommand();
                yield return new SysMenuCommand((s, e) => Clicked.Add("log"), "Log");
            }
        }

        private sealed class ExtMenuForm : ext.SysMenuForm
        {
            public readonly List<string> Clicked = new List<string>();

            protected override IEnumerable<SysMenuCommand> GetSysMenuCommands()
            {
                yield return new SysMenuCommand((s, e) => Clicked.Add("about"), "About");
            }
        }

        /// <summary>
        /// Hands the window procedure a WM_SYSCOMMAND, as the system menu does.
        /// </summary>
        private static void SysCommand(Form form, int id)
        {
            // 0x0112 is WM_SYSCOMMAND; the id goes in WParam, where the form looks up the matching
            // command.
            var message = Message.Create(form.Handle, 0x0112, new IntPtr(id), IntPtr.Zero);
            typeof(Form).GetMethod("WndProc", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(form, new object[] { message });
        }

        [Fact]
        public void SystemMenuCommandsRunOnSysCommand()
        {
            using (var form = new MenuForm())
            using (var extForm = new ExtMenuForm())
            {
                form.Show();
                extForm.Show();
                // Four ids are sent in order and only two of them run a command, "log" before
                // "about", so the other two match nothing.
                foreach (var id in new[] { 20, 19, 18, 7 })
                    SysCommand(form, id);
                // On the ext form id 18 reaches its only command.
                SysCommand(extForm, 18);
                Assert.Equal(new[] { "log", "about" }, form.Clicked);
                Assert.Equal(new[] { "about" }, extForm.Clicked);
            }
        }
    
        [Fact]
        public void LoadingFormShowsForLongActionsAndReportsTheResult()
        {
            using (var owner = new Form())
            {
                owner.Show();
                var shown = false;
                // The action sleeps 1500 ms on purpose, long enough for the loading form to appear
                // while it runs; Show returns true once the action has finished.
                Assert.True(LoadingForm.Show(owner, () =>
                {
                    System.Threading.Thread.Sleep(1500);
                    shown = Application.OpenForms.OfType<LoadingForm>().Any();
                }, "loading", "Загрузка"));
                Assert.True(shown);
                // Once Show returns, no LoadingForm is left open.
                Assert.Empty(Application.OpenForms.OfType<LoadingForm>());

                // A quick action finishes before the loading form would appear, so it never sees
                // one open.
                Assert.True(LoadingForm.Show(owner, () => shown = Application.OpenForms.OfType<LoadingForm>().Any(), "quick"));
                Assert.False(shown);
            }
        }

        [Fact]
        public void ExternalExecuteFormRunsAProcessAndReportsItsExit()
        {
            // Exit code 0 must give DialogResult.OK and exit code 3 Abort; the short sleep keeps
            // the process alive while the dialog is up.
            foreach (var code in new[] { 0, 3 })
            {
                var process = new System.Diagnostics.Process();
                process.StartInfo.FileName = "/bin/sh";
                process.StartInfo.Arguments = "-c \"sleep 0.3; exit " + code + "\"";
                using (var form = new ext.ExternalExecuteForm(process))
                    Assert.Equal(code == 0 ? DialogResult.OK : DialogResult.Abort, form.ShowDialog());
                // ShowDialog returns only after the process has exited.
                Assert.True(process.HasExited);
            }
            var missing = new System.Diagnostics.Process();
            missing.StartInfo.FileName = "/no/such/program";
            // A program that cannot be started must also give Abort rather than throw.
            using (var form = new ext.ExternalExecuteForm(missing))
                Assert.Equal(DialogResult.Abort, form.ShowDialog());
        }

        [Fact]
        public void TabControlSwitcherHidesAndShowsPagesInTheirOrder()
        {
            var tabs = new TabControl();
            var pages = new[] { "a", "b", "c", "d" }.Select(n => new TabPage(n)).ToArray();
            tabs.TabPages.AddRange(pages);
            using (Host(tabs))
            {
                var switcher = new TabControlSwitcher(tabs);
                // Hiding b and d leaves a and c in the control.
                switcher[pages[1]] = false;
                switcher[pages[3]] = false;
                Assert.Equal("ac", string.Concat(tabs.TabPages.Cast<TabPage>().Select(p => p.Text)));
                // Showing d and then b must put each back in its first position, so the order is
                // abcd again rather than acdb.
                switcher[pages[3]] = true;
                switcher[pages[1]] = true;
                Assert.Equal("abcd", string.Concat(tabs.TabPages.Cast<TabPage>().Select(p => p.Text)));
                switcher.HideAll();
                Assert.Equal(0, tabs.TabCount);
                var extra = new TabPage("e");
                // e was never in the control; shown first it is alone, and c shown afterwards goes
                // before it, giving "ce".
                switcher[extra] = true;
                switcher[pages[2]] = true;
                Assert.Equal("ce", string.Concat(tabs.TabPages.Cast<TabPage>().Select(p => p.Text)));
                // A null page is rejected with IndexOutOfRangeException.
                Assert.Throws<IndexOutOfRangeException>(() => switcher[null]);
            }
        }

        [Fact]
        public void ShieldButtonGetsSystemStyle()
        {
            var button = new Button();
            using (Host(button))
            {
                // Setting the shield icon must switch the button to FlatStyle.System and give it
                // the one-space text checked below.
                ext.VistaSecurity.SetButtonIconUAC(button);
                Assert.Equal(FlatStyle.System, button.FlatStyle);
                Assert.Equal(" ", button.Text);
            }
        }

        [Fact]
        public void TaskbarTakesProgressAndState()
        {
            using (var form = new Form())
            {
                form.Show();
                // Mono's COM wrapper hands its last Release to the context it was made under, and
                // the Forms context is gone when the test domain unloads: the shared taskbar
                // wrapper is made outside it.
                var context = SynchronizationContext.Current;
                SynchronizationContext.SetSynchronizationContext(null);
                try
                {
                    // A value of 2.7 out of 10 and the Error state must both be accepted for a
                    // shown form.
                    ext.VistaTaskbar.SetValue(form, 2.7, 10);
                    ext.VistaTaskbar.SetState(form, ext.VistaTaskbar.States.Error);
                }
                finally
                {
                    SynchronizationContext.SetSynchronizationContext(context);
                }
                // A negative value is refused with IndexOutOfRangeException.
                Assert.Throws<IndexOutOfRangeException>(() => ext.VistaTaskbar.SetValue(form, -1, 10));
            }
        }
    }
}

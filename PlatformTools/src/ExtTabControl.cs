/*
 * Implements a WinForms tab control that draws its own strip of slanted tabs in the `tabs` panel
 * and hosts each tab's content control in the `tab` panel below it, with only the selected content
 * visible. TabItem, its CloseButton and the AppendButton read and change the owner's shared state
 * (selection, scale factor, recalculation flag) and ask it to repaint. BeginUpdate/EndUpdate hold
 * those repaints back until the outermost EndUpdate. tabs_Paint first lays the tabs out, shrinking
 * them through scale_factor when they overflow, then draws them into a back buffer; hit testing
 * uses the positions recorded by the last paint. Mouse events go through PerformMouseEvent for
 * hover, press, click on release and drag reordering, and effectsTimer animates the sliding.
 * Images has to be assigned before tabs are laid out, because the tab and button sizes read its
 * ImageSize.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Linq;
using System.Windows.Forms;

namespace PlatformTools
{
    /// <summary>
    /// The two child panels and the timer are built in InitializeComponent; the tab objects are
    /// nested types, so they can read this control's private fields directly.
    /// </summary>
    public sealed class ExtTabControl : BaseControl
    {
        /// <summary>
        /// Keys looked up in Images: the close button has three state images, and the add button
        /// has two, with Pressed reusing the hovered one.
        /// </summary>
        private const string IMAGE_KEY_CLOSE_HOVERED = "page_close_hovered";
        private const string IMAGE_KEY_CLOSE_NORMAL = "page_close_normal";
        private const string IMAGE_KEY_CLOSE_PRESSED = "page_close_pressed";
        private const string IMAGE_KEY_ADD_HOVERED = "page_add_hovered";
        private const string IMAGE_KEY_ADD_NORMAL = "page_add_normal";
        
        /// <summary>
        /// X is the horizontal run of each slanted tab side and also how much neighbouring tabs
        /// overlap; Y is the left margin before the first tab and is part of the add button's
        /// height.
        /// </summary>
        public static readonly Point SlopeOffset = new Point(8, 4);
        /// <summary>
        /// X is the padding left and right of a tab's contents, and Y the padding above and below
        /// its text.
        /// </summary>
        public static readonly Point TextOffset = new Point(15, 3);
        public static readonly Pen BorderPen = SystemPens.GrayText;
        public static readonly Color GradientColor = SystemColors.Window;
        public static readonly Color GradientColor2 = SystemColors.Control;
        /// <summary>
        /// Fills for unselected tabs and for the add button, built once from system colours when
        /// the class loads.
        /// </summary>
        public static readonly SolidBrush BrushNormal = new SolidBrush(ShiftColor(SystemColors.GradientInactiveCaption, GradientColor));
        public static readonly SolidBrush BrushActive = new SolidBrush(ShiftColor(SystemColors.GradientActiveCaption, GradientColor));

        public const int IconOffset = 4;

        /// <summary>
        /// Hands GraphicHelper.ShiftColor an amount of 50 on XP and 0 otherwise.
        /// </summary>
        private static Color ShiftColor(Color original, Color pattern)
        {
            return GraphicHelper.ShiftColor(original, pattern, NativeMethods.IsXP ? 50 : 0);
        }

        /// <summary>
        /// An off-screen image the size of the tabs panel; it is recreated on resize, and painting
        /// is skipped while it is null.
        /// </summary>
        private Bitmap back_buffer;
        /// <summary>
        /// List order is display order; dragging swaps entries in place.
        /// </summary>
        private List<TabItem> tab_items;
        /// <summary>
        /// The object that took the last left press; while it is set, mouse moves only drag, and
        /// the release clicks it.
        /// </summary>
        private TabObject pressed_obj;
        private AppendButton append_btn;
        /// <summary>
        /// -1 means no tab is selected.
        /// </summary>
        private int selected_index;
        /// <summary>
        /// Nesting depth of BeginUpdate; Repaint does nothing while it is above zero.
        /// </summary>
        private int update_count;
        private bool designtime;

        /// <summary>
        /// Multiplier on every tab width, 1.0 or smaller once the tabs overflow the strip.
        /// </summary>
        private double   scale_factor;
        /// <summary>
        /// Set whenever tab widths may have changed; the next paint then recomputes scale_factor
        /// from scratch.
        /// </summary>
        private bool     scale_recalc_needed;

        /// <summary>
        /// drag_start is the pointer x at which drag_offset is zero; drag_offset_was latches once a
        /// drag has moved, and while it is set the add button is not drawn.
        /// </summary>
        private int       drag_start;
        private int       drag_offset;
        private bool      drag_offset_was;

        /// <summary>
        /// Height last passed to DwmExtendFrame; -1 forces the next paint to extend the frame
        /// again.
        /// </summary>
        private int       dwm_height;
        private bool      dwm_enabled;

        private System.ComponentModel.IContainer components;
        /// <summary>
        /// tabs is the owner-drawn tab strip; tab holds the content controls and the empty-list
        /// label.
        /// </summary>
        public System.Windows.Forms.Panel tabs;
        private System.Windows.Forms.Timer effectsTimer;
        private System.Windows.Forms.Panel tab;
        private System.Windows.Forms.Label emptyMsgLabel;

        /// <summary>
        /// InitializeComponent must run first because every later step uses the panels. tabs_Resize
        /// is called by hand to create the back buffer for the designer size. Only the Invalidate
        /// it triggers follows, so tab_items can still be created afterwards.
        /// </summary>
        public ExtTabControl()
        {
            InitializeComponent();

            scale_factor = 1.0;
            update_count = 0;
            selected_index = -1;
            EnableEffects = true;

            tabs_Resize(null, null);

            tab_items = new List<TabItem>();
            append_btn = new AppendButton(this);

            this.tab.Paint += tab_Paint;
            this.tab.Padding = new Padding(1, 0, 0, 0);
            // DoubleBuffered is protected on Panel, so it is switched on through reflection to
            // stop the strip from flickering.
            this.tabs.GetType().GetProperty("DoubleBuffered", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).SetValue(tabs, true, null);
            designtime = LicenseManager.UsageMode == LicenseUsageMode.Designtime;
        }

        public void BeginUpdate()
        {
            update_count++;
        }

        /// <summary>
        /// Throws when there is no matching BeginUpdate; only the outermost call repaints.
        /// </summary>
        public void EndUpdate()
        {
            if (update_count == 0)
            {
                throw new InvalidOperationException("Not symetric call");
            }
            if (--update_count == 0) Repaint();
        }

        public void Repaint()
        {
            if (update_count == 0) tabs.Invalidate();
        }

        /// <summary>
        /// Accepts a null text as empty text, and docks a content control that has no docking so it
        /// fills the area. The new tab does not become selected, so its content starts hidden
        /// unless it already matches the selection. The count event fires inside the update, so
        /// repaints from its handlers are merged into one.
        /// </summary>
        public TabItem AddTab(Control content, String text = null, Image icon = null)
        {
            if (text == null) text = string.Empty;
            if (content == null)
            {
                throw new ArgumentNullException("content");
            }
            BeginUpdate();
            try
            {
                if (content.Dock == DockStyle.None)
                    content.Dock = DockStyle.Fill;
                TabItem item = new TabItem(this) { Text = text, Icon = icon };
                tab_items.Add(item);
                item.Content = content;
                if (tab_items.Count == 1) emptyMsgLabel.Visible = false;
                tab.Invalidate();
                if (OnTabCountChanged != null) OnTabCountChanged(this, EventArgs.Empty);
                return item;
            }
            finally { EndUpdate(); }
        }

        /// <summary>
        /// When the selected tab is removed, selection moves to the previous tab, or to -1 if
        /// autoResetSelectedIndex is set or index is 0. Example: with four tabs, selection on 2 and
        /// removing 2, SelectedIndex becomes 1. The selection is changed before RemoveAt, so index
        /// - 1 still points at the right tab.
        /// </summary>
        public void RemoveTab(int index, bool autoResetSelectedIndex = false)
        {
            if (index < 0 || index >= tab_items.Count) throw new ArgumentOutOfRangeException("index");
            BeginUpdate();
            try
            {
                if (selected_index == index)
                {
                    SelectedIndex = autoResetSelectedIndex ? -1 : index - 1;
                }
                else if (selected_index > index)
                {
                    // A selection after the removed tab moves down one so it stays on the same
                    // tab after RemoveAt.
                    selected_index--;
                }
                // Clearing Content detaches the control from the content panel before the item
                // leaves the list.
                tab_items[index].Content = null;
                tab_items.RemoveAt(index);
                scale_recalc_needed = true;
                if (tab_items.Count == 0) emptyMsgLabel.Visible = true;
                tab.Invalidate();
                if (OnTabCountChanged != null) OnTabCountChanged(this, EventArgs.Empty);
            }
            finally { EndUpdate(); }
        }

        /// <summary>
        /// A tab not in this control gives index -1, which the overload rejects with
        /// ArgumentOutOfRangeException.
        /// </summary>
        public void RemoveTab(TabItem tab)
        {
            RemoveTab(GetTabIndex(tab));
        }

        public int GetTabIndex(TabItem tab)
        {
            return tab_items.IndexOf(tab);
        }

        /// <summary>
        /// Matches the exact runtime type of the content, so subclasses of frameType are not found.
        /// </summary>
        public int GetTabIndex(Type frameType)
        {
            TabItem item = tab_items.FirstOrDefault(x => x.Content != null && x.Content.GetType() == frameType);
            if (item == null) return -1;
            return GetTabIndex(item);
        }
        
        /// <summary>
        /// Compares by reference and returns the first tab showing this very control, or -1.
        /// </summary>
        public int GetTabIndex(Control frame)
        {
            for (int i = 0; i < tab_items.Count; ++i)
            {
                if (tab_items[i].Content == frame) return i;
            }
            return -1;
        }

        public TabItem this[int index]
        {
            get 
            {
                if (index < 0 || index >= tab_items.Count) throw new ArgumentOutOfRangeException("index");
                return tab_items[index]; 
            }
        }

        /// <summary>
        /// Setting the current value does nothing and raises no event. Otherwise the old content is
        /// hidden, the new one shown, OnSelectedIndexChanged raised, and the strip repainted.
        /// </summary>
        public int SelectedIndex
        {
            get { return selected_index; }
            set
            {
                if (selected_index == value) return;
                if (value >= tab_items.Count) throw new ArgumentOutOfRangeException("value");
                if (selected_index >= 0 && tab_items[selected_index].Content != null)
                    tab_items[selected_index].Content.Visible = false;
                selected_index = value;
                if (selected_index >= 0 && tab_items[selected_index].Content != null)
                    tab_items[selected_index].Content.Visible = true;
                if (OnSelectedIndexChanged != null) OnSelectedIndexChanged(this, EventArgs.Empty);
                Repaint();
            }
        }

        /// <summary>
        /// Resetting dwm_height makes the next paint apply the new glass setting to the frame.
        /// </summary>
        public bool EnableAero
        {
            get { return dwm_enabled; }
            set
            {
                if (dwm_enabled == value) return;
                dwm_height = -1;
                dwm_enabled = value;
                Repaint();
            }
        }

        public int TabCount { get { return tab_items.Count; } }

        /// <summary>
        /// The add-new-tab button starts Hidden; it is shown by setting its State, and its OnClick
        /// is raised when a press on it is released.
        /// </summary>
        public TabObject NewPageButton
        {
            get { return append_btn; }
        }

        public bool EnableEffects { get; set; }

        public event EventHandler OnSelectedIndexChanged;

        public event EventHandler OnTabCountChanged;

        public String EmptyMessage
        {
            get { return emptyMsgLabel.Text; }
            set { emptyMsgLabel.Text = value; }
        }

        /// <summary>
        /// The constructor sets unequal sides (1,0,0,0), so the getter returns -1 until a value is
        /// assigned here.
        /// </summary>
        public int TabPadding
        {
            get { return tab.Padding.All; }
            set { tab.Padding = new Padding(value); }
        }

        public ImageList Images { get; set; }

        /// <summary>
        /// Runs in three phases: it measures and lays out the tabs, draws them into back_buffer,
        /// then copies the buffer to the screen. Tab positions recorded here are what the mouse hit
        /// tests use.
        /// </summary>
        private void tabs_Paint(object sender, PaintEventArgs e)
        {
            if (back_buffer == null || designtime) return;
            // aero_action(false) only decides FullPaint, so the drawing below knows whether glass
            // is in use; aero_action(true) after drawing changes the DWM frame, and only when the
            // needed height has changed.
            append_btn.FullPaint = false;
            Action<bool> aero_action = activate =>
            {
                // Glass needs a parent, Windows version 6.1 or later and DWM composition switched
                // on; otherwise the frame is left alone.
                if (Parent == null || Environment.OSVersion.Version < new Version(6, 1) || !VistaAeroGlass.DwmCompositionEnabled)
                    return;
                // Glass is used only while this control sits at the very top of its parent, so the
                // strip can merge into the frame.
                if (dwm_enabled && Top == 0)
                {
                    if (activate && dwm_height != tabs.Height)
                    {
                        dwm_height = tabs.Height;
                        VistaAeroGlass.DwmExtendFrame(ParentForm, new Rectangle(0, tabs.Height, 0, 0));
                    }
                    append_btn.FullPaint = true;
                }
                else
                {
                    if (activate && dwm_height != 0)
                    {
                        dwm_height = 0;
                        VistaAeroGlass.DwmExtendFrame(ParentForm, new Rectangle(0, 0, 0, 0));
                    }
                }
            };
            aero_action(false);
            int current_x;
            using (Graphics g = Graphics.FromImage(back_buffer))
            {
                g.Clear(Color.Transparent);
                g.SmoothingMode = SmoothingMode.AntiAlias;
                current_x = 0;

                // The layout pass runs at most twice. The first run, with scale 1.0, measures the
                // natural widths; if they do not fit, the second run lays out again with the
                // reduced scale. measure.X sums the tab widths and measure.Y counts the visible
                // tabs.
                while (true)
                {
                    if (scale_recalc_needed) scale_factor = 1.0;
                    current_x = SlopeOffset.Y;
                    Point measure = new Point();
                    for (int i = 0; i < tab_items.Count; ++i)
                    {
                        if (tab_items[i].State == TabObjectState.Hidden) continue;
                        tab_items[i].PreparePaint(g, current_x, 0);
                        Size tabSize = tab_items[i].Bounds;
                        current_x += tabSize.Width - SlopeOffset.X;
                        measure.X += tabSize.Width;
                        measure.Y++;
                        // The strip height follows the tab height, and the content panel starts
                        // one pixel higher so its top overlaps the strip's bottom line.
                        if (tabs.Height != tabSize.Height)
                        {
                            tabs.Height = tabSize.Height;
                            tab.Top = tabSize.Height - 1;
                            tab.Height = Height - tab.Top;
                        }
                    }
                    if (!scale_recalc_needed) break;
                    scale_recalc_needed = false;
                    // Available width is the strip width, plus the X overlap of each visible tab,
                    // minus (X/2)*2, minus the add button width (or X when the button is hidden).
                    // Example: width 400, five tabs and a hidden button give 400 - (8 - 40 + 8) =
                    // 424; tabs totalling 500 then get a scale of 424/500 = 0.848.
                    int screen_width = tabs.Width - ((SlopeOffset.X / 2) * 2 - SlopeOffset.X * measure.Y + (append_btn.State != TabObjectState.Hidden ? append_btn.Bounds.Width : SlopeOffset.X));
                    if (screen_width > measure.X) break;
                    scale_factor = (double)screen_width / (double)measure.X;
                }

                // The pressed tab is drawn shifted by drag_offset, so it follows the pointer while
                // its slot stays put.
                Action<int> draw_tab = null;
                draw_tab = index =>
                {
                    if (pressed_obj != tab_items[index])
                        tab_items[index].Paint(g, tab_items[index].Location.X, tab_items[index].Location.Y);
                    else
                        tab_items[index].Paint(g, tab_items[index].Location.X + drag_offset, tab_items[index].Location.Y);
                };

                // Tabs are drawn from last to first, so each tab covers the right slope of the one
                // after it. The selected tab is drawn last, after the baseline, so it sits on top
                // and covers the line.
                for (int i = tab_items.Count - 1; i >= 0; --i)
                {
                    if (i == selected_index) continue;
                    draw_tab(i);
                }
                // While a tab is being dragged the add button is left out. When the tabs are
                // scaled it is pinned to the right edge; otherwise it follows the last tab.
                if (pressed_obj == null || (!(pressed_obj is TabItem)) || !drag_offset_was)
                    append_btn.Paint(g, (scale_factor < 1.0 ? (tabs.Width - append_btn.Bounds.Width - 2) : current_x + SlopeOffset.Y), 3);
                g.DrawLine(BorderPen, new Point(0, tabs.Height - 1), new Point(tabs.Width, tabs.Height - 1));
                if (selected_index >= 0)
                    draw_tab(selected_index);
                // Any tab that is still offset starts the timer, which moves the offsets back
                // toward zero.
                foreach (TabItem item in tab_items)
                    if (item.EffectOffset != 0)
                    {
                        effectsTimer.Enabled = true;
                        break;
                    }
            }
            aero_action(true);
            // Under glass the target is cleared to transparent first, so the frame shows through
            // where the buffer is empty.
            if (append_btn.FullPaint) e.Graphics.Clear(Color.Transparent);
            e.Graphics.DrawImage(back_buffer, 0, 0);
        }

        /// <summary>
        /// A zero-sized Bitmap cannot be created, so empty sizes are skipped. A new width also
        /// forces scale_factor to be recomputed.
        /// </summary>
        private void tabs_Resize(object sender, EventArgs e)
        {
            if (tabs.Width <= 0 || tabs.Height <= 0) return;
            back_buffer = new Bitmap(tabs.Width, tabs.Height);
            scale_recalc_needed = true;
            Repaint();
        }

        /// <summary>
        /// Base for anything in the strip that can be hovered, pressed and clicked. Location is
        /// only known after a paint records it; until then it holds int.MinValue, and Initialized
        /// reports false.
        /// </summary>
        public abstract class TabObject
        {
            private TabObjectState state;
            protected Point location;
            private ExtTabControl owner;

            /// <summary>
            /// Reset is virtual, so TabItem's override runs here, before TabItem's own constructor
            /// body.
            /// </summary>
            protected TabObject(ExtTabControl owner, TabObject ownerObject)
            {
                if (owner == null)
                {
                    throw new ArgumentNullException("owner");
                }
                state = TabObjectState.Normal;
                this.owner = owner;
                OwnerObject = ownerObject;
                Reset();
            }

            /// <summary>
            /// Only a real change repaints the owner and raises OnStateChanged; during an update,
            /// the repaint is deferred.
            /// </summary>
            public TabObjectState State
            {
                get { return state; }
                set
                {
                    if (state == value) return;
                    state = value;
                    PerformStateChanged();
                }
            }

            [Browsable(false)]
            public ExtTabControl Owner { get { return owner; } }

            [Browsable(false)]
            public TabObject OwnerObject { get; private set; }

            [Browsable(false)]
            public Point Location { get { return location; } }

            [Browsable(false)]
            public virtual Size Bounds { get; set; }

            [Browsable(false)]
            public Boolean Initialized { get { return location.X != int.MinValue && location.Y != int.MinValue; } }

            public event EventHandler OnClick;
            public event EventHandler OnStateChanged;

            internal virtual void Paint(Graphics g, int base_x, int base_y)
            {
                location = new Point(base_x, base_y);
            }

            /// <summary>
            /// Coordinates are relative to Location, and both edges count as inside.
            /// </summary>
            protected virtual bool HitTest(int x, int y)
            {
                return (x >= 0 && y >= 0 && x <= Bounds.Width && y <= Bounds.Height);
            }

            internal virtual void PerformStateChanged()
            {
                owner.Repaint();
                if (OnStateChanged != null)
                    OnStateChanged(this, null);
            }

            internal virtual void PerformClick()
            {
                if (OnClick != null)
                    OnClick(this, null);
            }

            internal virtual void Reset()
            {
                location = new Point(int.MinValue, int.MinValue);
            }

            /// <summary>
            /// Turns control coordinates into local ones; an object that has not been painted yet
            /// never matches.
            /// </summary>
            internal Boolean ScreenTest(int mouse_x, int mouse_y)
            {
                if (!Initialized) return false;
                return HitTest((mouse_x - Location.X), (mouse_y - Location.Y));
            }

            public Object Tag { get; set; }
        }
        
        /// <summary>
        /// Hidden objects are skipped by layout, hover handling and drawing.
        /// </summary>
        public enum TabObjectState
        {
            Hidden,
            Normal,
            Active,
            Pressed
        }

        /// <summary>
        /// Starts Hidden. PerformMouseEvent only moves a visible close button between Normal,
        /// Active and Pressed and never unhides it.
        /// </summary>
        private class CloseButton : TabObject
        {
            public CloseButton(ExtTabControl owner, TabItem ownerObject)
                : base(owner, ownerObject)
            {
                State = TabObjectState.Hidden;
            }

            /// <summary>
            /// Location is recorded even while Hidden, which is why callers check State before
            /// using ScreenTest.
            /// </summary>
            internal override void Paint(Graphics g, int base_x, int base_y)
            {
                base.Paint(g, base_x, base_y);
                Image btn = null;
                switch (State)
                {
                    case TabObjectState.Hidden: return;
                    case TabObjectState.Normal:
                        btn = Owner.Images.Images[IMAGE_KEY_CLOSE_NORMAL];
                        break;
                    case TabObjectState.Active:
                        btn = Owner.Images.Images[IMAGE_KEY_CLOSE_HOVERED];
                        break;
                    case TabObjectState.Pressed:
                        btn = Owner.Images.Images[IMAGE_KEY_CLOSE_PRESSED];
                        break;

                }
                g.DrawImage(btn, new Point(base_x, base_y));
            }

            static Func<double, double> sq = v => v * v;

            /// <summary>
            /// Accepts only points inside the circle inscribed in the image square, centred at
            /// Width/2 on both axes. Example: with width 16, point (0,0) lies about 11.3 from the
            /// centre (8,8), beyond radius 8, so it misses.
            /// </summary>
            protected override bool HitTest(int x, int y)
            {
                if (!base.HitTest(x, y)) return false;
                return Math.Sqrt(sq(x - Bounds.Width / 2) + sq(y - Bounds.Width / 2)) <= (Bounds.Width / 2.0);
            }

            public override Size Bounds
            {
                get
                {
                    return Owner.Images.ImageSize;
                }
            }
        }

        /// <summary>
        /// A parallelogram drawn after the tabs. It neither draws nor hits while the control has no
        /// tabs.
        /// </summary>
        private class AppendButton : TabObject
        {
            public AppendButton(ExtTabControl owner) : base(owner, null)
            {
                State = TabObjectState.Hidden;
            }

            internal override void Paint(Graphics g, int base_x, int base_y)
            {
                if (State == TabObjectState.Hidden || Owner.TabCount <= 0) return;
                base.Paint(g, base_x, base_y);
                Size size = Bounds;
                int x = base_x;
                int y = base_y;
                // The outline leans the same way as the tab slopes, and its first point is
                // repeated so DrawLines closes it.
                int slope = SlopeOffset.X - 1, x2 = size.Width - slope;
                Point[] shape = new Point[] {
                    new Point(x + slope, y + size.Height - 0),
                    new Point(x + 0, y + 0),
                    new Point(x + x2, y + 0),
                    new Point(x + x2 + slope, y + size.Height - 0),
                    new Point(x + slope, y + size.Height - 0)
                };
                Image btn = null;
                // Without glass the Normal state draws no background, only the image; under glass
                // it gets the normal fill so it stays visible on the frame.
                Brush mask = BrushActive;
                switch (State)
                {
                    case TabObjectState.Normal:
                        btn = Owner.Images.Images[IMAGE_KEY_ADD_NORMAL];
                        if (FullPaint) mask = BrushNormal;
                        break;
                    case TabObjectState.Pressed:
                        // Only the image is moved one pixel for the pushed look; the outline was
                        // built before the shift.
                        x += 1;
                        y += 1;
                        btn = Owner.Images.Images[IMAGE_KEY_ADD_HOVERED];
                        break;
                    case TabObjectState.Active:
                        btn = Owner.Images.Images[IMAGE_KEY_ADD_HOVERED];
                        break;
                }

                if (State != TabObjectState.Normal || FullPaint)
                {
                    g.FillPolygon(mask, shape);
                    g.DrawLines(BorderPen, shape);
                }

                // The image is centred vertically using ImageSize.Width as its height.
                g.DrawImage(btn, new Point(x + slope + 1, y + size.Height / 2 - Owner.Images.ImageSize.Width / 2 + 1));
            }

            protected override bool HitTest(int x, int y)
            {
                if (!base.HitTest(x, y) || Owner.TabCount <= 0) return false;
                // inset is how far the slant reaches in at row y: SlopeOffset.X at the top, falling
                // to 0 at the bottom row. Worked example: with height 29, row 14 gives inset = 4.
                int inset = (int)((1.0f - (float)y / (float)(Bounds.Height - 1)) * SlopeOffset.X);
                // The left edge moves from 0 at the top to X at the bottom, and the right edge
                // from Width - X to Width, matching the leaning outline. Example: at row 0, inset
                // 8 leaves x from 0 to Width - 8.
                if (x < SlopeOffset.X - inset || x > Bounds.Width - inset) return false;
                return true;
            }

            /// <summary>
            /// Width is the image plus one slope on each side; the height leaves room for the y
            /// offset of 3 at which it is painted.
            /// </summary>
            public override Size Bounds
            {
                get
                {
                    return new Size(Owner.Images.ImageSize.Width + SlopeOffset.X * 2, Owner.tabs.Height - SlopeOffset.Y - 3);
                }
            }

            /// <summary>
            /// Set by tabs_Paint while glass is active. It gives the Normal state a background, and
            /// a press outside every object then goes to DefaultCaptureCaption.
            /// </summary>
            internal Boolean FullPaint { get; set; }
        }

        /// <summary>
        /// One tab, made of a text, an optional icon, a close button and the content control shown
        /// when it is selected.
        /// </summary>
        public sealed class TabItem : TabObject
        {
            private Size text_size;
            private TabObject button;
            private Control content;
            private String text;
            private int effect_offset;
            private Image icon;

            public TabItem(ExtTabControl owner) : base(owner, null)
            {
                text = string.Empty;
                button = new CloseButton(owner, this);
            }

            /// <summary>
            /// The old control is detached from the content panel. The new one is made visible only
            /// if this tab is the selected one, then placed in the content panel.
            /// </summary>
            public Control Content
            {
                get { return content; }
                set
                {
                    if (content == value) return;
                    if (content != null)
                    {
                        content.Parent = null;
                    }
                    content = value;
                    if (content != null)
                    {
                        content.Visible = (Owner.selected_index >= 0 && Owner.tab_items[Owner.selected_index] == this);
                        content.Parent = Owner.tab;
                    }
                }
            }

            /// <summary>
            /// Reset clears the recorded position and text size, so GetHoveredTab finds nothing
            /// until the next paint has laid the tabs out again.
            /// </summary>
            public String Text
            {
                get { return text; }
                set
                {
                    if (value == null) value = string.Empty;
                    if (value == text) return;
                    text = value;
                    Reset();
                    Owner.scale_recalc_needed = true;
                    Owner.Repaint();
                }
            }

            public Image Icon
            {
                get { return icon; }
                set
                {
                    if (value == icon) return;
                    icon = value;
                    Owner.scale_recalc_needed = true;
                    Owner.Repaint();
                }
            }

            /// <summary>
            /// Linear search; -1 once the tab has been removed.
            /// </summary>
            public int Index
            {
                get { return Owner.tab_items.IndexOf(this); }
            }

            /// <summary>
            /// Must run before Bounds is read: it measures the text in the strip's font with
            /// unlimited width and records the position.
            /// </summary>
            internal void PreparePaint(Graphics g, int base_x, int base_y)
            {
                SizeF size = g.MeasureString(Text, Owner.tabs.Font, int.MaxValue);
                location = new Point(base_x, base_y);
                text_size = new Size((int)(size.Width), (int)(size.Height));
            }

            /// <summary>
            /// Location is recorded without EffectOffset, so hit tests use the tab's slot while the
            /// drawing slides.
            /// </summary>
            internal override void Paint(Graphics g, int base_x, int base_y)
            {
                if (State == TabObjectState.Hidden || !Initialized) return;
                base.Paint(g, base_x, base_y);
                Size size = Bounds;
                int x = base_x + EffectOffset;
                int y = base_y;
                int slope = SlopeOffset.X, x2 = size.Width - slope;

                // An open outline: up the left slope with small corner steps, across the top, then
                // down the right slope. The bottom edge is not drawn, so the selected tab merges
                // with the content below.
                Point[] shape = new Point[] {
                    new Point(x + 0, y + size.Height),
                    new Point(x + slope, y + 2),
                    new Point(x + slope + 1, y + 1),
                    new Point(x + slope + 3, y + 0),
                    new Point(x + x2 - 3, y + 0),
                    new Point(x + x2 - 1, y + 1),
                    new Point(x + x2 + 0, y + 2),
                    new Point(x + x2 + slope, y + size.Height)
                };

                if (Owner.selected_index >= 0 && Owner.tab_items[Owner.selected_index] == this)
                {
                    // The gradient is given in absolute y from 0 to the height plus 4.
                    using (var gradient = new LinearGradientBrush(new Point(0, 0), new Point(0, size.Height + 4), GradientColor, GradientColor2))
                        g.FillPolygon(gradient, shape);
                }
                else
                {
                    Brush mask = null;
                    switch (State)
                    {
                        case TabObjectState.Hidden: return;
                        case TabObjectState.Normal:
                            mask = BrushNormal;
                            break;
                        case TabObjectState.Active:
                            mask = BrushActive;
                            break;
                        case TabObjectState.Pressed:
                            mask = BrushActive;
                            break;
                    }
                    g.FillPolygon(mask, shape);
                }
                g.DrawLines(BorderPen, shape);

                // The icon comes first; the text box starts after it and is narrowed by the
                // padding, the close button and the icon, down to at least 1 pixel.
                int icon_size = 0;
                if (icon != null)
                {
                    g.DrawImage(icon, x + TextOffset.X + icon_size, y + size.Height / 2 - icon.Height / 2);
                    icon_size += icon.Width + IconOffset;
                }
                g.DrawString(Text, Owner.tabs.Font, SystemBrushes.WindowText, new RectangleF(x + TextOffset.X + icon_size, y + TextOffset.Y, Math.Max(1, size.Width - (TextOffset.X * 2) - button.Bounds.Width - icon_size), size.Height - (TextOffset.Y * 2)));

                // Only the selected tab shows its close button, placed inside the right padding
                // and centred vertically.
                if (Owner.SelectedIndex == Index)
                    button.Paint(g, x + size.Width - TextOffset.X - button.Bounds.Width, y + size.Height / 2 - button.Bounds.Height / 2 + 1);
            }

            protected override bool HitTest(int x, int y)
            {
                if (!base.HitTest(x, y)) return false;
                // Same slope test as the add button, but symmetric: the inset is X at the top on
                // both sides and falls to 0 at the bottom.
                int inset = (int)((1.0f - (float)y / (float)(Bounds.Height - 1)) * SlopeOffset.X);
                if (x < inset || x > Bounds.Width - inset) return false;
                return true;
            }

            internal override void Reset()
            {
                base.Reset();
                text_size = new Size(int.MinValue, int.MinValue);
            }

            /// <summary>
            /// Width is (text + 2*TextOffset.X + close button + 2*image width + icon and
            /// IconOffset) times scale_factor. Example: text 60, image and close button 16, no icon
            /// gives 60+30+16+32 = 138, or 117 at scale 0.848. The value is meaningless until
            /// PreparePaint has set text_size.
            /// </summary>
            public override Size Bounds
            {
                get
                {
                    return new Size((int)(((text_size.Width + TextOffset.X * 2) + button.Bounds.Width + Owner.Images.ImageSize.Width * 2 + (icon != null ? icon.Width + IconOffset : 0)) * Owner.scale_factor),
                                    text_size.Height + TextOffset.Y * 2);
                }
            }

            [Browsable(false)]
            public TabObject CloseButton { get { return button; } }

            /// <summary>
            /// Horizontal drawing offset for the slide animation; it is forced to 0 whenever
            /// effects are off.
            /// </summary>
            internal int EffectOffset
            {
                get { return Owner.EnableEffects ? effect_offset : (effect_offset = 0); }
                set
                {
                    if (!Owner.EnableEffects) effect_offset = 0;
                    else effect_offset = value;
                }
            }
        }

        /// <summary>
        /// action is 0 for a move, 1 for a left press and 2 for a left release. While an object is
        /// pressed, moves only drag a pressed tab. On release the pressed object is clicked
        /// wherever the pointer is.
        /// </summary>
        private void PerformMouseEvent(int x, int y, int action = 0)
        {
            if (pressed_obj != null)
            {
                if (action == 2)
                {
                    // The dropped tab keeps its drag distance as an effect offset, so it slides
                    // back into its slot instead of jumping.
                    if (pressed_obj is TabItem)
                        (pressed_obj as TabItem).EffectOffset = drag_offset;
                    BeginUpdate();
                    try
                    {
                        pressed_obj.State = TabObjectState.Normal;
                        pressed_obj.PerformClick();
                    }
                    finally { EndUpdate(); }
                    pressed_obj = null;
                    return;
                }

                if (pressed_obj is TabItem)
                {
                    drag_offset = x - drag_start;
                    int drag_index = tab_items.IndexOf((TabItem)pressed_obj);

                    // Swaps the dragged tab with its neighbour once the drag passes half of the
                    // neighbour's width plus X. Example: a neighbour 120 wide with X 8 swaps after
                    // 64 pixels. drag_start is then rebased from the neighbour's painted position,
                    // the grab point and, when moving right, the width difference. The neighbour
                    // gets an offset equal to the distance it moved, so it slides over.
                    Action<int> a = (dx) =>
                    {
                        Size owSize = tab_items[drag_index + dx].Bounds;
                        if ((owSize.Width + SlopeOffset.X) / 2 < drag_offset * dx)
                        {
                            tab_items[drag_index] = tab_items[drag_index + dx];
                            tab_items[drag_index + dx] = (TabItem)pressed_obj;
                            selected_index = drag_index + dx;
                            drag_start = tab_items[drag_index].Location.X + (x - (pressed_obj as TabItem).Location.X) - dx;
                            if (dx > 0)
                            {
                                drag_start += tab_items[drag_index].Bounds.Width - (pressed_obj as TabItem).Bounds.Width;
                                tab_items[drag_index].EffectOffset = (pressed_obj as TabItem).Bounds.Width - SlopeOffset.X;
                            }
                            else
                            {
                                tab_items[drag_index].EffectOffset = -(pressed_obj as TabItem).Bounds.Width + SlopeOffset.X;
                            }
                            drag_offset = x - drag_start;
                        }
                    };

                    // The first tab cannot be dragged left, nor the last one right. At most one
                    // swap happens per mouse event.
                    if (drag_offset < 0)
                    {
                        if (drag_index <= 0)
                        {
                            drag_offset = 0;
                        }
                        else a(-1);
                    }
                    else if (drag_offset > 0)
                    {
                        if (drag_index >= tab_items.Count - 1)
                        {
                            drag_offset = 0;
                        }
                        else a(1);
                    }

                    if (drag_offset != 0) drag_offset_was = true;

                    Repaint();
                }
                return;
            }

            // Hover handling runs inside an update, so all the state changes give one repaint.
            // MouseLeave passes (-1,-1), which hits nothing and clears every hover.
            int hovered = GetHoveredTab(x, y);

            BeginUpdate();
            try
            {
                for (int i = 0; i < tab_items.Count; ++i)
                {
                    if (tab_items[i].State == TabObjectState.Hidden) continue;
                    tab_items[i].State = (i == hovered ? TabObjectState.Active : TabObjectState.Normal);
                    if (tab_items[i].CloseButton.State != TabObjectState.Hidden)
                        tab_items[i].CloseButton.State = TabObjectState.Normal;
                }
                if (append_btn.State != TabObjectState.Hidden)
                    append_btn.State = TabObjectState.Normal;

                // Outside every tab, only the add button can react. Under glass, a press on empty
                // strip space goes to NativeMethods.DefaultCaptureCaption for the parent form.
                if (hovered < 0)
                {
                    if (append_btn.State == TabObjectState.Hidden || !append_btn.ScreenTest(x, y))
                    {
                        if (action == 1 && append_btn.FullPaint)
                            NativeMethods.DefaultCaptureCaption(ParentForm.Handle);
                        return;
                    }
                    append_btn.State = TabObjectState.Active;
                    if (action != 1) return;

                    if (append_btn.State == TabObjectState.Active)
                    {
                        pressed_obj = append_btn;
                        pressed_obj.State = TabObjectState.Pressed;
                    }
                    return;
                }
                // The close button can light up only on the selected tab, because only that tab
                // paints it.
                if (tab_items[hovered].CloseButton.State != TabObjectState.Hidden && SelectedIndex == hovered)
                {
                    if (tab_items[hovered].CloseButton.ScreenTest(x, y))
                        tab_items[hovered].CloseButton.State = TabObjectState.Active;
                }
                if (action != 1) return;

                // A press on the close button waits for the release to click it; a press elsewhere
                // on the tab selects it and starts a possible drag.
                if (tab_items[hovered].CloseButton.State == TabObjectState.Active)
                {
                    pressed_obj = tab_items[hovered].CloseButton;
                }
                else
                {
                    SelectedIndex = hovered;
                    pressed_obj = tab_items[hovered];
                    drag_start = x;
                    drag_offset = 0;
                    drag_offset_was = false;
                }
                pressed_obj.State = TabObjectState.Pressed;
            }
            finally { EndUpdate(); }
        }

        /// <summary>
        /// Returns -1 until every visible tab is laid out. Unselected tabs are tested left to right
        /// and the first hit wins, matching the draw order, where earlier tabs cover later ones.
        /// The selected tab is tested last and overrides, since it is drawn on top.
        /// </summary>
        private int GetHoveredTab(int x, int y)
        {
            int found = -1;
            for (int i = 0; i < tab_items.Count; ++i)
            {
                // Hit testing waits until every shown tab has been laid out by a paint; until then
                // no tab is hovered. A hidden tab is never laid out.
                if (!tab_items[i].Initialized && tab_items[i].State != TabObjectState.Hidden) return found;
            }
            Func<int, bool> hitTest = index =>
            {
                if (!tab_items[index].ScreenTest(x, y)) return false;
                found = index;
                return true;
            };
            for (int i = 0; i < tab_items.Count; ++i)
            {
                if (i == selected_index) continue;
                if (hitTest(i)) break;
            }
            if (selected_index >= 0)
                hitTest(selected_index);
            return found;
        }

        /// <summary>
        /// One animation step: each offset moves 18 pixels toward zero and snaps to zero once
        /// within 18, so 50 becomes 32, then 14, then 0. The timer is switched off each tick;
        /// tabs_Paint switches it back on while any offset remains.
        /// </summary>
        private void effectsTimer_Tick(object sender, EventArgs e)
        {
            Repaint();
            int s = 18;
            foreach (TabItem item in tab_items)
            {
                if (Math.Abs(item.EffectOffset) <= s) item.EffectOffset = 0;
                else
                    if (item.EffectOffset > 0) item.EffectOffset -= s;
                else
                        if (item.EffectOffset < 0) item.EffectOffset += s;
            }
            effectsTimer.Enabled = false;
        }

        private void tabs_MouseMove(object sender, MouseEventArgs e)
        {
            PerformMouseEvent(e.X, e.Y);
        }

        private void tabs_MouseLeave(object sender, EventArgs e)
        {
            PerformMouseEvent(-1, -1);
        }

        private void tabs_MouseUp(object sender, MouseEventArgs e)
        {
            if (e.Button != MouseButtons.Left) return;
            PerformMouseEvent(e.X, e.Y, 2);
        }

        private void tabs_MouseDown(object sender, MouseEventArgs e)
        {
            if (e.Button != MouseButtons.Left) return;
            PerformMouseEvent(e.X, e.Y, 1);
        }

        /// <summary>
        /// Draws the left and bottom borders of the content area, only while tabs exist; the
        /// 1-pixel left padding keeps the content off the left line.
        /// </summary>
        private void tab_Paint(object sender, PaintEventArgs e)
        {
            base.OnPaint(e);
            if (tab_items.Count <= 0) return;
            e.Graphics.DrawLine(BorderPen, new Point(0, 0), new Point(0, tab.Height));
            e.Graphics.DrawLine(BorderPen, new Point(0, tab.Height-1), new Point(tab.Width, tab.Height-1));
        }

        #region Component Designer generated code

        /// <summary>
        /// components owns effectsTimer, so disposing it stops the timer.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Designer layout: the strip is docked at the top and the content panel fills the rest.
        /// The strip's designer height is replaced by the tab height on the first paint.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.tabs = new System.Windows.Forms.Panel();
            this.effectsTimer = new System.Windows.Forms.Timer(this.components);
            this.tab = new System.Windows.Forms.Panel();
            this.emptyMsgLabel = new System.Windows.Forms.Label();
            this.tab.SuspendLayout();
            this.SuspendLayout();
            // 
            // tabs
            // 
            this.tabs.BackColor = System.Drawing.SystemColors.Control;
            this.tabs.Dock = System.Windows.Forms.DockStyle.Top;
            this.tabs.Font = new System.Drawing.Font("Tahoma", 11.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.tabs.ForeColor = System.Drawing.SystemColors.ControlText;
            this.tabs.Location = new System.Drawing.Point(0, 0);
            this.tabs.Name = "tabs";
            this.tabs.Size = new System.Drawing.Size(385, 36);
            this.tabs.TabIndex = 0;
            this.tabs.Paint += new System.Windows.Forms.PaintEventHandler(this.tabs_Paint);
            this.tabs.MouseDown += new System.Windows.Forms.MouseEventHandler(this.tabs_MouseDown);
            this.tabs.MouseLeave += new System.EventHandler(this.tabs_MouseLeave);
            this.tabs.MouseMove += new System.Windows.Forms.MouseEventHandler(this.tabs_MouseMove);
            this.tabs.MouseUp += new System.Windows.Forms.MouseEventHandler(this.tabs_MouseUp);
            this.tabs.Resize += new System.EventHandler(this.tabs_Resize);
            // 
            // effectsTimer
            // 
            this.effectsTimer.Interval = 10;
            this.effectsTimer.Tick += new System.EventHandler(this.effectsTimer_Tick);
            // 
            // tab
            // 
            this.tab.Controls.Add(this.emptyMsgLabel);
            this.tab.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tab.Location = new System.Drawing.Point(0, 36);
            this.tab.Name = "tab";
            this.tab.Size = new System.Drawing.Size(385, 285);
            this.tab.TabIndex = 2;
            // 
            // emptyMsgLabel
            // 
            this.emptyMsgLabel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right)));
            this.emptyMsgLabel.Font = new System.Drawing.Font("Tahoma", 14.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.emptyMsgLabel.ForeColor = System.Drawing.SystemColors.GrayText;
            this.emptyMsgLabel.Location = new System.Drawing.Point(0, 127);
            this.emptyMsgLabel.Name = "emptyMsgLabel";
            this.emptyMsgLabel.Size = new System.Drawing.Size(385, 31);
            this.emptyMsgLabel.TabIndex = 0;
            this.emptyMsgLabel.Text = "Нет вкладок для отображения";
            this.emptyMsgLabel.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // ExtTabControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.tab);
            this.Controls.Add(this.tabs);
            this.Name = "ExtTabControl";
            this.Size = new System.Drawing.Size(385, 321);
            this.tab.ResumeLayout(false);
            this.ResumeLayout(false);

        }
        #endregion
    }
}

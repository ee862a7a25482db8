/*
 * Draws a custom tab strip above a content panel and shows the content control of the selected
 * tab. Each tab is a TabItem that owns a close button, and an add button sits after the last tab;
 * all three derive from TabObject, which keeps a hover or press state and the point where the
 * object was last painted. Mouse events on the strip go through PerformMouseEvent, which hit-tests
 * against those painted points, updates states, selects tabs and lets a pressed tab be dragged to
 * reorder it. tabs_Paint lays tabs out left to right, shrinks them by a shared scale factor when
 * they overflow, draws into a back buffer and can extend the parent form's glass frame.
 * BeginUpdate and EndUpdate nest to merge several changes into one repaint, and a timer animates
 * tabs sliding into place after a reorder.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using System.ComponentModel;
using System.Linq;

namespace PlatformTools.ext
{
        /// <summary>
        /// Графический TabControl
        /// </summary>
        public sealed class ExtTabControl : BaseControl
        {
                /// <summary>
                /// Visual and interaction state shared by tabs, close buttons and the add button.
                /// </summary>
                public enum TabObjectState
                {
                        /// <summary>
                        /// Hidden objects are skipped by layout, painting and hit-testing; Active
                        /// is set while the mouse hovers over an object, and Pressed while the left
                        /// button is held on it.
                        /// </summary>
                        Hidden = 0, Normal = 1, Active = 2, Pressed = 3
                }

                #region Public Controls

                /// <summary>
                /// Strip across the top that all tabs and the add button are painted on; its height
                /// is resized to match the tab height during painting.
                /// </summary>
                public System.Windows.Forms.Panel tabs;

                #endregion
                #region Constants

                /// <summary>
                /// X is the horizontal run of each slanted tab edge and also the overlap between
                /// neighbouring tabs; Y is the left margin before the first tab and the gap before
                /// the add button.
                /// </summary>
                public static readonly Point SlopeOffset = new Point(8, 4);
                /// <summary>
                /// Inner padding of a tab: X on each side horizontally, Y above and below the text.
                /// </summary>
                public static readonly Point TextOffset = new Point(15, 3);

                /// <summary>
                /// Shared system pen used for every outline and border line; it must not be
                /// disposed.
                /// </summary>
                public static readonly Pen BorderPen = SystemPens.GrayText;

                /// <summary>
                /// Top colour of the selected tab's vertical gradient, also the colour the tab
                /// brushes are shifted toward.
                /// </summary>
                public static readonly Color GradientColor = SystemColors.Window;
                /// <summary>
                /// Bottom colour of the selected tab's gradient.
                /// </summary>
                public static readonly Color GradientColor2 = SystemColors.Control;

                /// <summary>
                /// Keys looked up in Images; the image list must contain these entries for the
                /// close and add buttons to draw.
                /// </summary>
                private const string IMAGE_KEY_CLOSE_HOVERED = "page_close_hovered";
                private const string IMAGE_KEY_CLOSE_NORMAL = "page_close_normal";
                private const string IMAGE_KEY_CLOSE_PRESSED = "page_close_pressed";
                private const string IMAGE_KEY_ADD_HOVERED = "page_add_hovered";
                private const string IMAGE_KEY_ADD_NORMAL = "page_add_normal";

                public const int IconOffset = 4;

                #endregion

                #region Properties

                /// <summary>
                /// Происходит когда активная вкладка меняет свой индекс
                /// </summary>
                public event EventHandler OnSelectedIndexChanged;
                /// <summary>
                /// Raised after AddTab or RemoveTab changes the number of tabs, while the update
                /// batch is still open.
                /// </summary>
                public event EventHandler OnTabCountChanged;

                /// <summary>
                /// Сообщение, отображаемое в пустом контроле
                /// </summary>
                public string EmptyMessage
                {
                        // Text shown by the label that appears only while there are no tabs.
                        get { return emptyMsgLabel.Text; }
                        set { emptyMsgLabel.Text = value; }
                }

                /// <summary>
                /// Отступ контейнера от краёв
                /// </summary>
                public int TabPadding
                {
                        // Padding.All reads -1 when the four sides differ, which is the case after
                        // the constructor sets a left padding of 1 only.
                        get { return tab.Padding.All; }
                        // Applies the same padding to all four sides of the content panel.
                        set { tab.Padding = new System.Windows.Forms.Padding(value); }
                }

                /// <summary>
                /// Supplies the close and add images and the image size used in every tab width and
                /// button size; it must be assigned before the strip is painted or hit-tested.
                /// </summary>
                public ImageList Images { get; set; }
                #endregion

                #region Constructor, Destructor & InitializeComponent

                /// <summary>
                /// Builds the child panels, then the tab list and add button, and hooks painting of
                /// the content panel.
                /// </summary>
                public ExtTabControl()
                {
                        InitializeComponent();

                        // No shrinking until the first layout decides the tabs overflow.
                        scale_factor = 1.0;

                        update_count = 0;
                        // -1 means no tab is selected; a new tab is not selected automatically.
                        selected_index = -1;
                        EnableEffects = true;

                        // Creates the back buffer for the initial strip size so the first paint
                        // has something to draw into.
                        tabs_Resize(null, null);

                        tab_items = new List<TabItem>();
                        // The add button starts Hidden; callers show it through NewPageButton.
                        append_btn = new AppendButton(this);

                        tab.Paint += new PaintEventHandler(tab_Paint);
                        // A one-pixel left padding keeps docked content clear of the left border
                        // line drawn in tab_Paint.
                        tab.Padding = new Padding(1, 0, 0, 0);
                        // DoubleBuffered у Panel защищённое, поэтому включаем его через отражение
                        tabs.GetType().GetProperty("DoubleBuffered", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).SetValue(tabs, true, null);

                        // Проверяем, работаем ли мы в режиме дизайнера
                        designtime = LicenseManager.UsageMode == LicenseUsageMode.Designtime;
                }

                /// <summary>
                /// Owns the timer so it is disposed together with the control.
                /// </summary>
                private System.ComponentModel.IContainer components = null;
                /// <summary>
                /// Runs the tab slide animation; it is enabled by painting whenever a tab still has
                /// an offset and disabled at the end of each tick.
                /// </summary>
                private System.Windows.Forms.Timer effectsTimer;
                /// <summary>
                /// Panel below the strip that hosts every tab's content control and the
                /// empty-message label.
                /// </summary>
                private System.Windows.Forms.Panel tab;
                private System.Windows.Forms.Label emptyMsgLabel;

                /// <summary>
                /// Disposes the component container, and with it the timer, when disposing
                /// explicitly.
                /// </summary>
                protected override void Dispose(bool disposing)
                {
                        if (disposing && components != null)
                        {
                                components.Dispose();
                        }
                        base.Dispose(disposing);
                }

                /// <summary>
                /// Creates and lays out the strip, the content panel, the empty-message label and
                /// the timer, and wires the strip's mouse, paint and resize handlers.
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
                        this.effectsTimer.Interval = 200;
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

                /// <summary>
                /// Opens a batch; while the counter is above zero Repaint does nothing.
                /// </summary>
                public void BeginUpdate()
                {
                        update_count++;
                }
                /// <summary>
                /// Closes one batch level and repaints once the outermost level closes, e.g. Begin,
                /// Begin, End (no paint), End (paint).
                /// </summary>
                public void EndUpdate()
                {
                        // An EndUpdate without a matching BeginUpdate throws rather than letting
                        // the counter go negative.
                        if (update_count == 0)
                                throw new InvalidOperationException("Not symetric call");

                        if (--update_count == 0)
                                Repaint();
                }
                /// <summary>
                /// Only the strip is invalidated; the content panel repaints on its own.
                /// </summary>
                public void Repaint()
                {
                        if (update_count == 0)
                                tabs.Invalidate();
                }

                /// <summary>
                /// Appends a tab for a content control and returns it; the tab is not selected and
                /// its content stays hidden until selected.
                /// </summary>
                public TabItem AddTab(Control content, string text = null, Image icon = null)
                {
                        if (text == null) text = string.Empty;
                        // Null text becomes an empty string, but null content is rejected.
                        if (content == null) throw new ArgumentNullException("content");

                        // The batch merges the tab addition, content parenting and event into a
                        // single strip repaint at EndUpdate.
                        BeginUpdate();
                        try
                        {
                                // Undocked content is made to fill the content panel; any other
                                // dock style is left as given.
                                if (content.Dock == DockStyle.None)
                                        content.Dock = DockStyle.Fill;

                                TabItem ti = new TabItem(this) { Text = text, Icon = icon };
                                // The tab is added to the list before Content is set, because the
                                // Content setter looks the tab up through the selected index.
                                tab_items.Add(ti);

                                ti.Content = content;

                                // The empty message is hidden only on the transition from zero to
                                // one tab.
                                if (tab_items.Count == 1)
                                {
                                        emptyMsgLabel.Visible = false;
                                }

                                tab.Invalidate();

                                // Handlers see the new count already, but the strip repaint
                                // happens only after they return.
                                if (OnTabCountChanged != null) OnTabCountChanged(this, EventArgs.Empty);

                                return ti;
                        }
                        finally
                        {
                                EndUpdate();
                        }
                }
                /// <summary>
                /// Removes a tab by position and keeps the selection pointing at a sensible tab.
                /// </summary>
                public void RemoveTab(int index, bool autoResetSelectedIndex = false)
                {
                        // Only indexes from 0 to TabCount - 1 are accepted.
                        if (index < 0 || index >= tab_items.Count) throw new ArgumentOutOfRangeException("index");

                        BeginUpdate();
                        try
                        {
                                // When the selected tab is removed, selection moves to the tab on
                                // its left, or to -1 when autoResetSelectedIndex is set or the
                                // removed tab was first; this goes through SelectedIndex so
                                // contents are hidden and shown and the event fires.
                                if (selected_index == index)
                                        SelectedIndex = autoResetSelectedIndex ? -1 : index - 1;
                                else if (selected_index > index)
                                        selected_index--;

                                // Clearing Content detaches the control from the content panel
                                // before the tab leaves the list.
                                tab_items[index].Content = null;
                                tab_items.RemoveAt(index);

                                // Remaining tabs may now fit at full width, so the next paint
                                // recomputes the scale factor.
                                scale_recalc_needed = true;

                                // The empty message comes back once the last tab is gone.
                                if (tab_items.Count == 0)
                                {
                                        emptyMsgLabel.Visible = true;
                                }

                                tab.Invalidate();

                                if (OnTabCountChanged != null) OnTabCountChanged(this, EventArgs.Empty);
                        }
                        finally
                        {
                                EndUpdate();
                        }
                }
                /// <summary>
                /// A tab that does not belong to this control yields index -1, which RemoveTab
                /// rejects with ArgumentOutOfRangeException.
                /// </summary>
                public void RemoveTab(TabItem tab) { RemoveTab(GetTabIndex(tab)); }
                /// <summary>
                /// Reference lookup; -1 when the tab is not in the list.
                /// </summary>
                public int GetTabIndex(TabItem tab) { return tab_items.IndexOf(tab); }
                /// <summary>
                /// Finds the first tab whose content has exactly this runtime type; derived types
                /// do not match.
                /// </summary>
                public int GetTabIndex(System.Type frameType)
                {
                        TabItem r = tab_items.FirstOrDefault(x => x.Content != null && x.Content.GetType() == frameType);
                        return r != null ? GetTabIndex(r) : -1;
                }
                /// <summary>
                /// Finds the tab hosting this exact control instance, or -1.
                /// </summary>
                public int GetTabIndex(Control frame)
                {
                        for (int i = 0; i < tab_items.Count; i++)
                                if (tab_items[i].Content == frame)
                                        return i;
                        return -1;
                }

                /// <summary>
                /// Passes 50 to GraphicHelper.ShiftColor when NativeMethods.IsXP is true and 0
                /// otherwise.
                /// </summary>
                static private Color ShiftColor(Color original, Color pattern) { return GraphicHelper.ShiftColor(original, pattern, NativeMethods.IsXP ? 50 : 0); }

                /// <summary>
                /// Fill for unselected tabs at rest and for the add button on glass; built once
                /// from system colours at type load.
                /// </summary>
                public static readonly SolidBrush BrushNormal = new SolidBrush(ShiftColor(SystemColors.GradientInactiveCaption, GradientColor));
                /// <summary>
                /// Fill for hovered or pressed unselected tabs and for the hovered or pressed add
                /// button.
                /// </summary>
                public static readonly SolidBrush BrushActive = new SolidBrush(ShiftColor(SystemColors.GradientActiveCaption, GradientColor));

                /// <summary>
                /// Base for everything drawn on the strip: holds a state, the point where it was
                /// last painted, and its click and state events.
                /// </summary>
                public abstract class TabObject
                {
                        /// <summary>
                        /// Backing field; only the State setter changes it, so every change goes
                        /// through PerformStateChanged.
                        /// </summary>
                        private TabObjectState state;

                        /// <summary>
                        /// Every object needs an owner control; ownerObject links a close button to
                        /// its tab and is null otherwise.
                        /// </summary>
                        protected TabObject(ExtTabControl owner, TabObject ownerObject)
                        {
                                if (owner == null) throw new ArgumentNullException("owner");

                                state = TabObjectState.Normal;
                                Owner = owner;
                                OwnerObject = ownerObject;
                                // Reset here marks the object as not yet painted, so hit-tests
                                // fail until the first paint sets a location.
                                Reset();
                        }

                        /// <summary>
                        /// Setting the same state again does nothing; a real change requests a
                        /// repaint and raises OnStateChanged.
                        /// </summary>
                        public TabObjectState State { get { return state; } set { if (state == value) return; state = value; PerformStateChanged(); } }

                        public object Tag { get; set; }

                        #region Public members

                        /// <summary>
                        /// Raised by PerformClick when the left button is released after pressing
                        /// on this object.
                        /// </summary>
                        public event EventHandler OnClick;
                        public event EventHandler OnStateChanged;

                        [Browsable(false)]
                        public ExtTabControl Owner { get; private set; }
                        [Browsable(false)]
                        public TabObject OwnerObject { get; private set; }
                        /// <summary>
                        /// Top-left point in strip coordinates from the most recent paint or layout
                        /// pass.
                        /// </summary>
                        [Browsable(false)]
                        public Point Location { get { return location; } }
                        /// <summary>
                        /// Size used by hit-testing and layout; derived classes compute it from the
                        /// image list and text.
                        /// </summary>
                        [Browsable(false)]
                        public virtual Size Bounds { get; set; }
                        /// <summary>
                        /// False until the object has been painted or laid out since construction
                        /// or the last Reset.
                        /// </summary>
                        [Browsable(false)]
                        public bool Initialized { get { return location.X != int.MinValue && location.Y != int.MinValue; } }

                        #endregion

                        #region Privates, Protecteds, Internals

                        /// <summary>
                        /// Set by Paint and by TabItem.PreparePaint; int.MinValue on both axes
                        /// means not painted.
                        /// </summary>
                        protected Point location;

                        // <param name="mouse_x">Graphics - независимая координата</param>
                        internal virtual void Paint(Graphics g, int base_x, int base_y) { location = new Point(base_x, base_y); }

                        /// <summary>
                        /// Default hit-test: the full rectangle from the painted point, with both
                        /// edges inclusive.
                        /// </summary>
                        protected virtual bool HitTest(int x, int y)
                        {
                                return x >= 0 && y >= 0 && x <= Bounds.Width && y <= Bounds.Height;
                        }
                        /// <summary>
                        /// Repaint is suppressed inside a batch, so several state changes inside
                        /// BeginUpdate and EndUpdate produce one paint.
                        /// </summary>
                        internal virtual void PerformStateChanged()
                        {
                                Owner.Repaint();
                                if (OnStateChanged != null) OnStateChanged(this, null);
                        }
                        /// <summary>
                        /// Event arguments are null here, not EventArgs.Empty.
                        /// </summary>
                        internal virtual void PerformClick() { if (OnClick != null) OnClick(this, null); }
                        /// <summary>
                        /// Puts the object back into the not-painted state so ScreenTest returns
                        /// false.
                        /// </summary>
                        internal virtual void Reset() { location = new Point(int.MinValue, int.MinValue); }


                        // <param name="mouse_x">Screen - независимая координата</param>
                        internal bool ScreenTest(int mouse_x, int mouse_y)
                        {
                                // Хардкод, ибо рисование по-другому не умеет
                                if (!Initialized)
                                        return false;

                                // Converts strip coordinates into coordinates relative to the
                                // painted point before hit-testing.
                                return HitTest(mouse_x - Location.X, mouse_y - Location.Y);
                        }

                        #endregion
                }

                #region Control subclasses;
                /// <summary>
                /// Round close image drawn on the selected tab; starts Hidden, so it only appears
                /// after a caller sets its State through TabItem.CloseButton.
                /// </summary>
                private class CloseButton : TabObject
                {
                        #region Constructor

                        public CloseButton(ExtTabControl owner, TabItem ownerObject)
                                : base(owner, ownerObject)
                        {
                                // Hidden close buttons are skipped by painting and keep that state
                                // through mouse handling.
                                State = TabObjectState.Hidden;
                        }

                        #endregion

                        #region Function Members

                        // <param name="mouse_x">Graphics - независимая координата</param>
                        internal override void Paint(Graphics g, int base_x, int base_y)
                        {
                                // The location is recorded before the state check, so a hidden
                                // close button painted once still counts as initialized.
                                base.Paint(g, base_x, base_y);
                                Image bmp = null;
                                // Each visible state picks its own image; Hidden draws nothing.
                                switch (State)
                                {
                                        case TabObjectState.Normal:
                                                bmp = Owner.Images.Images[IMAGE_KEY_CLOSE_NORMAL];
                                                break;
                                        case TabObjectState.Active:
                                                bmp = Owner.Images.Images[IMAGE_KEY_CLOSE_HOVERED];
                                                break;
                                        case TabObjectState.Pressed:
                                                bmp = Owner.Images.Images[IMAGE_KEY_CLOSE_PRESSED];
                                                break;
                                        default: return;
                                }
                                g.DrawImage(bmp, new Point(base_x, base_y));
                        }
                        /// <summary>
                        /// Accepts only points inside the circle inscribed in the image; with a
                        /// 16-pixel image the centre is (8, 8) and the radius 8, so the corner (0,
                        /// 0) at distance 11.3 misses.
                        /// </summary>
                        protected override bool HitTest(int x, int y)
                        {
                                if (!base.HitTest(x, y))
                                        return false;

                                Func<double, double> square = (v) => v * v;

                                return Math.Sqrt(square(x - Bounds.Width / 2) + square(y - Bounds.Width / 2))
                                    <= Bounds.Width / 2.0;
                        }

                        #endregion

                        #region Properties

                        /// <summary>
                        /// The close button is exactly one image from the image list.
                        /// </summary>
                        public override Size Bounds { get { return Owner.Images.ImageSize; } }

                        #endregion
                }

                /// <summary>
                /// Slanted add button drawn after the last tab; starts Hidden and is shown by
                /// callers through NewPageButton.
                /// </summary>
                private class AppendButton : TabObject
                {
                        #region Constructor

                        public AppendButton(ExtTabControl owner)
                                : base(owner, null) { State = TabObjectState.Hidden; }

                        #endregion

                        #region Function Members

                        // <param name="mouse_x">Graphics - независимая координата</param>
                        internal override void Paint(Graphics g, int base_x, int base_y)
                        {
                                // Nothing is drawn while hidden or when there are no tabs, and the
                                // location is left unchanged.
                                if (State == TabObjectState.Hidden || Owner.TabCount <= 0)
                                        return;

                                base.Paint(g, base_x, base_y);
                                Size s = this.Bounds;
                                int x = base_x, y = base_y;
                                // The slant is one pixel less than a tab's, so the button's edge
                                // sits inside the slope of the last tab.
                                int slope = SlopeOffset.X - 1;
                                int end = s.Width - slope;
                                // Parallelogram whose top edge starts at x and bottom edge starts
                                // one slope to the right, closed back at its first point for
                                // DrawLines.
                                Point[] pts = new Point[] {
                                                new Point(x + slope, y + s.Height),
                                                new Point(x, y),
                                                new Point(x + end, y),
                                                new Point(x + end + slope, y + s.Height),
                                                new Point(x + slope, y + s.Height)
                                        };
                                Image bmp = null;
                                Brush brush = BrushActive;

                                // Normal uses the plain image and a background only on glass;
                                // hovered and pressed use the hover image on the active fill.
                                switch (State)
                                {
                                        case TabObjectState.Normal:
                                                {
                                                        bmp = Owner.Images.Images[IMAGE_KEY_ADD_NORMAL];
                                                        if (FullPaint)
                                                                brush = BrushNormal;
                                                        break;
                                                }
                                        case TabObjectState.Pressed:
                                                {
                                                        // The pressed look moves only the image by one
                                                        // pixel; the outline points were computed before
                                                        // this shift.
                                                        x++; y++;
                                                        bmp = Owner.Images.Images[IMAGE_KEY_ADD_HOVERED];
                                                        break;
                                                }
                                        case TabObjectState.Active:
                                                {
                                                        bmp = Owner.Images.Images[IMAGE_KEY_ADD_HOVERED];
                                                        break;
                                                }
                                }

                                // At rest without glass only the image is drawn, with no
                                // background shape.
                                if (State != TabObjectState.Normal || FullPaint)
                                {
                                        g.FillPolygon(brush, pts);
                                        g.DrawLines(BorderPen, pts);
                                }

                                // The image is placed just inside the left slant and vertically
                                // centred, using the image width as its height.
                                g.DrawImage(bmp, new Point(x + slope + 1, y + s.Height / 2 - Owner.Images.ImageSize.Width / 2 + 1));
                        }
                        /// <summary>
                        /// Accepts the parallelogram shape: at y = 0 x may run from 0 to Width - 8,
                        /// and at the bottom row from 8 to Width.
                        /// </summary>
                        protected override bool HitTest(int x, int y)
                        {
                                if (!base.HitTest(x, y) || Owner.TabCount <= 0)
                                        return false;

                                // Inset falls linearly from SlopeOffset.X at the top row to 0 at
                                // row Height - 1.
                                int inset = (int)((1 - (float)y / (float)(Bounds.Height - 1)) * SlopeOffset.X);
                                if (x < SlopeOffset.X - inset || x > Bounds.Width - inset)
                                        return false;

                                // Даём полную уверенность проверки
                                return true;
                        }

                        #endregion

                        #region Properties

                        public override Size Bounds
                        {
                                // Image width plus a slope on each side, and the strip height less
                                // the top gap and 3 pixels; e.g. a 16-pixel image on a 25-pixel
                                // strip gives 32 by 18.
                                get { return new Size(Owner.Images.ImageSize.Width + SlopeOffset.X * 2, Owner.tabs.Height - SlopeOffset.Y - 3); }
                        }

                        /// <summary>
                        /// Set by tabs_Paint when the strip is drawn over an extended glass frame;
                        /// it makes the add button draw its background at rest and lets a press on
                        /// empty strip space go to the parent form.
                        /// </summary>
                        internal bool FullPaint { get; set; }

                        #endregion
                }
                #endregion

                #region Public classes

                /// <summary>
                /// One tab: its caption, optional icon, hosted content control and close button,
                /// plus the slide offset used by the reorder animation.
                /// </summary>
                public sealed class TabItem : TabObject
                {
                        #region Variables

                        /// <summary>
                        /// Measured caption size in pixels; set by PreparePaint and reset to
                        /// int.MinValue when the text changes.
                        /// </summary>
                        private Size text_size;

                        private TabObject button;
                        private System.Windows.Forms.Control content;
                        String text;

                        /// <summary>
                        /// Horizontal slide offset applied only when drawing; the timer steps it
                        /// toward 0.
                        /// </summary>
                        private int effect_offset;

                        private Image icon;

                        #endregion

                        #region Constructor

                        public TabItem(ExtTabControl owner)
                                : base(owner, null)
                        {
                                text = String.Empty;
                                // Every tab owns its own close button, hidden until a caller shows
                                // it.
                                button = new CloseButton(owner, this);
                        }

                        #endregion

                        #region Properties

                        /// <summary>
                        /// Hosts the control inside the owner's content panel; only the selected
                        /// tab's control is visible.
                        /// </summary>
                        public Control Content
                        {
                                get { return content; }
                                set
                                {
                                        // Assigning the same control again does nothing; otherwise
                                        // the previous control is detached first.
                                        if (content == value) return;
                                        if (content != null)
                                                content.Parent = null;

                                        content = value;

                                        if (content != null)
                                        {
                                                // Visibility is decided before parenting, so an
                                                // unselected content never flashes in the panel.
                                                content.Visible = Owner.selected_index >= 0 && Owner.tab_items[Owner.selected_index] == this;
                                                content.Parent = Owner.tab;
                                        }
                                }
                        }
                        /// <summary>
                        /// Null becomes an empty string; a real change resets the measured size and
                        /// location and asks the owner to recompute the scale factor, so hit-tests
                        /// on this tab fail until it is repainted.
                        /// </summary>
                        public String Text { get { return text; } set { if (value == null) value = string.Empty; if (value == text) return; text = value; Reset(); Owner.scale_recalc_needed = true; Owner.Repaint(); } }
                        /// <summary>
                        /// An icon adds its width plus 4 pixels to the tab width, so a change
                        /// forces a new scale factor.
                        /// </summary>
                        public Image Icon { get { return icon; } set { if (value == icon) return; icon = value; Owner.scale_recalc_needed = true; Owner.Repaint(); } }
                        /// <summary>
                        /// Position in the owner's list, or -1 after the tab has been removed.
                        /// </summary>
                        public int Index { get { return Owner.tab_items.IndexOf(this); } }
                        [Browsable(false)]
                        public TabObject CloseButton { get { return button; } }
                        /// <summary>
                        /// While effects are disabled the offset is forced to 0 on both read and
                        /// write, so no slide is drawn and the timer is never started.
                        /// </summary>
                        internal int EffectOffset { get { if (!Owner.EnableEffects) effect_offset = 0; return effect_offset; } set { if (!Owner.EnableEffects) effect_offset = 0; else effect_offset = value; } }

                        #endregion

                        #region Functions Members
                        /// <summary>
                        /// Layout step: measures the caption without wrapping and records the slot
                        /// position, which makes the tab initialized before Bounds is read.
                        /// </summary>
                        internal void PreparePaint(Graphics g, int base_x, int base_y)
                        {
                                SizeF text_size = g.MeasureString(Text, Owner.tabs.Font, int.MaxValue);
                                this.location = new Point(base_x, base_y);
                                // Fractional measurements are truncated to whole pixels.
                                this.text_size = new Size((int)text_size.Width, (int)text_size.Height);
                        }
                        // <param name="mouse_x">Graphics - независимая координата</param>
                        internal override void Paint(Graphics g, int base_x, int base_y)
                        {
                                // Hidden tabs and tabs not yet laid out by PreparePaint are never
                                // drawn.
                                if (State == TabObjectState.Hidden || !Initialized)
                                        return;

                                base.Paint(g, base_x, base_y);
                                Size s = this.Bounds;
                                // The slide offset moves only the drawing; the recorded location
                                // stays at the slot, so hit-testing ignores the animation.
                                int x = base_x + EffectOffset, y = base_y;
                                int slope = SlopeOffset.X;
                                int end = s.Width - slope;

                                // Tab outline from the bottom-left along the left slant, across a
                                // top with two small rounded corners, down the right slant to the
                                // bottom-right; it is left open at the bottom so the strip's base
                                // line shows through.
                                Point[] pts = new Point[] {
                                                new Point(x, y + s.Height),
                                        new Point(x + slope, y + 2),
                                        new Point(x + slope + 1, y + 1),
                                        new Point(x + slope + 3, y),
                                        new Point(x + end - 3, y),
                                        new Point(x + end - 1, y + 1),
                                        new Point(x  + end, y + 2),
                                        new Point(x + end + slope, y + s.Height),
                                };

                                // The selected tab gets a vertical gradient spanning the tab
                                // height plus 4, regardless of hover state.
                                if (Owner.selected_index >= 0 && Owner.tab_items[Owner.selected_index] == this)
                                        using (var gradient = new LinearGradientBrush(new Point(0, 0), new Point(0, s.Height + 4), GradientColor, GradientColor2))
                                                g.FillPolygon(gradient, pts);
                                else
                                {
                                        Brush brush = null;
                                        // Unselected tabs are filled by state; a Hidden state
                                        // returns without drawing anything more.
                                        switch (State)
                                        {
                                                case TabObjectState.Normal: brush = BrushNormal; break;
                                                case TabObjectState.Active: brush = BrushActive; break;
                                                case TabObjectState.Pressed: brush = BrushActive; break;
                                                default: return;
                                        }
                                        g.FillPolygon(brush, pts);
                                }

                                g.DrawLines(BorderPen, pts);

                                int offset = 0;
                                // The icon sits left of the text at the text padding, vertically
                                // centred, and pushes the text right by its width plus 4.
                                if (icon != null)
                                {
                                        g.DrawImage(icon, x + TextOffset.X + offset, y + s.Height / 2 - icon.Height / 2);
                                        offset += icon.Width + 4;
                                }

                                // The text rectangle excludes both paddings, the close button
                                // width and the icon; its width never falls below 1 so a squeezed
                                // tab still gets a valid rectangle.
                                g.DrawString(Text, Owner.tabs.Font, SystemBrushes.WindowText, new RectangleF(x + TextOffset.X + offset, y + TextOffset.Y, Math.Max(1, s.Width - TextOffset.X * 2 - button.Bounds.Width - offset), s.Height - TextOffset.Y * 2));

                                // Only the selected tab draws its close button, right-aligned
                                // inside the padding and centred vertically one pixel lower.
                                if (Owner.SelectedIndex == Index)
                                        button.Paint(g, x + s.Width - TextOffset.X - button.Bounds.Width, y + s.Height / 2 - button.Bounds.Height / 2 + 1);
                        }
                        /// <summary>
                        /// Accepts the trapezoid shape; with a height of 25, at y = 12 the inset is
                        /// (1 - 12 / 24) * 8 = 4, so x must lie in 4 to Width - 4.
                        /// </summary>
                        protected override bool HitTest(int x, int y)
                        {
                                if (!base.HitTest(x, y))
                                        return false;

                                int inset = (int)((1 - (float)y / (float)(Bounds.Height - 1)) * SlopeOffset.X);
                                if (x < inset || x > Bounds.Width - inset)
                                        return false;

                                // Даём полную уверенность проверки
                                return true;
                        }
                        /// <summary>
                        /// Also clears the measured text size so Bounds is not trusted until
                        /// PreparePaint runs again.
                        /// </summary>
                        internal override void Reset()
                        {
                                base.Reset();
                                text_size = new Size(int.MinValue, int.MinValue);
                        }

                        #endregion

                        #region Overrived Properties

                        /// <summary>
                        /// Width is (text + 2 * TextOffset.X + close button + 2 * image width +
                        /// icon and 4) times the owner's scale factor, height is text + 2 *
                        /// TextOffset.Y; e.g. text 60 with 16-pixel images at scale 1 gives 60 + 30
                        /// + 16 + 32 = 138.
                        /// </summary>
                        public override Size Bounds
                        {
                                get
                                {
                                        return new Size((int)((text_size.Width + TextOffset.X * 2 + button.Bounds.Width + Owner.Images.ImageSize.Width * 2 +
                                                (icon != null ? (icon.Width + 4) : 0)) * Owner.scale_factor),
                                                text_size.Height + TextOffset.Y * 2);
                                }
                        }

                        #endregion
                }
                #endregion

                #region Private variables
                /// <summary>
                /// Off-screen image for the strip, recreated at the strip size on each non-empty
                /// resize; painting is skipped while it is null.
                /// </summary>
                private Bitmap back_buffer;
                private List<TabItem> tab_items;
                /// <summary>
                /// Object under the held left button, or null; while set, mouse moves drag it
                /// instead of updating hover states.
                /// </summary>
                private TabObject pressed_obj;
                private AppendButton append_btn;

                /// <summary>
                /// Index of the selected tab, or -1 for none.
                /// </summary>
                private int selected_index;
                /// <summary>
                /// Nesting depth of BeginUpdate calls.
                /// </summary>
                private int update_count;
                /// <summary>
                /// In the designer the strip paints nothing.
                /// </summary>
                private bool designtime;
                /// <summary>
                /// Multiplier applied to every tab width: 1 when the tabs fit, otherwise the
                /// available width divided by the total tab width.
                /// </summary>
                private double scale_factor;
                /// <summary>
                /// Set by anything that changes tab widths or the strip width; the next paint
                /// recomputes scale_factor.
                /// </summary>
                private bool scale_recalc_needed;
                /// <summary>
                /// Strip x used as the origin of the current drag, rebased after each swap.
                /// </summary>
                private int drag_start;
                /// <summary>
                /// Current horizontal drag distance of the pressed tab from its slot.
                /// </summary>
                private int drag_offset;
                /// <summary>
                /// True once the pressed tab has actually moved; while true the add button is not
                /// drawn.
                /// </summary>
                private bool drag_offset_was;
                /// <summary>
                /// Height of the glass frame extension last applied: 0 when none, -1 to force it to
                /// be applied again.
                /// </summary>
                private int dwm_height;
                /// <summary>
                /// Whether the strip should be drawn over an extended glass frame.
                /// </summary>
                private bool dwm_enabled;
                #endregion

                #region Overrided Properties

                /// <summary>
                /// Вернёт индекс активной вкладки
                /// </summary>
                public int SelectedIndex
                {
                        // Reading returns the raw field, so -1 means nothing is selected.
                        get { return selected_index; }
                        set
                        {
                                // Assigning the current value does nothing, so the event fires
                                // only on real changes.
                                if (selected_index == value) return;
                                // Values at or above TabCount throw; negative values are stored
                                // and treated as no selection.
                                if (value >= tab_items.Count) throw new ArgumentOutOfRangeException("value");

                                // Чтоб слишком часто не дёргали, скрывая содержимое вкладок
                                if (selected_index >= 0 && tab_items[selected_index].Content != null)
                                        tab_items[selected_index].Content.Visible = false;

                                // The old tab's content is hidden before the field changes and the
                                // new one shown after, so at most one content is visible.
                                selected_index = value;

                                if (selected_index >= 0 && tab_items[selected_index].Content != null)
                                        tab_items[selected_index].Content.Visible = true;

                                // Handlers run before the strip repaint is requested.
                                if (OnSelectedIndexChanged != null) OnSelectedIndexChanged(this, EventArgs.Empty);

                                Repaint();
                        }
                }
                /// <summary>
                /// Говорит им, нужен ли их ExtTabControl чтобы он показывал весть свой задник в режиме AERO Glass
                /// </summary>
                public bool EnableAero
                {
                        // Glass only takes effect when the control sits at the very top of its
                        // parent and desktop composition is on.
                        get { return dwm_enabled; }
                        set
                        {
                                if (dwm_enabled == value) return;
                                // -1 differs from any real height and from 0, so the next paint
                                // applies or removes the frame extension.
                                dwm_height = -1;
                                dwm_enabled = value;
                                Repaint();
                        }
                }

                /// <summary>
                /// Возвращает число вкладок
                /// </summary>
                public int TabCount { get { return tab_items.Count; } }

                /// <summary>
                /// Кнопка отображаемая для добавления новой вкладки
                /// </summary>
                public TabObject NewPageButton { get { return append_btn; } }

                /// <summary>
                /// Включить визуальные эффекты, такие как перемещение вкладок.
                /// По умолчанию: Да
                /// </summary>
                public bool EnableEffects { get; set; }
                #endregion

                #region Index Drawers

                /// <summary>
                /// Read-only positional access; out-of-range indexes throw.
                /// </summary>
                public TabItem this[int index]
                {
                        get
                        {
                                if (index < 0 || index >= tab_items.Count) throw new ArgumentOutOfRangeException("index");
                                return tab_items[index];
                        }
                }

                #endregion

                #region Privates Control Events

                /// <summary>
                /// Lays out and draws every tab, the add button and the base line into the back
                /// buffer, then copies it to the screen.
                /// </summary>
                private void tabs_Paint(object sender, PaintEventArgs e)
                {
                        if (back_buffer == null || designtime) return;

                        // Cleared each paint; ExecuteWin7Paint sets it again when glass is in use.
                        append_btn.FullPaint = false;

                        // With activate false this only decides FullPaint; with activate true it
                        // also extends or resets the parent form's frame, calling VistaAeroGlass
                        // only when the wanted height differs from dwm_height.
                        Action<bool> ExecuteWin7Paint = (activate) =>
                                {
                                        // Requires a parent, Windows version 6.1 or later and
                                        // desktop composition.
                                        if (Parent != null && Environment.OSVersion.Version >= new Version(6, 1) && VistaAeroGlass.DwmCompositionEnabled)
                                        {
                                                if (dwm_enabled && Top == 0)
                                                {
                                                        if (activate && dwm_height != tabs.Height)
                                                        {
                                                                dwm_height = tabs.Height;
                                                                // Extends the frame down from the top of the form by
                                                                // the strip height.
                                                                VistaAeroGlass.DwmExtendFrame(ParentForm, new Rectangle(0, tabs.Height, 0, 0));
                                                        }
                                                        append_btn.FullPaint = true;
                                                }
                                                else if (activate && dwm_height != 0)
                                                {
                                                        dwm_height = 0;
                                                        // A zero rectangle removes the extension applied
                                                        // earlier.
                                                        VistaAeroGlass.DwmExtendFrame(ParentForm, new Rectangle(0, 0, 0, 0));
                                                }
                                        }
                                };

                        // The first call runs before drawing so the add button knows whether to
                        // draw its glass background.
                        ExecuteWin7Paint(false);

                        // Лажа с предварительным скалрованием, создаётся впечатление, что проще рисовать много раз, чем 1 раз запомнить координаты
                        // Ну, собственно, так и (поэтому?) оно и работает.
                        using (Graphics g = Graphics.FromImage(back_buffer))
                        {
                                // Cleared to transparent so areas not covered by tabs show the
                                // glass when the buffer is copied.
                                g.Clear(Color.Transparent);
                                g.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;

                                int x = 0;
                                // Runs at most twice: one pass at scale 1 to measure, and a second
                                // pass at the computed scale if the tabs overflow.
                                while (true)
                                {
                                        // A pending recalculation measures at full width first.
                                        if (scale_recalc_needed)
                                                scale_factor = 1;

                                        // Tabs start after the left margin and each next tab
                                        // starts one slope before the previous tab ends, so
                                        // neighbours overlap by SlopeOffset.X.
                                        x = SlopeOffset.Y;
                                        // X sums tab widths and Y counts laid-out tabs.
                                        Point PageArea = new Point(0, 0);

                                        for (int i = 0; i < tab_items.Count; i++)
                                        {
                                                // Hidden tabs take no space and are left not
                                                // initialized.
                                                if (tab_items[i].State == TabObjectState.Hidden) continue;

                                                tab_items[i].PreparePaint(g, x, 0);
                                                Size s = tab_items[i].Bounds;
                                                x += s.Width - SlopeOffset.X;
                                                PageArea.X += s.Width;
                                                PageArea.Y += 1;

                                                // The strip follows the tab height, and the content
                                                // panel is moved up one pixel so its top overlaps
                                                // the strip's base line.
                                                if (tabs.Height != s.Height)
                                                {
                                                        tabs.Height = s.Height;
                                                        tab.Top = s.Height - 1;
                                                        tab.Height = Height - tab.Top;
                                                }
                                        }

                                        if (scale_recalc_needed)
                                        {
                                                scale_recalc_needed = false;
                                                // Available width: strip width minus the left margin
                                                // and the add button width (or one slope when it is
                                                // hidden), plus one slope per tab for the overlap;
                                                // e.g. 385 wide, 3 tabs, hidden button gives 385 -
                                                // (8 - 24 + 8) = 393.
                                                int newWidth = tabs.Width - (SlopeOffset.Y * 2 - SlopeOffset.X * PageArea.Y +
                                                                ((append_btn.State != TabObjectState.Hidden) ? append_btn.Bounds.Width : SlopeOffset.X));

                                                // If the summed widths fit, layout stands; with 3
                                                // tabs of 150 (total 450) against 393, the scale
                                                // becomes 393 / 450, about 0.873, and the loop lays
                                                // out again.
                                                if (newWidth > PageArea.X)
                                                        break;
                                                else
                                                        scale_factor = (double)newWidth / (double)PageArea.X;
                                        }
                                        else
                                                break;
                                }

                                // The pressed tab is drawn shifted by the drag distance; others at
                                // their slot.
                                Action<int> PaintIndex = (index) =>
                                {
                                        if (pressed_obj != tab_items[index])
                                                tab_items[index].Paint(g, tab_items[index].Location.X, tab_items[index].Location.Y);
                                        else
                                                tab_items[index].Paint(g, tab_items[index].Location.X + drag_offset, tab_items[index].Location.Y);
                                };

                                // Unselected tabs are drawn from right to left so each lower index
                                // overlaps the one to its right.
                                for (int i = tab_items.Count - 1; i >= 0; i--)
                                        if (i != selected_index)
                                                PaintIndex(i);

                                // While a tab is being dragged the add button is not drawn; when
                                // tabs are shrunk it is pinned to the strip's right edge,
                                // otherwise placed after the last tab.
                                if (!(pressed_obj != null && pressed_obj is TabItem && drag_offset_was))
                                        append_btn.Paint(g, scale_factor < 1 ? (tabs.Width - append_btn.Bounds.Width - 2) : (x + SlopeOffset.Y), 3);
                                // Base line across the whole strip, drawn under the selected tab
                                // so that tab appears joined to the content.
                                g.DrawLine(BorderPen, new Point(0, tabs.Height - 1), new Point(tabs.Width, tabs.Height - 1));

                                // The selected tab is drawn last so it lies on top of both
                                // neighbours.
                                if (selected_index >= 0)
                                        PaintIndex(selected_index);

                                // Any tab still sliding starts the timer, which steps the offsets
                                // and disables itself.
                                foreach (TabItem ti in tab_items)
                                        if (ti.EffectOffset != 0)
                                        {
                                                effectsTimer.Enabled = true;
                                                break;
                                        }
                        }

                        // The second call applies or removes the frame extension now that the
                        // strip height is final.
                        ExecuteWin7Paint(true);

                        // On glass the target is cleared first so the transparent parts of the
                        // buffer stay transparent.
                        if (append_btn.FullPaint)
                                e.Graphics.Clear(Color.Transparent);
                        e.Graphics.DrawImage(back_buffer, 0, 0);
                }

                /// <summary>
                /// Zero-sized strips keep the previous buffer, since a bitmap cannot have a zero
                /// dimension.
                /// </summary>
                private void tabs_Resize(object sender, EventArgs e)
                {
                        if (tabs.Width <= 0 || tabs.Height <= 0) return;

                        back_buffer = new Bitmap(tabs.Width, tabs.Height);
                        // A new width changes the space available, so tab scaling is recomputed.
                        scale_recalc_needed = true;
                        Repaint();
                }

                /// <summary>
                /// One animation step: each offset moves 18 pixels toward 0, e.g. 50, then 32, then
                /// 14, then 0.
                /// </summary>
                private void effectsTimer_Tick(object sender, EventArgs e)
                {
                        // The repaint is only queued here, so it draws the offsets after this
                        // step; that paint re-enables the timer if any offset is still nonzero.
                        Repaint();

                        int step = 18;
                        foreach (TabItem ti in tab_items)
                        {
                                // Offsets within one step snap to 0 to avoid overshooting.
                                if (Math.Abs(ti.EffectOffset) <= step)
                                        ti.EffectOffset = 0;
                                else
                                        if (ti.EffectOffset > 0)
                                                ti.EffectOffset -= step;
                                        else
                                                if (ti.EffectOffset < 0)
                                                        ti.EffectOffset += step;
                        }

                        // The timer stops after each tick; painting restarts it while motion
                        // remains.
                        effectsTimer.Enabled = false;
                }

                /// <summary>
                /// Returns the index of the tab under a strip point, or -1.
                /// </summary>
                private int GetHoveredTab(int x, int y)
                {
                        int found = -1;

                        // No tab is reported until every shown tab has a painted location; a hidden
                        // tab is never painted.
                        for (int i = 0; i < tab_items.Count; i++)
                                if (!tab_items[i].Initialized && tab_items[i].State != TabObjectState.Hidden)
                                        return found;

                        // Records the index on a hit, so a later successful check replaces an
                        // earlier one.
                        Func<int, bool> performCheck = (index) =>
                                                {
                                                        if (!tab_items[index].ScreenTest(x, y))
                                                                return false;
                                                        found = index;
                                                        return true;
                                                };

                        // Among unselected tabs the first hit in index order wins, which matches
                        // lower indexes being drawn on top.
                        for (int i = 0; i < tab_items.Count; i++)
                                if (i != selected_index && performCheck(i))
                                        break;

                        // The selected tab is drawn above everything, so a hit on it overrides any
                        // neighbour.
                        if (selected_index >= 0)
                                performCheck(selected_index);

                        return found;
                }

                /// <summary>
                /// Central mouse handler for the strip, driven by move, leave, down and up.
                /// </summary>
                private void PerformMouseEvent(int x, int y, int action = 0) // 0 - None, 1 - Down, 2 - Up
                {
                        // While an object is held, moves drag it and the release clicks it; hover
                        // states are not updated.
                        if (pressed_obj != null)
                        {
                                // Release: the click is raised without testing where the button
                                // was released.
                                if (action == 2) // Отпустил
                                {
                                        // The dropped tab keeps its drag distance as a slide
                                        // offset, so it animates back into its slot.
                                        if (pressed_obj is TabItem) (pressed_obj as TabItem).EffectOffset = drag_offset;

                                        // State change and click handlers share one batch and one
                                        // repaint.
                                        BeginUpdate();
                                        try
                                        {
                                                pressed_obj.State = TabObjectState.Normal;
                                                pressed_obj.PerformClick();
                                        }
                                        finally
                                        {
                                                EndUpdate();
                                        }
                                        pressed_obj = null;
                                }
                                else if (pressed_obj is TabItem)
                                {
                                        // Drag distance since the press or the last swap.
                                        drag_offset = x - drag_start;

                                        int drag_index = tab_items.IndexOf(pressed_obj as TabItem);

                                        // Swaps the dragged tab with its neighbour in direction dx
                                        // once the drag passes half the neighbour's width plus one
                                        // slope; a 120-wide neighbour needs more than 64 pixels.
                                        Action<int> DraggingStep = (dx) =>
                                                {
                                                        if ((tab_items[drag_index + dx].Bounds.Width + SlopeOffset.X) / 2 < drag_offset * dx)
                                                        {
                                                                tab_items[drag_index] = tab_items[drag_index + dx];
                                                                tab_items[drag_index + dx] = pressed_obj as TabItem;
                                                                // Selection follows the dragged tab to its new
                                                                // position without raising the event.
                                                                selected_index = drag_index + dx;
                                                                // Rebases the drag origin so drag_offset measures
                                                                // from the slot the tab now occupies, keeping the
                                                                // pointer at the same spot on the tab.
                                                                drag_start = tab_items[drag_index].Location.X + (x - (pressed_obj as TabItem).Location.X) - dx;
                                                                if (dx > 0)
                                                                {
                                                                        // Moving right, the dragged tab's new slot starts
                                                                        // further left by the width difference between the
                                                                        // two tabs, so the origin shifts by it.
                                                                        drag_start += tab_items[drag_index].Bounds.Width - (pressed_obj as TabItem).Bounds.Width;
                                                                        // The swapped neighbour starts drawn where it was
                                                                        // and slides by the dragged tab's width less the
                                                                        // overlap into its new slot.
                                                                        tab_items[drag_index].EffectOffset = (pressed_obj as TabItem).Bounds.Width - SlopeOffset.X;
                                                                }
                                                                else
                                                                {
                                                                        tab_items[drag_index].EffectOffset = -(pressed_obj as TabItem).Bounds.Width + SlopeOffset.X;
                                                                }
                                                                drag_offset = x - drag_start;
                                                        }
                                                };


                                        // The first tab cannot move left and the last cannot move
                                        // right; their drag distance is clamped to 0.
                                        if (drag_offset < 0)
                                        {
                                                if (drag_index <= 0) drag_offset = 0;
                                                else DraggingStep(-1);
                                        }
                                        else if (drag_offset > 0)
                                        {
                                                if (drag_index >= tab_items.Count - 1) drag_offset = 0;
                                                else DraggingStep(1);
                                        }

                                        // Once set, this stays true until the next press.
                                        if (drag_offset != 0)
                                                drag_offset_was = true;

                                        Repaint();
                                }
                        }
                        else
                        {
                                // Hover mode: finds the tab under the point, then rebuilds all
                                // hover states inside one batch.
                                int current_hovered_index = GetHoveredTab(x, y);

                                BeginUpdate();
                                try
                                {
                                        // FullDuplex проверка
                                        for (int i = 0; i < tab_items.Count; i++)
                                                if (tab_items[i].State != TabObjectState.Hidden)
                                                {
                                                        // Each shown tab becomes Active if hovered,
                                                        // otherwise Normal; shown close buttons reset to
                                                        // Normal and are re-activated below only when hit.
                                                        tab_items[i].State = (i == current_hovered_index) ? TabObjectState.Active : TabObjectState.Normal;
                                                        if (tab_items[i].CloseButton.State != TabObjectState.Hidden)
                                                                tab_items[i].CloseButton.State = TabObjectState.Normal;
                                                }

                                        if (append_btn.State != TabObjectState.Hidden)
                                                append_btn.State = TabObjectState.Normal;

                                        // Off every tab, the point may still be on the add button.
                                        if (current_hovered_index < 0) // Выделения не найдено, значит это может быть кнопка добавления
                                        {
                                                if (append_btn.State == TabObjectState.Hidden || !append_btn.ScreenTest(x, y))
                                                {
                                                        // A press on empty strip space over glass passes the
                                                        // parent form's handle to
                                                        // NativeMethods.DefaultCaptureCaption.
                                                        if (action == 1 && append_btn.FullPaint)
                                                        {
                                                                // Захват у ParentForm
                                                                PlatformTools.ext.NativeMethods.DefaultCaptureCaption(ParentForm.Handle);
                                                        }

                                                        return;
                                                }
                                                append_btn.State = TabObjectState.Active;

                                                // Moves only update hover; a press also captures the
                                                // button.
                                                if (action != 1)
                                                        return;

                                                if (append_btn.State == TabObjectState.Active)
                                                {
                                                        pressed_obj = append_btn;
                                                        pressed_obj.State = TabObjectState.Pressed;
                                                }
                                        }
                                        else
                                        {
                                                // The close button reacts only on the selected tab,
                                                // the same tab that draws it.
                                                if (tab_items[current_hovered_index].CloseButton.State != TabObjectState.Hidden
                                                        && SelectedIndex == current_hovered_index && tab_items[current_hovered_index].CloseButton.ScreenTest(x, y))
                                                        tab_items[current_hovered_index].CloseButton.State = TabObjectState.Active;

                                                // Only a press continues past hover handling.
                                                if (action != 1)
                                                        return;

                                                // A press on an active close button captures it;
                                                // otherwise the press selects the tab and starts
                                                // tracking a possible drag from this x.
                                                if (tab_items[current_hovered_index].CloseButton.State == TabObjectState.Active)
                                                        pressed_obj = tab_items[current_hovered_index].CloseButton;
                                                else
                                                {
                                                        SelectedIndex = current_hovered_index;
                                                        pressed_obj = tab_items[current_hovered_index];

                                                        drag_start = x;
                                                        drag_offset = 0;
                                                        drag_offset_was = false;
                                                }
                                                // The pressed object shows its pressed look until
                                                // release.
                                                pressed_obj.State = TabObjectState.Pressed;
                                        }
                                }
                                finally
                                {
                                        EndUpdate();
                                }
                        }
                }

                #endregion

                #region UI Events
                /// <summary>
                /// Plain moves only update hover, or drag while something is held.
                /// </summary>
                private void tabs_MouseMove(object sender, MouseEventArgs e)
                {
                        PerformMouseEvent(e.X, e.Y, 0);
                }
                private void tabs_MouseLeave(object sender, EventArgs e)
                {
                        // (-1, -1) lies outside every object, so leaving with nothing held returns
                        // hover states to Normal.
                        PerformMouseEvent(-1, -1, 0);
                }
                private void tabs_MouseUp(object sender, MouseEventArgs e)
                {
                        // Only the left button presses, drags and clicks.
                        if (e.Button != MouseButtons.Left)
                                return;
                        PerformMouseEvent(e.X, e.Y, 2);
                }
                private void tabs_MouseDown(object sender, MouseEventArgs e)
                {
                        if (e.Button != MouseButtons.Left)
                                return;
                        PerformMouseEvent(e.X, e.Y, 1);
                }
                #endregion

                /// <summary>
                /// Paints the content panel's background and its border lines.
                /// </summary>
                private void tab_Paint(object sender, PaintEventArgs e)
                {
                        // чтобы закрасить белый фон (вдруг под content не бывает отрисовки фона, а так перекроет белое)
                        OnPaint(e);

                        // With no tabs only the background and empty message are shown, without
                        // borders.
                        if (tab_items.Count <= 0)
                                return;

                        // Left border of the content area, continuing down from the strip.
                        e.Graphics.DrawLine(BorderPen, new Point(0, 0), new Point(0, tab.Height));
                        // Bottom border across the content area.
                        e.Graphics.DrawLine(BorderPen, new Point(0, tab.Height - 1), new Point(tab.Width, tab.Height - 1));
                }
        }
}

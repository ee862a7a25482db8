/*
 * Provides GDI pixel drawing through a cached device-context handle, RGB and HSV colour
 * arithmetic, a helper that hides and re-shows TabControl pages in their cached order, a
 * borderless modal wait window, and a tree-plus-property-grid editor for a MarkerModel. The wait
 * window hands the work delegate to UiBackgroundProcess and polls, for up to half a second, a
 * captured variable that the completion callback clears; only if the work is still running does it
 * open the dialog, which that callback later closes. The editor keeps the tree, the property grid
 * and the context menu in step through the shared model field and the item remembered when the
 * menu opened.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Forms;
using System.Drawing;
using System.Threading;

namespace PlatformTools
{
        /// <summary>
        /// Вспомогательный класс для работы с изображениями
        /// </summary>
            public static class GraphicHelper
            {
                /// <summary>
                /// Задаёт цвет пикселя
                /// </summary>
                /// <param name="_this">Экземпляр Graphics</param>
                /// <param name="handle">Идентификатор контекста устройства</param>
                /// <param name="x">Координата по ширине</param>
                /// <param name="y">Координата по высоте</param>
                /// <param name="colorRef">Цвет</param>
                public static void SetPixel(this Graphics _this, ref PixelHandle handle, int x, int y, uint colorRef)
                {
                    // The handle passed by ref caches an HDC across calls, so drawing many pixels
                    // does not fetch a new one each time; if the cached handle came from a
                    // different Graphics it is released and replaced. The caller must still call
                    // Release or Dispose after the last pixel, because the HDC stays taken from
                    // the Graphics until then.
                    if (handle != null && !ReferenceEquals(handle.owner, _this))
                    {
                        handle.Release();
                        handle = null;
                    }

                    if (handle == null)
                        handle = new PixelHandle { hdc = _this.GetHdc(), owner = _this };

                    // colorRef is expected in the layout produced by ColorToColorRef, with red in
                    // the low byte.
                    NativeMethods.SetPixel(handle.hdc, x, y, colorRef);
                }

                /// <summary>
                /// Обёртка для хэндлера контекста устройства
                /// </summary>
                public sealed class PixelHandle : IDisposable
                {
                    /// <summary>
                    /// Meaningful only while owner is non-null; it is not cleared on release.
                    /// </summary>
                    internal IntPtr hdc;
                    internal Graphics owner;

                    /// <summary>
                    /// Высвобождает Graphics
                    /// </summary>
                    public void Release()
                    {
                        // A second Release is a no-op because owner is cleared after the first
                        // one.
                        if (owner == null)
                            return;

                        owner.ReleaseHdc(hdc);
                        owner = null;
                    }

                    void IDisposable.Dispose()
                    {
                        Release();
                    }
                }

                /// <summary>
                /// Конвертирует цвет Color в 32битный вариант
                /// </summary>
                /// <param name="color">Исходный цвет</param>
                public static uint ColorToColorRef(Color color)
                {
                    // Packs the colour as 0x00BBGGRR and drops alpha; for example R=0x12, G=0x34,
                    // B=0x56 gives 0x00563412.
                    return (((uint)color.B << 0x10) | ((uint)color.G << 8) | (uint)color.R);
                }

                /// <summary>
                /// Высчитывает цвет смещённый от sourceColor в сторону destColor
                /// </summary>
                /// <param name="sourceColor">Исходный цвет</param>
                /// <param name="destColor">Цвет назначения</param>
                /// <param name="precent">Проценты смещения</param>
                /// <returns></returns>
                public static Color ShiftColor(Color sourceColor, Color destColor, int precent)
                {
                    // Both 0 and 100 are allowed; 0 returns the source RGB and 100 returns the
                    // destination RGB.
                    if (precent < 0 || precent > 100)
                        throw new ArgumentOutOfRangeException("precent");

                    int[] sVals = new int[] { sourceColor.R, sourceColor.G, sourceColor.B }, 
                        dVals = new int[] { destColor.R, destColor.G, destColor.B };

                    // Each channel moves by the truncated fraction of the gap, so results stay
                    // between the two inputs. For example, 10 toward 200 at 50% gives 10 + 95 =
                    // 105, and 200 toward 10 at 33% gives 200 + (int)(-62.7) = 138. Both colours'
                    // alpha is ignored and the result is opaque.
                    for (int i = 0; i < 3; i++)
                        sVals[i] += (int)((dVals[i] - sVals[i]) * ((float)precent / 100));

                    return Color.FromArgb(sVals[0], sVals[1], sVals[2]);
                }

                /// <summary>
                /// Конвертирует цвет в формате HSV в Color
                /// </summary>
                /// <param name="h">Тон в градусах</param>
                /// <param name="s">Насыщенность от 0 до 1</param>
                /// <param name="v">Значение от 0 до 1</param>
                /// <returns></returns>
                public static Color HsvToColor(double h, double s, double v)
                {
                    // Wraps the hue into [0, 360); for example -30 becomes 330 and 720 becomes 0.
                    while (h < 0)
                        h += 360;

                    while (h >= 360)
                        h -= 360;

                    double r, g, b;
                    // Zero or negative value gives black regardless of hue; zero or negative
                    // saturation gives a grey of level v.
                    if (v <= 0)
                    {
                        r = 0;
                        g = 0;
                        b = 0;
                    }
                    else if (s <= 0)
                    {
                        r = v;
                        g = v;
                        b = v;
                    }
                    else
                    {
                        // i is the 60-degree sector and f the position inside it. For example,
                        // h=150, s=1, v=1 gives hf=2.5, i=2, f=0.5, p=0, q=0.5 and t=0.5, so case
                        // 2 yields r=0, g=1, b=0.5.
                        double hf = h / 60.0, f, p, q, t;
                        int i = (int)Math.Floor(hf);
                    
                        f = hf - i;
                        p = v * (1 - s);
                        q = v * (1 - (s * f));
                        t = v * (1 - (s * (1 - f)));

                        switch (i)
                        {
                            case 0:
                                r = v;
                                g = t;
                                b = p;
                                break;

                            case 1:
                                r = q;
                                g = v;
                                b = p;
                                break;

                            case 2:
                                r = p;
                                g = v;
                                b = t;
                                break;

                            case 3:
                                r = p;
                                g = q;
                                b = v;
                                break;

                            case 4:
                                r = t;
                                g = p;
                                b = v;
                                break;

                            case 5:
                                r = v;
                                g = p;
                                b = q;
                                break;

                            // Cases 6 and -1 repeat sectors 0 and 5 so that a sector index just
                            // outside 0..5 wraps around; any other index falls to grey.
                            case 6:
                                r = v;
                                g = t;
                                b = p;
                                break;

                            case -1:
                                r = v;
                                g = p;
                                b = q;
                                break;

                            default:
                                r = v;
                                g = v;
                                b = v;
                                break;
                        }
                    }

                    // Scales each channel by 255, truncates, and clamps to 0..255; for example 0.5
                    // becomes 127.
                    Func<int, int> toByte = xx => xx < 0 ? 0 : xx > 0xff ? 0xff : xx;
                    return Color.FromArgb(toByte((int)(r * 0xff)), toByte((int)(g * 0xff)), toByte((int)(b * 0xff)));
                }
            }

    /// <summary>
    /// Вспомогательный класс для управления отображением TabControl
    /// </summary>
    public sealed class TabControlSwitcher
    {
        private readonly TabControl control;
        /// <summary>
        /// Reference order of every page seen so far, hidden pages included; reinsertion positions
        /// come from indexes in this list.
        /// </summary>
        private readonly List<TabPage> pages;

        /// <summary>
        /// Создаёт экземпляр класса
        /// </summary>
        /// <param name="control">Управляемый TabControl</param>
        public TabControlSwitcher(TabControl control)
        {
            if (control == null)
                throw new ArgumentNullException("control");

            this.control = control;
            pages = new List<TabPage>();
            RefreshCachedPages();
        }

        /// <summary>
        /// A null page throws IndexOutOfRangeException; a page not yet cached is appended, so it
        /// sorts after every known page.
        /// </summary>
        private void CheckPage(TabPage page)
        {
            if (page == null)
                throw new IndexOutOfRangeException("page is null");

            if (pages.IndexOf(page) < 0)
                pages.Add(page);
        }

        /// <summary>
        /// Возвращает или задаёт видимость страницы
        /// </summary>
        /// <param name="page">Страница</param>
        public bool this[TabPage page]
        {
            get
            {
                // Reading visibility also registers an unknown page in the cache.
                CheckPage(page);
                return control.TabPages.Contains(page);
            }

            set
            {
                // Returns early when the page is already in the requested state, so showing a
                // visible page does not insert it twice.
                if (this[page] == value)
                    return;

                if (!value)
                {
                    control.TabPages.Remove(page);
                    return;
                }

                // Ищет место куда вставить страницу, чтобы они соответствовали своим places

                int select, pi = pages.IndexOf(page), count = control.TabCount;
                // Inserts before the first visible tab whose cached index is greater than this
                // page's. With the cache [A,B,C,D] and visible [A,D], showing C (pi=2) stops at D
                // (index 3), so select=1 and the result is [A,C,D].
                for (select = 0; select < count; select++)
                    if (pages.IndexOf(control.TabPages[select]) > pi)
                        break;

                control.TabPages.Insert(select, page);
                // Selects the inserted page only when nothing was selected or it became the first
                // tab.
                if (control.SelectedIndex < 0 || select == 0)
                    control.SelectedIndex = select;
            }
        }

        /// <summary>
        /// Обновляет кешированный список страниц
        /// </summary>
        public void RefreshCachedPages()
        {
            // Rebuilds the order from the currently visible tabs only, so hidden pages lose their
            // place and are re-appended at the end if shown later.
            pages.Clear();
            pages.AddRange(control.TabPages.Cast<TabPage>());
        }

        /// <summary>
        /// Скрывает все страницы
        /// </summary>
        public void HideAll()
        {
            // Removes the first tab repeatedly until TabCount reaches zero; the cache keeps their
            // order for later re-showing.
            while (control.TabCount > 0)
                this[control.TabPages[0]] = false;
        }
    }

    /// <summary>
    /// Форма для отображения загрузки
    /// </summary>
    public sealed partial class LoadingForm : Form
    {
        /// <summary>
        /// Set only by the completion callback, so the user cannot close the dialog while the work
        /// runs.
        /// </summary>
        private bool allowClose;

        private LoadingForm()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Возвращает или задаёт текст выполняемого действия
        /// </summary>
        public string ActionName
        {
            get { return actionLabel.Text; }
            set { actionLabel.Text = value; }
        }

        /// <summary>
        /// Отображает окно ожидания с задачей, которая выполняется в отдельном потоке
        /// </summary>
        /// <param name="invokeContext">Контрол, в контексте которого создаётся поток</param>
        /// <param name="executeProc">Delegate выполняемой процедуры</param>
        /// <param name="threadName">Имя потока</param>
        /// <param name="actionName">Имя выполняемого действия</param>
        public static bool Show(Control invokeContext, Action executeProc, string threadName, string actionName = null)
        {
            if (executeProc == null)
                throw new ArgumentNullException("executeProc");

            // Stays false unless the completion callback reports true.
            bool success = false;
            LoadingForm form = null;

            // Создаёт независимый поток
            UiBackgroundProcess process = null;
            // The callback closes the form if it is already shown, clears process (which the wait
            // loop polls), and records the completion flag; all three are captured locals shared
            // with this method.
            process = new UiBackgroundProcess(invokeContext, executeProc, null, new Action<bool>((bool complete) =>
            {
                if (form != null)
                {
                    // Закрывает форму, когда поток завершает свою работу
                    form.allowClose = true;
                    form.Close();
                }

                process = null;
                success = complete;
            }), threadName, false);

            // Прерывает согласно процесу своё выполнение для обработки событий
            Action dpWait = new Action(() =>
            {
                // Pumps messages only when running on the control's thread, so callbacks
                // marshalled to this thread can run during the wait; each pass sleeps 10 ms.
                if (!invokeContext.InvokeRequired)
                    Application.DoEvents();

                System.Threading.Thread.Sleep(10);
            });

            // Ждёт полсекунды прежде, чем показать форму с информацией о процессе
            DateTime timeBegin = DateTime.Now;
            // Short tasks that finish within 500 ms never show the dialog.
            while (process != null && DateTime.Now.Subtract(timeBegin).TotalMilliseconds < 500)
                dpWait();

            // ShowDialog blocks until the callback sets allowClose and closes the form.
            if (process != null)
            {
                // Вызывает форму
                using (form = new LoadingForm())
                {
                    if (actionName != null)
                        form.ActionName = actionName;

                    form.ShowDialog();
                }
            }
            // False when the work did not report completion, or when the callback never ran.
            return success;
        }

        private void LoadingForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            // Cancels every close request until allowClose is set.
            e.Cancel = !allowClose;
        }
    }

    /// <summary>
    /// Редактор модели прибора
    /// </summary>
    public sealed partial class MarkerModelEditor : UserControl
    {
        private MarkerModel model;

        public MarkerModelEditor()
        {
            InitializeComponent();

            // Node text is the item's ToString result.
            chTreeMain.AspectGetter += x => x.ToString();

            // Получение рисунка ноды согласно её типу
            chTreeMain.ImageGetter += x =>
            {
                // Returns indexes into treeImageList, whose six keys are set in this order in the
                // designer; any other item type throws.
                if (x is MarkerModel.Device)
                    return 0;

                if (x is MarkerModel.Version)
                    return 1;

                if (x is MarkerModel.Group)
                    return 2;

                if (x is MarkerModel.Parameter)
                    return 3;

                if (x is MarkerModel.Wideband)
                    return 4;

                if (x is MarkerModel.Narrowband)
                    return 5;

                throw new ArgumentOutOfRangeException("x");
            };

            // Параметр не имеют Нод
            treeView.CanExpandGetter = x => !(x is MarkerModel.Parameter);

            // Every node is treated as a MarkerModel.BaseItem, and its Childs collection supplies
            // the children.
            treeView.ChildrenGetter += x => ((MarkerModel.BaseItem)x).Childs;

            // Вырубает отрисовку линий и кнопок на дереве
            treeView.TreeColumnRenderer = new BrightIdeasSoftware.TreeListView.TreeRenderer { IsShowLines = false };
        }

        /// <summary>
        /// Возвращает или задаёт модель прибора
        /// </summary>
        [Browsable(false)]
        public MarkerModel Model
        {
            get { return model; }

            set
            {
                // Это защитит от постоянной перезагрузки дерева при Collapse/Expand
                if (object.ReferenceEquals(model, value))
                    return;

                // A new model replaces the roots, expands everything, then collapses each device,
                // so its inner nodes have been expanded but stay hidden under collapsed devices.
                model = value;
                SyncRoots();
                treeView.ExpandAll();

                if (ModelReady)
                    // Сворачивает всё кроме свободного параметра
                    foreach (MarkerModel.Device di in model.Devices)
                        treeView.Collapse(di);
            }
        }

        private bool ModelReady
        {
            get { return model != null; }
        }

        // Вернёт выбранный элемент MarkerModel или root
        private MarkerModel.BaseItem SelectedItem
        {
            // Falls back to model.Root when the grid shows nothing, so the menu still offers
            // adding a device with no tree item selected.
            get { return !ModelReady ? null :
                (MarkerModel.BaseItem)(itemPropertyGrid.SelectedObject ?? model.Root) ; }
        }

        private void SyncRoots()
        {
            // Only the devices are shown as roots; the root item itself never appears in the tree.
            treeView.Roots = ModelReady ? model.Devices : null;
        }

        private void treeView_SelectionChanged(object sender, EventArgs e)
        {
            // The grid edits the tree's selected object directly.
            itemPropertyGrid.SelectedObject = treeView.SelectedObject;
        }

        /// <summary>
        /// Rebuilds the tree so that edited names and structure appear.
        /// </summary>
        private void itemPropertyGrid_PropertyValueChanged(object s, PropertyValueChangedEventArgs e)
        {
            // Обновляет дерево после внесения изменений
            treeView.RebuildAll(true);
        }

        #region Обработка контекст-меню дерева

        /// <summary>
        /// Remembered when the menu opens, so the click handler acts on the item that was current
        /// then.
        /// </summary>
        private MarkerModel.BaseItem lastSelectedItem;

        private void treeMenu_Opening(object sender, System.ComponentModel.CancelEventArgs e)
        {
            lastSelectedItem = SelectedItem;
            // With no model there is no target, so the menu does not open.
            e.Cancel = lastSelectedItem == null;

            if (e.Cancel)
                return;

            // The root offers only adding a device, a Band offers adding a version, and a Version
            // or Group offers adding a group or parameter; removal is hidden for the root and for
            // Band items.
            bool isRoot = lastSelectedItem is MarkerModel.RootItem;
            cmRemoveItem.Visible = !isRoot && !(lastSelectedItem is MarkerModel.Band);
            cmAddDevice.Visible = isRoot;
            cmAddVersion.Visible = lastSelectedItem is MarkerModel.Band;

            bool devItem = lastSelectedItem is MarkerModel.Version || lastSelectedItem is MarkerModel.Group;
            cmAddGroup.Visible = devItem;
            cmAddParam.Visible = devItem;
        }

        private void TreeContextMenu_Click(object sender, EventArgs e)
        {
            // New items are attached by setting Parent to the remembered item, and removal
            // detaches by setting Parent to null.
            MarkerModel.BaseItem item = null;
            if (sender == cmAddDevice)
                item = new MarkerModel.Device();

            else if (sender == cmAddVersion)
                item = new MarkerModel.Version();

            else if (sender == cmAddGroup)
                item = new MarkerModel.Group();

            else if (sender == cmAddParam)
                item = new MarkerModel.Parameter();

            else if (sender == cmRemoveItem)
                lastSelectedItem.Parent = null;
            
            if (item != null)
                item.Parent = lastSelectedItem;

            // Roots are reassigned so that a new device under the root, or a removed one, shows up
            // in the tree.
            SyncRoots();
            if (item != null)
            {
                // Expands the parent so the new item is visible, then selects it; otherwise the
                // grid is refreshed from the current tree selection.
                treeView.Expand(lastSelectedItem);
                treeView.SelectedObject = item;
            }
            else
                treeView_SelectionChanged(treeView, EventArgs.Empty);
        }
        #endregion
    }
}

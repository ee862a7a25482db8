/*
 * Lets pages of a TabControl be hidden and shown again while keeping their original order. The
 * cached page list records that order and still holds hidden pages. The indexer hides a page by
 * removing it from TabPages and shows it by inserting it before the first visible page that comes
 * later in the cache. Pages first seen by the indexer are appended to the cache, so they sort
 * last.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

namespace PlatformTools
{
    /// <summary>
    /// Класс расширения TabControl с поддержкой скрытия\восстановления страниц
    /// </summary>
    public sealed class TabControlSwitcher
    {
        private readonly TabControl control;
        /// <summary>
        /// Reference order for reinsertion; RefreshCachedPages rebuilds it from visible pages only,
        /// so hidden pages drop out until accessed again.
        /// </summary>
        private readonly List<TabPage> pages;

        /// <summary>
        /// Создает представителя TabControl
        /// </summary>
        /// <param name="control">Исходный элемент TabControl</param>
        public TabControlSwitcher(TabControl control)
        {
            if (control == null)
                throw new ArgumentNullException("control");

            this.control = control;
            pages = new List<TabPage>();
            RefreshCachedPages();
        }

        private void CheckPage(TabPage page)
        {
            if (page == null)
                throw new IndexOutOfRangeException("page is null");

            if (pages.IndexOf(page) >= 0)
                return;

            pages.Add(page);
        }

        /// <summary>
        /// Обновляет список страниц в порядке их вхождения в TabControl
        /// </summary>
        public void RefreshCachedPages()
        {
            pages.Clear();
            pages.AddRange(control.TabPages.Cast<TabPage>());
        }

        /// <summary>
        /// Скрывает все страницы TabControl
        /// </summary>
        public void HideAll()
        {
            // Each removal shifts the remaining pages down, so index 0 is always the next visible
            // page.
            while (control.TabCount > 0)
                this[control.TabPages[0]] = false;
        }

        /// <summary>
        /// Индексатор для получения\установки свойства видимости указанной страницы TabControl
        /// </summary>
        /// <param name="page">Страница</param>
        /// <returns>Признак отображения</returns>
        public bool this[TabPage page]
        {
            get
            {
                CheckPage(page);
                return control.TabPages.Contains(page);
            }
            set
            {
                // The getter also adds an unknown page to the cache before comparing.
                if (this[page] == value)
                    return;

                if (value == false)
                {
                    control.TabPages.Remove(page);
                    return;
                }

                int insertIndex = control.TabCount;
                int pageIndex = pages.IndexOf(page);

                // Example: cache A,B,C with A,C visible; showing B gives pageIndex 1, C has index
                // 2 > 1 at i=1, so B is inserted at 1.
                for (int i = 0; i < insertIndex; i++)
                    if (pages.IndexOf(control.TabPages[i]) > pageIndex)
                    {
                        insertIndex = i;
                        break;
                    }

                control.TabPages.Insert(insertIndex, page);
                if (control.SelectedIndex < 0 || insertIndex == 0)
                    control.SelectedIndex = insertIndex;
            }
        }
    }
}

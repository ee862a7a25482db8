using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace PlatformTools.Wpf.Controls
{
    /// <summary>
    /// Interaction logic for SortedListView.xaml
    /// </summary>
    public sealed partial class SortedListView : ListView
    {
        #region Routed Events Definitions

        /// <summary>
        /// Event for sort mode change.
        /// </summary>
        public static readonly RoutedEvent ChangeSortModeEvent =
            EventManager.RegisterRoutedEvent("ChangeSortMode", RoutingStrategy.Direct, typeof(RoutedEventHandler),
                                             typeof(SortedListView));

        #endregion
        #region Constructor & Destructor Methods

        /// <summary>
        /// Initializes a new instance of the <see cref="SortedListView"/> class.
        /// </summary>
        public SortedListView()
        {
            InitializeComponent();
        }

        #endregion
        #region Routed Events Accessors

        /// <summary>
        /// Add a <see cref="ChangeSortModeEvent"/> handler to this element.
        /// </summary>
        public event RoutedEventHandler ChangeSortMode
        {
            add { AddHandler(ChangeSortModeEvent, value); }
            remove { RemoveHandler(ChangeSortModeEvent, value); }
        }

        #endregion
        #region Properties

        /// <summary>
        /// Gets sorted column.
        /// </summary>
        public GridViewColumn SortedColumn
        {
            // Returns null when no column is sorted.
            get { return GetColumns().FirstOrDefault(c => GetSortMode(c) != SortMode.None); }
        }

        #endregion
        #region Public Methods

        /// <summary>
        /// Recalculates the columns widths depending on the current width of this controls,
        /// and an optional offset.
        /// </summary>
        /// <param name="offset">An optional offset for width calculation.</param>
        /// <param name="minWidth">Minimum column width.</param>
        /// <param name="columns">List of columns to resize.</param>
        public void RecalculateColumnWidth(double offset = 0, double minWidth = 10, params GridViewColumn[] columns)
        {
            GridView gridView = (GridView)View;
            int nColumns = columns.Count();
            if (nColumns <= 0)
                return;

            // Auto-width (NaN) columns and the columns being resized count as zero. Example:
            // ActualWidth 500, offset 20, fixed columns 100 and 80, two stretched columns give
            // (500-20-180)/2 = 150 each.
            double usedWidth =
                gridView.Columns.Sum(
                    c => double.IsNaN(c.Width) || columns.Any(dc => dc.Equals(c))
                             ? 0
                             : c.Width);
            double width = (ActualWidth - offset - usedWidth) / nColumns;
            // Clamping to minWidth can make the columns wider in total than the control.
            if (width < minWidth) width = minWidth;
            foreach (GridViewColumn column in columns)
                column.Width = width;
        }

        /// <summary>
        /// Returns the list of columns.
        /// </summary>
        public IList<GridViewColumn> GetColumns()
        {
            return ((GridView)View).Columns;
        }

        /// <summary>
        /// Returns column sort mode.
        /// </summary>
        /// <param name="column">Column to be sorted.</param>
        public SortMode GetSortMode(GridViewColumn column)
        {
            GridViewColumnHeader header = GetColumnHeader(column);
            if (header.Tag == null)
                return SortMode.None;

            return (SortMode)header.Tag;
        }

        /// <summary>
        /// Sets column sort mode.
        /// </summary>
        /// <param name="column">Column to be sorted.</param>
        /// <param name="mode">Sort mode to apply.</param>
        public void SetSortMode(GridViewColumn column, SortMode mode)
        {
            // Returning when the mode is unchanged keeps ResetSortMode from raising ChangeSortMode
            // for columns that were not sorted.
            if (GetSortMode(column) == mode)
                return;

            GridViewColumnHeader header = GetColumnHeader(column);
            // The header template must contain elements named "arrow" and "rotate".
            UIElement arrow = header.TemplateFindName<UIElement>("arrow");
            // Hidden rather than Collapsed keeps the header's layout the same whether or not the
            // arrow shows.
            arrow.Visibility = mode == SortMode.None ? Visibility.Hidden : Visibility.Visible;

            RotateTransform rotation = header.TemplateFindName<RotateTransform>("rotate");
            switch (mode)
            {
                case SortMode.Ascending:
                    // None leaves the angle as it was, since the arrow is hidden then.
                    rotation.Angle = 180;
                    break;
                case SortMode.Descending:
                    rotation.Angle = 0;
                    break;
            }

            header.Tag = mode;

            // The column is passed as the event Source. Direct routing means only handlers on this
            // control receive it.
            RaiseEvent(new RoutedEventArgs(ChangeSortModeEvent, column));
        }

        /// <summary>
        /// Resets all columns sort mode.
        /// </summary>
        public void ResetSortMode()
        {
            foreach (GridViewColumn column in GetColumns())
                SetSortMode(column, SortMode.None);
        }

        #endregion
        #region Auxiliary Methods

        private GridViewColumnHeader GetColumnHeader(GridViewColumn column)
        {
            // Each column's Header must be a GridViewColumnHeader, or this cast throws.
            return (GridViewColumnHeader)column.Header;
        }

        private IEnumerable<GridViewColumnHeader> GetColumnHeaders()
        {
            return GetColumns().Select(GetColumnHeader);
        }

        #endregion
        #region Event Handlers

        private void GridViewColumnHeaderClickedHandler(object sender, RoutedEventArgs e)
        {
            GridViewColumnHeader headerClicked = e.OriginalSource as GridViewColumnHeader;
            if (headerClicked == null)
                return;

            GridViewColumn column = headerClicked.Column;
            if (column == null)
            {
                // A header with no column, such as the filler header past the last column, clears
                // all sorting instead of toggling.
                ResetSortMode();
                return;
            }

            // Read the mode before ResetSortMode, which sets every header's Tag to None. Reading
            // it afterwards would always start from None, and every click would give Ascending.
            SortMode newMode = GetSortMode(column);
            ResetSortMode();
            switch (newMode)
            {
                case SortMode.Ascending:
                    newMode = SortMode.Descending;
                    break;
                case SortMode.None:
                case SortMode.Descending:
                    newMode = SortMode.Ascending;
                    break;
            }
            SetSortMode(column, newMode);
        }

        #endregion
    }
}

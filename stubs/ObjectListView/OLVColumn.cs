// Stand-in for ObjectListView's BrightIdeasSoftware.OLVColumn (not served by the package
// registry): a column whose cells come from delegates. Only the members this library uses.
using System.Windows.Forms;

namespace BrightIdeasSoftware
{
    public delegate object AspectGetterDelegate(object rowObject);

    public delegate object ImageGetterDelegate(object rowObject);

    public class OLVColumn : ColumnHeader
    {
        /// <summary>
        /// The cell's value for a row object.
        /// </summary>
        public AspectGetterDelegate AspectGetter { get; set; }

        /// <summary>
        /// The cell's image for a row object: an index or a key of the list view's SmallImageList.
        /// </summary>
        public ImageGetterDelegate ImageGetter { get; set; }

        public bool IsEditable { get; set; }

        public bool Sortable { get; set; }

        /// <summary>
        /// The column takes the width that the other columns leave free.
        /// </summary>
        public bool FillsFreeSpace { get; set; }

        public HorizontalAlignment HeaderTextAlign { get; set; }

        public string GetStringValue(object rowObject)
        {
            var value = AspectGetter == null ? null : AspectGetter(rowObject);
            return value == null ? string.Empty : value.ToString();
        }

        public object GetImage(object rowObject)
        {
            return ImageGetter == null ? null : ImageGetter(rowObject);
        }
    }
}

/*
 * Compares two ListViewItems by the text of one subitem column; an item that lacks that column, or
 * is not a ListViewItem, sorts before one that has it, and the descending flag reverses every
 * result.
 */
#region

using System.Collections;
using System.Windows.Forms;

#endregion

namespace Display.Util
{
    public class ListViewSortByColumn : IComparer
    {
        #region attributes

        /// <summary>
        /// Zero-based subitem index; index 0 is the item's own text.
        /// </summary>
        public int column;
        public bool descending;

        #endregion

        #region constructors

        public ListViewSortByColumn() : this(0, false)
        {
        }

        public ListViewSortByColumn(bool sort_descending) : this(0, sort_descending)
        {
        }

        public ListViewSortByColumn(int column) : this(column, false)
        {
        }

        public ListViewSortByColumn(int column, bool sort_descending)
        {
            this.column = column;
            descending = sort_descending;
        }

        #endregion

        #region interface methods

        public int Compare(object one, object two)
        {
            var result = 0;

            var listViewItemOne = one as ListViewItem;
            var listViewItemTwo = two as ListViewItem;

            // A failed cast gives null, and the Count check avoids an out-of-range index, so both
            // cases become a missing value.
            var lviSubOne = listViewItemOne != null && listViewItemOne.SubItems.Count > column
                ? listViewItemOne.SubItems[column]
                : null;

            var lviSubTwo = listViewItemTwo != null && listViewItemTwo.SubItems.Count > column
                ? listViewItemTwo.SubItems[column]
                : null;

            if (lviSubOne != null && lviSubTwo != null)
                result = lviSubOne.Text.CompareTo(lviSubTwo.Text);
            else if (lviSubTwo == null && lviSubOne == null)
                result = 0;
            else
                result = lviSubOne == null ? -1 : 1;

            // Negated last, so in descending order missing values end up last.
            if (descending)
                result *= -1;

            return result;
        }

        #endregion
    }
}

// Orders list view items by the text of one column, for the column-click sort.
using System;
using System.Collections;
using System.Globalization;
using System.Windows.Forms;

namespace TelroRo
{
    public class ListViewItemComparer : IComparer
    {
        private int col;
        public bool bAscending;

        public ListViewItemComparer()
        {
            col = 0;
        }

        public ListViewItemComparer(int column)
        {
            col = column;
        }

        /// <summary>
        /// Two numbers (sizes) or two dates compare by value, anything else by text. An item
        /// without the column counts as empty text.
        /// </summary>
        public int Compare(object x, object y)
        {
            string strX = GetText((ListViewItem)x);
            string strY = GetText((ListViewItem)y);
            decimal dX, dY;
            DateTime tX, tY;
            int nRc;
            if (decimal.TryParse(strX, NumberStyles.Number, null, out dX) && decimal.TryParse(strY, NumberStyles.Number, null, out dY))
                nRc = dX.CompareTo(dY);
            else if (DateTime.TryParse(strX, out tX) && DateTime.TryParse(strY, out tY))
                nRc = tX.CompareTo(tY);
            else
                nRc = String.Compare(strX, strY);
            return bAscending ? nRc : -nRc;
        }

        private string GetText(ListViewItem item)
        {
            return col < item.SubItems.Count ? item.SubItems[col].Text : "";
        }
    }
}

/*
 * Orders ListView rows by the text of one sub-item column, chosen at construction.
 */
using System.Collections;
using System.Windows.Forms;

namespace PrivaLor.Service
{
    public class ListViewItemComparer : IComparer
    {
        private int col;
        public ListViewItemComparer(int nCol)
        {
            this.col = nCol;
        }

        public int Compare(object x, object y)
        {
            int val = -1;
            // Numeric order is used only when both cells parse as int. For example, "10" sorts
            // after "9" here, though as strings it would come first.
            if (int.TryParse(((ListViewItem)x).SubItems[this.col].Text, out val)
                && int.TryParse(((ListViewItem)y).SubItems[this.col].Text, out val))
            {
                // Equal numbers return 0, so two rows with the same value compare as equal.
                val = int.Parse(((ListViewItem)x).SubItems[this.col].Text).CompareTo(int.Parse(((ListViewItem)y).SubItems[this.col].Text));
            }
            else
            {
                // A mixed pair such as "10" and "abc" falls here and uses a culture-sensitive
                // string comparison.
                val = string.Compare(((ListViewItem)x).SubItems[this.col].Text, ((ListViewItem)y).SubItems[this.col].Text);
            }
            return val;
        }
    }
}

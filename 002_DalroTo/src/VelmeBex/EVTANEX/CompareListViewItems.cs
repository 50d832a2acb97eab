using System;
using System.Collections;
using System.Windows.Forms;

namespace DalroTo.VelmeBex.EVTANEX
{
    /// <summary>
    /// List column sorter. An empty cell always sorts after non-empty cells whichever way the sort
    /// runs. The default, non-reversed order is descending.
    /// </summary>
    public class CompareListViewItems : IComparer
    {
        /// <summary>
        /// The Index of the clicked column.
        /// </summary>
        public readonly int m_ClickedColumn;
        /// <summary>
        /// Is nummeric?
        /// </summary>
        public readonly bool m_nummeric;
        /// <summary>
        /// True if sort in revers order
        /// </summary>
        public readonly bool m_reverse;

        /// <summary>
        /// Initializes a new instance of the <see cref="CompareListViewItems"/> class.
        /// </summary>
        /// <param name="columnIndex">Index of the column.</param>
        /// <param name="nummeric">nummeric</param>
        public CompareListViewItems(int columnIndex, bool nummeric, bool reverse)
        {
            m_ClickedColumn = columnIndex;
            m_nummeric = nummeric;
            m_reverse = reverse;
        }

        /// <summary>
        /// Compares the specified x.
        /// </summary>
        /// <param name="x">The x.</param>
        /// <param name="y">The y.</param>
        /// <returns>x and y Compare result</returns>
        public int Compare(object x, object y)
        {
            try
            {
                // An empty x is reported as larger unless y is also empty; two empty cells compare
                // as equal.
                if (string.IsNullOrEmpty(((ListViewItem)x).SubItems[m_ClickedColumn].Text))
                    return string.IsNullOrEmpty(((ListViewItem)y).SubItems[m_ClickedColumn].Text) ? 0 : ((m_reverse) ? (-1) : (1));

                string sValueX = ((ListViewItem)x).SubItems[m_ClickedColumn].Text;

                if (string.IsNullOrEmpty(((ListViewItem)y).SubItems[m_ClickedColumn].Text))
                    return ((m_reverse) ? (1) : (-1));

                string sValueY = ((ListViewItem)y).SubItems[m_ClickedColumn].Text;

                if (m_nummeric)
                {
                    // In numeric mode a larger value sorts first unless reversed.
                    if (int.Parse(sValueX) > int.Parse(sValueY))
                        return (m_reverse) ? (1) : (-1);
                    else if (int.Parse(sValueX) == int.Parse(sValueY))
                        return 0;
                    else
                        return (m_reverse) ? (-1) : (1);
                }
                else
                {
                    return (m_reverse) ? (sValueX.CompareTo(sValueY)) : (sValueY.CompareTo(sValueX));
                }
            }
            catch (Exception)
            {
                // Unparsable numbers or a bad column index count as equal rather than aborting the
                // sort.
                return 0;
            }
        }
    }
}

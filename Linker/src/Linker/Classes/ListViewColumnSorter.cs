namespace Linker.Classes
{
    using System;
    using System.Windows.Forms;
    using System.Collections;

    /// <summary>
    /// This class is an implementation of the 'IComparer' interface.
    /// </summary>
    public class ListViewColumnSorter : IComparer
    {
        #region Private Members

        /// <summary>
        /// Specifies the column to be sorted
        /// </summary>
        private int ColumnToSort;

        /// <summary>
        /// Specifies the order in which to sort (i.e. 'Ascending').
        /// </summary>
        private SortOrder OrderOfSort;

        /// <summary>
        /// Case insensitive comparer object
        /// </summary>
        private CaseInsensitiveComparer ObjectCompare;

        /// <summary>
        /// Date comparer for datetime type
        /// </summary>
        private ReverseDateComparer myDateComparer;

        #endregion Private Members

        #region Constructor

        /// <summary>
        /// Class constructor. Initializes various elements
        /// </summary>
        public ListViewColumnSorter()
        {
            // Initialize the column to '0'

            this.ColumnToSort = 0;

            // Initialize the sort order to 'none'

            this.OrderOfSort = SortOrder.None;

            // Initialize the CaseInsensitiveComparer object

            this.ObjectCompare = new CaseInsensitiveComparer();

            // Initialize the sort order for datetime
            
            this.myDateComparer = new ReverseDateComparer();
        }

        /// <summary>
        /// This class is an implementation of the 'IComparer' interface.
        /// </summary>
        public class ReverseDateComparer : IComparer
        {
            /// <summary>
            /// This method is inherited from the IComparer interface.
            /// </summary>
            public int Compare(object x, object y)
            {
                // Throws InvalidCastException unless both arguments are boxed DateTime values.
                DateTime dx = (DateTime)x;

                DateTime dy = (DateTime)y;

                return (-1 * System.DateTime.Compare(dx, dy));
            }
        }

        #endregion Constructor

        #region Override

        /// <summary>
        /// This method is inherited from the IComparer interface.
        /// </summary>
        public int Compare(object x, object y)
        {

            // Cast the objects to be compared to ListViewItem objects

            ListViewItem listviewX = (ListViewItem)x;

            // Every item must have a subitem at SortColumn, or the indexer throws.
            ListViewItem listviewY = (ListViewItem)y;

            // Compare the two items

            int compareResult;

            // Every row's column-1 text must parse as a date under the current culture, or
            // DateTime.Parse throws during the sort.
            if (ColumnToSort == 1)
            {
                compareResult =
                    this.myDateComparer.Compare(
                        DateTime.Parse(listviewX.SubItems[ColumnToSort].Text),
                        DateTime.Parse(listviewY.SubItems[ColumnToSort].Text));
            }
            else
            {
                compareResult =
                    this.ObjectCompare.Compare(
                        listviewX.SubItems[ColumnToSort].Text,
                        listviewY.SubItems[ColumnToSort].Text); 
            }

            // Calculate correct return value based on object comparison

            if (this.OrderOfSort == SortOrder.Ascending)
            {
                // Ascending sort is selected, return normal result of compare operation

                return compareResult;
            }
            else if (this.OrderOfSort == SortOrder.Descending)
            {
                // Descending sort is selected, return negative result of compare operation

                return (-compareResult);
            }
            else
            {
                // Return '0' to indicate they are equal

                return 0;
            }
        }

        #endregion Override

        #region Public Properties

        /// <summary>
        /// Gets or sets the number of the column to which to apply the sorting
        /// operation (Defaults to '0').
        /// </summary>
        public int SortColumn
        {
            get { return this.ColumnToSort; }

            // The value is not range-checked. An out-of-range column only fails later, inside
            // Compare.
            set { this.ColumnToSort = value; }
        }

        /// <summary>
        /// Gets or sets the order of sorting to apply (for example, 'Ascending' or
        /// 'Descending').
        /// </summary>
        public SortOrder SortOrder
        {
            get { return this.OrderOfSort; }

            set { this.OrderOfSort = value; }
        }

        #endregion Public Properties

    }
}

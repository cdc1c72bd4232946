using System;
using System.Linq;
using System.Windows.Forms;

namespace Obnevio.ImportAgent.Config
{
    /// <summary>
    /// One row per profile; each cell's text comes from the ProfileColumnHeader at the same column
    /// index.
    /// </summary>
    public class ProfileListViewItem : ListViewItem
    {
        /// <summary>
        /// The name of the Profile that this ListViewItem represents.
        /// </summary>
        public string strProfileName;

        /// <summary>
        /// Class constructor.  Creates a ListViewItem for the given Import Agent Profile, filling in the subitems
        /// for each column according to the ProfileColumnHeader found at the corresponding Index in the given
        /// ColumnHeaderCollection.
        /// </summary>
        /// <param name="profile">The Profile that the constructed item will represent</param>
        /// <param name="ColHeaderCollection">The collection of ColumnHeaders from which to get the strings for each column,
        /// corresponding to the profile passed in. For each ColumnHeader, the method GetSubItemText is called, 
        /// passing in the profile.</param>
        public ProfileListViewItem(Obnevio.ImportAgent.Library.Profile profile, ListView.ColumnHeaderCollection ColHeaderCollection)
        {
            strProfileName = profile.ProfileName; //set the name, the unique identifier for a profile-specific ListViewItem

            // Starts from an empty subitem list so that the header loop alone decides the cells.
            this.SubItems.Clear(); 

            if ( ColHeaderCollection.Count > 0 ) //we need at least one column
            {
                for ( int i = 0; i < ColHeaderCollection.Count; ++i ) //for each column
                {
                    // If the header cast or GetSubItemText throws, this row gets no cell for that
                    // column; the exception is swallowed.
                    try //if no string can be displayed in this column, skip it
                    {
                        // Column 0 is shown through the item's own Text; every later column is
                        // appended as a subitem in header order.
                        if ( i == 0 ) //first subitem is the item's text
                        {
                            this.Text = ((Obnevio.ImportAgent.Config.ProfileColumnHeader)ColHeaderCollection[i]).GetSubItemText(profile);
                        }
                        else
                        {
                            this.SubItems.Add( ((Obnevio.ImportAgent.Config.ProfileColumnHeader)ColHeaderCollection[i]).GetSubItemText(profile));
                        }
                    }
                    catch ( Exception ) {  }
                }
            }
        }
    }
}

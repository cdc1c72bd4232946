using System;
using System.Windows.Forms;
using Obnevio.ImportAgent.Library;

namespace Obnevio.ImportAgent.Config
{
    /// <summary>
    /// Class for ProfileColumnMenuItem. Extends MenuItem, associates a ProfileColumnType with the item
    /// </summary>
    public class ProfileColumnMenuItem : MenuItem
    {
        /// <summary>
        /// The column type this menu item represents
        /// </summary>
        public ProfileColumnHeader.ProfileColumnType ColType;

        /// <summary>
        /// Creates a ProfileColumnMenuItem with the given header text, type and code to run when item is selected
        /// </summary>
        /// <param name="ColType">Type referenced by this item</param>
        /// <param name="e">Code to run when selected</param>
        public ProfileColumnMenuItem(ProfileColumnHeader.ProfileColumnType ColType,EventHandler e) : base(ProfileColumnHeader.GetNameFromColType(ColType),e)
        {
            // ColType is kept so the click handler can tell which column the item stands for,
            // since the text alone is a localized label.
            this.ColType=ColType;
        }
    }
}

/*
 * Sorts ProfileColumnType values by the column names that ProfileColumnHeader.GetNameFromColType
 * returns, for sorts that take a non-generic IComparer.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Windows.Forms;

namespace Obnevio.ImportAgent.Config
{
    public class ColTypeComparer:IComparer
    {
        #region IComparer Members
        int IComparer.Compare(object x, object y)
        {
            // Both arguments must be boxed ProfileColumnType values; anything else throws, and a
            // null argument fails at GetType.
            if ( x.GetType() != typeof(ProfileColumnHeader.ProfileColumnType) || y.GetType() != typeof(ProfileColumnHeader.ProfileColumnType) )
            {
                throw new Exception("The parameter to ColTypeComparer is not of type ProfileColumnType.");
            }

            string xName = ProfileColumnHeader.GetNameFromColType((ProfileColumnHeader.ProfileColumnType)x);
            string yName = ProfileColumnHeader.GetNameFromColType((ProfileColumnHeader.ProfileColumnType)y);
            // This compare is culture-sensitive and case-sensitive under the current culture.
            return String.Compare(xName, yName);
            
        }

        #endregion
    }
}

/*
 * Orders LongFileInfo objects by ascending creation time for non-generic sorts. Both arguments
 * must be LongFileInfo, or the cast throws InvalidCastException. Equal timestamps compare as 0, so
 * the sort decides their relative order.
 */
using System;
using System.Collections;
using Obnevio.ImportAgent.Library;

namespace Obnevio.ImportAgent.Service
{
    public class FileInfoCreationDateComparer : IComparer
    {
        #region IComparer Members

        public int Compare(object x, object y)
        {
            LongFileInfo xFile = (LongFileInfo)x;
            LongFileInfo yFile = (LongFileInfo)y;

            if (xFile.CreationTime < yFile.CreationTime)
            {
                return -1;
            }
            else if (xFile.CreationTime == yFile.CreationTime)
            {
                return 0;
            }
            else if (xFile.CreationTime > yFile.CreationTime)
            {
                return 1;
            }

            throw new Exception();
        }

        #endregion
    }
}

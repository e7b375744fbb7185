/*
 * Pair of integer start and end byte offsets, and sPackageInfo starts its dirtyRange as (-1, -1).
 */
using System;

namespace Common
{
    #region class sUpkSubObjRange
    public class sUpkSubObjRange
    {
        public int iByteBgn;							// lock start offset
        public int iByteEnd;							// lock end offset

        public sUpkSubObjRange(Int32 i1, Int32 i2)
        {
            iByteBgn = i1;
            iByteEnd = i2;
        }
    }
    #endregion class sUpkSubObjRange
}

/*
 * Compares merge-play file records by value so they can be used as keys in hashed collections.
 * Equals first handles identical or null arguments, then checks Begin_Merge, End_Merge and File in
 * turn. The hash uses File alone, which matches that Equals.
 */
using QCommon;
using QMediaFile;
using QRecordService.Define;
using QRecordUIDB.Define;
using System;
using System.Collections.Generic;
using System.IO;

namespace QRecordService.HTTP
{
    internal class CQMergePlayFileDataComparer : EqualityComparer<CQMergePlayFileData>
    {
        public override bool Equals(CQMergePlayFileData p1, CQMergePlayFileData p2)
        {
            // Object.Equals returns true when both are null or are the same reference, and
            // otherwise defers to the instance Equals.
            if (Object.Equals(p1, p2))
            {
                return true;
            }
            if (p1 == null || p2 == null)
            {
                return false;
            }
            Boolean isEqu = true;
            if (p1.Begin_Merge != p2.Begin_Merge)
            {
                isEqu = false;
            }
            else if (p1.End_Merge != p2.End_Merge)
            {
                isEqu = false;
            }
            else if (p1.File != p2.File)
            {
                isEqu = false;
            }
            return isEqu;
        }
        public override int GetHashCode(CQMergePlayFileData p)
        {
            // Only File feeds the hash, so records that differ only in their merge bounds share a
            // bucket and are then told apart by Equals.
            return p.File.GetHashCode();
        }

    }
}

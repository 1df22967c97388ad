/*
 * Applies FileTimeUpdateChecker to a list of files: UpdateTimeStamp restamps each one, and
 * IsFileChanged reports whether any file is newer than its own stamp.
 */
using System;
using System.Collections.Generic;

namespace common
{
    public class MultiFileTimeChecker : IFileTimeUpdateChecker
    {
        List<FileTimeUpdateChecker> lsCheckers;

        public MultiFileTimeChecker(List<String> files)
        {
            lsCheckers = new List<FileTimeUpdateChecker>();
            foreach (string item in files)
            {
                lsCheckers.Add(new FileTimeUpdateChecker(item));
            }
        }
        public void UpdateTimeStamp()
        {
            foreach (FileTimeUpdateChecker item in lsCheckers)
            {
                item.UpdateTimeStamp();
            }
        }

        public bool IsFileChanged()
        {
            foreach (FileTimeUpdateChecker item in lsCheckers)
            {
                // Stops at the first changed file; an empty list gives false.
                if (item.IsFileChanged()) { return true; }
            }
            return false;
        }
    }
}

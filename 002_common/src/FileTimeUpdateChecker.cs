/*
 * Records one file's last write time so callers can ask whether the file has been written since
 * the last stamp.
 */
using System;
using System.IO;

namespace common
{
    public class FileTimeUpdateChecker : IFileTimeUpdateChecker
    {
        /// <summary>
        /// A fixed past time until UpdateTimeStamp runs, so an existing file written after it
        /// counts as changed.
        /// </summary>
        private DateTime tdTime = new DateTime(2011, 2, 1);
        private string fileName;

        public FileTimeUpdateChecker(string fileName)
        {
            this.fileName = fileName;
        }

        public void UpdateTimeStamp()
        {
            if (File.Exists(fileName))
            {
                tdTime = File.GetLastWriteTime(fileName);
            }
        }

        public bool IsFileChanged()
        {
            bool result = false;
            try
            {
                if (File.Exists(fileName))
                {
                    DateTime newDate = File.GetLastWriteTime(fileName);
                    // Only a strictly later write counts; a missing file or any error gives false.
                    result = (DateTime.Compare(newDate, tdTime) > 0);
                }
            }
            catch { }
            return result;
        }
    }
}

/*
 * Describes a file to download and where to save it, and turns a root-folder choice plus a
 * relative path into a full save path. GetFullPath picks the base folder for the ERootFolder value
 * and passes it to CombineWithinFolder, which refuses any relative path that resolves outside that
 * base. An unknown root and an escaping path both yield null, so callers must check the result.
 */
using System;
using System.IO;

namespace common
{
    public class UpdateFile
    {
        public enum EPostAction
        {
            /// <summary>
            /// Several names share one underlying value, so e_pa_install equals
            /// RunSetupInBackground and a switch on either reaches the same case.
            /// </summary>
            Nothing, Run, RunSetupInBackground,
            e_pa_none = Nothing,
            e_startingBinary = Run, e_pa_openFileExplorer = Run,
            e_unzipToFolder = RunSetupInBackground, e_pa_install = RunSetupInBackground
        }
        public enum ERootFolder
        {
            AppData, Temp,
            e_positivePath = AppData, localBelrirelUser = AppData,
            e_tempDir = Temp, temp = Temp
        }
        public string DownloadPath { get; set; }
        public EPostAction PostAction { get; set; }
        public ERootFolder SaveInRootFolder { get; set; }
        public string SaveInRelativePath { get; set; }

        public static string GetFullPath(ERootFolder rootFolder, string relativePath)
        {
            string fullPath = null;
                
            switch (rootFolder)
            {
                case ERootFolder.AppData:
                    fullPath = CombineWithinFolder(GeneralData.m_synozoUserProfileDirectory, relativePath);
                    break;
                case ERootFolder.Temp:
                    fullPath = CombineWithinFolder(Path.GetTempPath(), relativePath);
                    break;
                default:
                    Logger.Instance.write("unknown root folder");
                    break;
            }

            return fullPath;
        }

        private static string CombineWithinFolder(string baseFolder, string relativePath)
        {
            string combined = Path.Combine(baseFolder, relativePath);
            string root = Path.GetFullPath(string.IsNullOrEmpty(baseFolder) ? "." : baseFolder);
            // Both sides end with a separator so the prefix test respects folder boundaries: root
            // C:\a\ does not match C:\ab\x\, while an empty relativePath, resolving to C:\a\,
            // still passes.
            if (!root.EndsWith(Path.DirectorySeparatorChar.ToString()))
            {
                root += Path.DirectorySeparatorChar;
            }
            string resolved = Path.GetFullPath(combined) + Path.DirectorySeparatorChar;
            if (!resolved.StartsWith(root, StringComparison.OrdinalIgnoreCase))
            {
                Logger.Instance.write("relative path leaves its root folder: " + relativePath);
                return null;
            }
            // The combined path is returned as built, not its normalised full form.
            return combined;
        }

    }
}

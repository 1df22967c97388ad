/*
 * Downloads the files of a software update one at a time with a single WebClient, reports combined
 * progress, and runs a post-download action on the last file. handleUpdate reads the file list in
 * common.PartialUpdateChecker.s_lastFileList and starts the first download. Each completion event
 * then advances a shared counter and starts the next file, until the count reaches the list size.
 * A list of more than one file is treated as a patch: its files land in a temp folder, and
 * replaceConfigFiles moves them into the program data directory after backing up the old copies.
 * Callers learn the outcome through m_downloadCompleteFunc and m_downloadProgressFunc, and can
 * stop the chain with cancelFileDownload.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Net;
using System.IO;
using System.Net.Sockets;
using System.Net.NetworkInformation;
using Microsoft.Win32;

using System.Windows.Forms;

namespace GuiLogic
{
    internal class GuiLogicVersionUpdateDloader
    {

        //---------private members---------
        private string m_fileTempDirectory = "";

        /// <summary>
        /// Size of the file list, taken when handleUpdate starts; used as the total for progress
        /// and to detect the last file.
        /// </summary>
        private int m_numberOfFilesInDownload;
        private string m_sourceFile = "";
        /// <summary>
        /// Number of files finished so far, which is also the index of the next file to fetch;
        /// reset to 0 after the last file.
        /// </summary>
        private int m_currentNumOfDownloadedFiles;
        /// <summary>
        /// Local path of the most recently queued file; after the last file it is that file's path,
        /// which postDownload uses.
        /// </summary>
        private string m_destFile;
        private WebClient m_webClient;
        public Action m_downloadCompleteFunc;
        public Action<string, int> m_downloadProgressFunc;

        /// <summary>
        /// Set here only on error and reset by handleUpdate; success statuses go to
        /// Main.Instance.SwUpdateDownloadStatus instead.
        /// </summary>
        public Main.DownloadCompletionStatusEnum m_latestSwUpdateDownloadStatus = Main.DownloadCompletionStatusEnum.e_noUpdate;
        /// <summary>
        /// Set by cancelFileDownload; it stops the next download from starting and keeps a failure
        /// from being recorded as e_downloadError.
        /// </summary>
        bool m_downloadCancelled;


        // ---------------- Methods -----------------------------------------------

        public GuiLogicVersionUpdateDloader()
        {
            // One client is reused for every file; its event handlers are attached in
            // downloadFile.
            m_webClient = new WebClient();
            common.PartialUpdateChecker.getServerUrl("mvp2");
        }

        void client_DownloadFileCompleted(object sender, System.ComponentModel.AsyncCompletedEventArgs e)
        {
            if (e.Error != null)
            {
                // When cancelled, the status stays as it was, but the completion callback below
                // still runs.
                if (!m_downloadCancelled)
                {
                    m_latestSwUpdateDownloadStatus = Main.DownloadCompletionStatusEnum.e_downloadError;
                }
                if (m_downloadCompleteFunc != null)
                {
                    m_downloadCompleteFunc();
                }

                return;
            }

            m_currentNumOfDownloadedFiles++;

            // Example: with 3 files, the third completion raises the counter to 3, which equals
            // the total, so this branch runs.
            if (m_currentNumOfDownloadedFiles == m_numberOfFilesInDownload)
            {//last file completed

                m_currentNumOfDownloadedFiles = 0;

                // Patch files are still in the temp folder, so they are moved into place before
                // the status is set and the callback runs.
                if(common.PartialUpdateChecker.s_lastFileList.Count > 1)
                {//patch update
                    string tmpPartialUpdateDir = Path.Combine(Path.GetTempPath(), "belrirelPartialUpdate");
                    replaceConfigFiles(tmpPartialUpdateDir);
                    Main.Instance.SwUpdateDownloadStatus = Main.DownloadCompletionStatusEnum.e_partialUpdateDonwloadCompletedSuccess;
                    if (m_downloadCompleteFunc != null)
                    {
                        m_downloadCompleteFunc();
                    }
                    common.utils.setRestartGuiRegKey();
                }
                else
                {
                    Main.Instance.SwUpdateDownloadStatus = Main.DownloadCompletionStatusEnum.e_fullUpdateDonwloadCompletedSuccess;
                    if (m_downloadCompleteFunc != null)
                    {
                        m_downloadCompleteFunc();
                    }
                }
                // Runs for both patch and full updates, after the callback, using m_destFile from
                // the last download.
                postDownload(common.PartialUpdateChecker.s_lastFileList[m_numberOfFilesInDownload - 1]);
            }
            else
            {
                // The counter now indexes the next entry: after the first of three files completes
                // it is 1, so s_lastFileList[1] is fetched.
                if (!m_downloadCancelled)
                {
                    // more files: download next file
                    downloadFile(common.PartialUpdateChecker.s_lastFileList[m_currentNumOfDownloadedFiles]);
                }
            }
        }

        /// <summary>
        /// Drops one trailing slash, then returns the text after the last '/' or '\\': "a/b/c.zip"
        /// gives "c.zip" and "a/b/" gives "b". With no separator, LastIndexOfAny returns -1 and the
        /// whole string is returned.
        /// </summary>
        private string getFileNameOnly(string fullpath)
        {
            if (fullpath.EndsWith("/") || fullpath.EndsWith("\\"))
            {
                fullpath = fullpath.Remove(fullpath.Length - 1);
            }
            char[] charSeparators = new char[] { '/', '\\' };
            Int32 separatorIndex = fullpath.LastIndexOfAny(charSeparators);
            return fullpath.Substring(separatorIndex + 1);
        }

        private string stripDirs(string url)
        {
            if (url.Contains("://"))
            {
                Int32 indexValue = url.IndexOf("://") + 3;
                return url.Remove(url.IndexOf('/', indexValue));
            }
            else
            {
                return url.Remove(url.IndexOf('/'));
            }
        }

        public void DoPostAction(common.UpdateFile.EPostAction postAction, string fileFullPath)
        {
            // Values other than these two cases do nothing.
            switch (postAction)
            {
                case common.UpdateFile.EPostAction.e_startingBinary:
                    System.Diagnostics.Process.Start(fileFullPath);
                    break;
                case common.UpdateFile.EPostAction.e_unzipToFolder:
                    System.Diagnostics.Process.Start(fileFullPath, "/sp- /verysilent");
                    break;
            }
            return;

        }

        /// <summary>
        /// Creates the folder if needed; otherwise it deletes only the files directly inside it and
        /// leaves subfolders in place.
        /// </summary>
        private void prepareTargetDirectory(string fileFullPath)
        {
            if (!Directory.Exists(fileFullPath))
            {
                Directory.CreateDirectory(fileFullPath);
            }

            else
            {
                deleteFilesFromDirectory(fileFullPath);
            }
        }

        public void deleteFilesFromDirectory(string dirPath)
        {
            string[] fileList = Directory.GetFiles(dirPath);
            foreach (string file in fileList)
            {
                File.Delete(file);
            }
        }

        /// <summary>
        /// Uses common.utils.CheckForInternetConnection, not this class's own method, before asking
        /// the server.
        /// </summary>
        public common.PartialUpdateChecker.EShouldUpdate checkForUpdate()
        {
            if (common.utils.CheckForInternetConnection())
            {
                return common.PartialUpdateChecker.checkForUpdate();
            }
            
            return common.PartialUpdateChecker.EShouldUpdate.e_serverNotAccessible;
        }

        public bool CheckForInternetConnection()
        {
            // Any DNS failure or exception counts as no connection.
            try
            {
                Dns.GetHostEntry("www.google.com");
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Returns true as soon as the first asynchronous download has started; the final outcome
        /// arrives later through the callbacks. Directory or download setup exceptions give false.
        /// </summary>
        public bool handleUpdate()
        {
            m_latestSwUpdateDownloadStatus = Main.DownloadCompletionStatusEnum.e_noUpdate;
            if (common.PartialUpdateChecker.s_lastFileList.Count == 0)
            {
                common.PartialUpdateChecker.s_lastFileList = null;
                return false;
            }

            m_numberOfFilesInDownload = common.PartialUpdateChecker.s_lastFileList.Count;
            m_currentNumOfDownloadedFiles = 0;
            m_downloadCancelled = false;

            try
            {
                // The patch temp folder is created or emptied once here, before any file of the
                // list is fetched.
                if (common.PartialUpdateChecker.s_lastFileList.Count > 1)//pathch file
                {
                    m_fileTempDirectory = Path.Combine(Path.GetTempPath(), "belrirelPartialUpdate");
                    prepareTargetDirectory(m_fileTempDirectory);
                }

                if (!downloadFile(common.PartialUpdateChecker.s_lastFileList[0]))
                {
                    return false;
                }
            }
            catch (Exception)
            {
                return false;
            }

            return true;
        }

        private bool downloadFile(common.UpdateFile updateFile)
        {
            // downloadFile runs for every file on the same client, so removing each handler before
            // adding it keeps exactly one subscription. Delegate removal matches by method and
            // target.
            m_webClient.DownloadProgressChanged -= new DownloadProgressChangedEventHandler(client_DownloadProgressChanged);
            m_webClient.DownloadFileCompleted -= new AsyncCompletedEventHandler(client_DownloadFileCompleted);
            m_webClient.DownloadProgressChanged += new DownloadProgressChangedEventHandler(client_DownloadProgressChanged);
            m_webClient.DownloadFileCompleted += new AsyncCompletedEventHandler(client_DownloadFileCompleted);

            string localDirPath;
            // Only a single-file update picks its own folder; patch files all go to the temp
            // folder set in handleUpdate.
            if (common.PartialUpdateChecker.s_lastFileList.Count == 1)
            {
                switch ((common.UpdateFile.ERootFolder)updateFile.SaveInRootFolder)
                {
                    case common.UpdateFile.ERootFolder.e_positivePath:
                        localDirPath = common.UpdateFile.GetFullPath(updateFile.SaveInRootFolder, updateFile.SaveInRelativePath);
                        break;
                    case common.UpdateFile.ERootFolder.e_tempDir:
                        m_fileTempDirectory = Path.Combine(Path.GetTempPath(), "belrirelSoftwareUpdate");
                        localDirPath = common.UpdateFile.GetFullPath(updateFile.SaveInRootFolder, Path.Combine(common.GeneralData.c_softwareUpdateDirectory, updateFile.SaveInRelativePath));
                        break;
                    default:
                        common.Logger.Instance.write("unknown root folder");
                        return false;
                }
                // GetFullPath gives null for a relative path that leaves its root folder.
                if (localDirPath == null)
                {
                    return false;
                }

                prepareTargetDirectory(localDirPath);
            }
            else//patch update
            {
                localDirPath = m_fileTempDirectory;
            }

            m_sourceFile = stripDirs(common.PartialUpdateChecker.s_currentSessionUpdateUrl) + updateFile.DownloadPath;

            m_destFile = localDirPath + '\\' + getFileNameOnly(updateFile.DownloadPath);
            // Turns any forward slashes from DownloadPath or the folder path into Windows
            // separators.
            m_destFile = m_destFile.Replace('/', '\\');

            try
            {
                // DownloadFileAsync returns at once, so transfer errors arrive in
                // client_DownloadFileCompleted; only synchronous failures, such as a bad URI or a
                // busy client, are caught here.
                m_webClient.DownloadFileAsync(new Uri(m_sourceFile), m_destFile);
            }
            catch (Exception ex)
            {
                common.Logger.Instance.write("download of file: " + updateFile.DownloadPath + " to local: " + localDirPath + " failed. ex.msg=" + ex.Message);
                return false;
            }
            return true;
        }

        private bool postDownload(common.UpdateFile updateFile)
        {
            DoPostAction(updateFile.PostAction, m_destFile);
            return true;
        }

        void client_DownloadProgressChanged(object sender, DownloadProgressChangedEventArgs e)
        {
            // Each file counts for an equal share of the total. Example: with 4 files, while the
            // second file (counter 1) is at 50%, 100*50/4/100 = 12 and 100*1/4 = 25, so 37 is
            // shown.
            var numerator = (int)(100 * e.ProgressPercentage / m_numberOfFilesInDownload / 100) + 100 * m_currentNumOfDownloadedFiles / m_numberOfFilesInDownload;
            string downloadText = common.utils.GetDynamicResource("DOWNLOADED") + " " + numerator + "%";
            if (m_downloadProgressFunc != null)
            {
                m_downloadProgressFunc(downloadText, numerator);
            }
        }

        public void cancelFileDownload()
        {
            m_webClient.CancelAsync();
            // The flag is read in the completion handler to decide whether to record an error and
            // whether to start the next file.
            m_downloadCancelled = true;
        }

       
        /// <summary>
        /// Empties or creates a backup folder under program data. For each downloaded file, it
        /// backs up and deletes the existing program-data copy, deletes the user-profile copy,
        /// copies the new file into program data and removes it from the source. Last, it deletes
        /// the source folder.
        /// </summary>
        private void replaceConfigFiles(string sourceDir)
        {
            string backupDir = common.GeneralData.m_programDataSynoZoDirectory + "\\backup";
            if (Directory.Exists(backupDir))
            {//clear backup directory
                string[] fileList = Directory.GetFiles(backupDir);
                foreach (string file in fileList)
                {
                    File.Delete(file);
                }
            }
            else
            {
                //create backup directory
                Directory.CreateDirectory(backupDir);
            }

            string[] files = System.IO.Directory.GetFiles(sourceDir);
            foreach (string fileFullPath in files)
            {
                String fileName = Path.GetFileName(fileFullPath);
                string backupFileFullPathUser = backupDir + "\\" + fileName;

                String destFileFullPathUser = common.GeneralData.m_synozoUserProfileDirectory + "\\" + fileName;
                String destFileFullPathMachine = common.GeneralData.m_programDataSynoZoDirectory + "\\" + fileName;

                if (System.IO.File.Exists(destFileFullPathMachine))
                {//it's the gui's status file
                    // File.Copy does not overwrite here, which works because the backup folder was
                    // emptied first.
                    System.IO.File.Copy(destFileFullPathMachine, backupFileFullPathUser);

                    System.IO.File.Delete(destFileFullPathMachine);
                }

                if (System.IO.File.Exists(destFileFullPathUser)) //it's the gui's config file
                {
                    System.IO.File.Delete(destFileFullPathUser);
                }
                
                System.IO.File.Copy(fileFullPath, destFileFullPathMachine);
                System.IO.File.Delete(fileFullPath);
            }

            // Non-recursive delete, so it throws if the folder still holds subfolders.
            System.IO.Directory.Delete(sourceDir);

        }


    }// class GuiLogicVersionUpdateDloader
}// namespace GuiLogic

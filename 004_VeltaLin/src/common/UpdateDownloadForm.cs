/*
 * Asks whether to download the update files listed in PartialUpdateChecker.s_lastFileList and, on
 * Yes, downloads them one at a time with a shared WebClient. handleUpdate starts only the first
 * download. Each DownloadFileCompleted event runs that file's post action, then either starts the
 * next file or, after the last one, finishes. A single file goes to a folder chosen by its
 * root-folder setting. Several files go to a temp folder whose contents then replace the files in
 * the program-data directory, with a running GUI process killed and restarted around the swap.
 * Download state sits in static fields, so every instance of the form shares it.
 */
using VeltaLin.Utils;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using System.Net;
using System.IO;
using System.ComponentModel;
using System.Diagnostics;
using System.Threading;
using System.Security.Cryptography.X509Certificates;
using System.Drawing;

namespace common
{
    public class UpdateDownloadForm : Form
    {
        static string s_prodName = null;
        /// <summary>
        /// Number of files in the current run; the completion handler finishes the run when
        /// currentNumOfDownloadedFiles reaches it.
        /// </summary>
        static int numberOfFilesInDownload = 0;
        int currentNumOfDownloadedFiles;
        bool m_triedOnce;
        /// <summary>
        /// Temp folder for a multi-file run, or the temp path recorded for a single file saved to
        /// the temp root; cleared after a multi-file run swaps its files in.
        /// </summary>
        static string fileTempDirectory = "";
        /// <summary>
        /// One client serves every file of a run so the completion handler can chain downloads;
        /// each Yes click replaces it.
        /// </summary>
        static WebClient webClient = null;
        static string sourceFile = "";
        /// <summary>
        /// Local path of the download most recently started; postDownload reads it when that
        /// download completes, which relies on downloads running one after another.
        /// </summary>
        static string destFile;

        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.Label DLQuestionLabel;
        private System.Windows.Forms.Button YesButton;
        private System.Windows.Forms.Button NoButton;
        private System.Windows.Forms.ProgressBar dlProgressBar;
        private System.Windows.Forms.Label statusaLabel;
        private System.Windows.Forms.CheckBox neverCheckForUpdates;

        #region UI Events
        public UpdateDownloadForm(string prodName)
        {
            // Writes false to the registry flag every time the form is built, before the check box
            // exists, so the stored value matches the box's default unchecked state.
            setNeverCheckForUpdate(false);
            s_prodName = prodName;
            InitializeComponent();
            this.MinimizeBox = false;
            this.MaximizeBox = false;
            this.Text = s_prodName + " Updater";
        }

        public void setDownloadSize(int numOfFiles)
        {
            numberOfFilesInDownload = numOfFiles;
        }

        void client_DownloadProgressChanged(object sender, DownloadProgressChangedEventArgs e)
        {
            Application.EnableVisualStyles();
            dlProgressBar.BringToFront();
            dlProgressBar.Style = ProgressBarStyle.Marquee;
            dlProgressBar.MarqueeAnimationSpeed = 100;
            dlProgressBar.Visible = true;

            // With the default Maximum of 100 the computed value equals the event percentage, e.g.
            // Value 40 of 100 gives 40, drawn as "40%" a little left of and above the bar's
            // centre.
            dlProgressBar.Value = e.ProgressPercentage;
            int progressValue = (int)(((double)dlProgressBar.Value / (double)dlProgressBar.Maximum) * 100);
            using (Graphics progressGraphics = dlProgressBar.CreateGraphics())
            using (Font progressFont = new Font("Arial", (float)8.75, FontStyle.Regular))
            {
                progressGraphics.DrawString(progressValue.ToString() + "%", progressFont, Brushes.Black, new PointF(dlProgressBar.Width / 2 - 10, dlProgressBar.Height / 2 - 7));
            }
        }

        void client_DownloadFileCompleted(object sender, AsyncCompletedEventArgs e)
        {
            // On error the chain stops here: no further file is started, and the counters keep
            // their values until Yes or No resets them.
            if (e.Error != null)
            {
                Logger.Instance.write("file download failed with " + e.Error);
                YesButton.Visible = false;
                NoButton.Visible = false;
                statusaLabel.Text = "Download error occured";
                statusaLabel.Visible = true;
                return;
            }

            // The index still points at the file that just finished, so its post action runs
            // before the counter moves on.
            postDownload(PartialUpdateChecker.s_lastFileList[currentNumOfDownloadedFiles]);
            currentNumOfDownloadedFiles++;

            // With three files, the first two completions give counts 1 and 2 and start the next
            // file; the third gives 3, which equals the total and ends the run.
            if (currentNumOfDownloadedFiles == numberOfFilesInDownload)
            {
                dlProgressBar.Visible = false;
                // Only multi-file runs download into the temp folder, so only they trigger the
                // file swap and GUI restart.
                if (PartialUpdateChecker.s_lastFileList.Count > 1)
                {
                    statusaLabel.Text = "Restarting GUI";
                    restartGUIAndReplaceConfigFiles(fileTempDirectory);
                    fileTempDirectory = "";
                }

                currentNumOfDownloadedFiles = 0;
                YesButton.Visible = false;
                NoButton.Visible = false;
                statusaLabel.Text = "Download completed successfully";
                statusaLabel.Visible = true;
                return;
            }

            // Its completion re-enters this handler, which keeps the files strictly sequential.
            downloadFile(PartialUpdateChecker.s_lastFileList[currentNumOfDownloadedFiles]);
            return;
        }

        private void NoButton_Click(object sender, EventArgs e)
        {
            numberOfFilesInDownload = 0;
            currentNumOfDownloadedFiles = 0;
            // Returns Cancel when m_triedOnce is set and No otherwise, so the caller can tell the
            // two cases apart.
            DialogResult = m_triedOnce ? DialogResult.Cancel : DialogResult.No;

            Close();
        }

        private void YesButton_Click(object sender, EventArgs e)
        {
            numberOfFilesInDownload = 0;
            currentNumOfDownloadedFiles = 0;
            webClient = new WebClient();
            // The result only says whether the first download started; later failures surface in
            // client_DownloadFileCompleted.
            if (!handleUpdate())
            {
                statusaLabel.Text = "Download error occured";
                statusaLabel.Visible = true;
            }
        }

        private void CloseButton_Click(object sender, EventArgs e)
        {
            DialogResult = DialogResult.Yes;
            Close();
        }

        #endregion UI Events
        /// <summary>
        /// Drops one trailing separator, then keeps the text after the last '/' or '\';
        /// "a/b/setup.exe/" gives "setup.exe", and a string with no separator comes back whole
        /// because LastIndexOfAny returns -1.
        /// </summary>
        private string getFileNameOnly(string fullpath)
        {
            if (fullpath.EndsWith("/") || fullpath.EndsWith("\\"))
            {
                fullpath = fullpath.Remove(fullpath.Length - 1);
            }
            char[] delimiterChars = { '/', '\\' };
            int index = fullpath.LastIndexOfAny(delimiterChars);
            return fullpath.Substring(index + 1);
        }

        private string stripDirs(string url)
        {
            if (url.Contains("://"))
            {
                int dirStart = url.IndexOf("://") + 3;
                return url.Remove(url.IndexOf('/', dirStart));
            }
            return url.Remove(url.IndexOf('/'));
        }

        /// <summary>
        /// Opening the file through the shell or running it with the fixed silent arguments; any
        /// other value does nothing.
        /// </summary>
        public void DoPostAction(UpdateFile.EPostAction postAction, string fileFullPath)
        {
            switch (postAction)
            {
                case UpdateFile.EPostAction.e_pa_openFileExplorer:
                    Process.Start(fileFullPath);
                    break;
                case UpdateFile.EPostAction.e_pa_install:
                    Process.Start(fileFullPath, "/sp- /verysilent");
                    break;
                case UpdateFile.EPostAction.e_pa_none:
                    break;
            }

            return;
        }

        private void restartGUIAndReplaceConfigFiles(string sourceDir)
        {
            string guiName = "VirtuControlPanel";
            string mobileGuiName = "MVPControlPanel";
            bool guiKilled = false;
            // Only the first process whose name starts with either prefix is handled, because the
            // loop breaks after it. Its name is kept so the same executable can be started again
            // after the swap.
            foreach (Process proc in Process.GetProcesses())
            {
                string name = proc.ProcessName;
                if (proc.ProcessName.StartsWith(guiName) || proc.ProcessName.StartsWith(mobileGuiName))
                {
                    proc.Kill();
                    replaceConfigFiles(sourceDir);
                    guiKilled = true;
                    Thread.Sleep(3000);//wait for the exe to get released before you try to restart it
                    Process.Start(name);
                    break;
                }
            }
            //gui was not running, so just replace the files
            if (!guiKilled)
            {
                replaceConfigFiles(sourceDir);
            }
        }

        private void replaceConfigFiles(string sourceDir)
        {
            string backupDir = GeneralData.m_programDataSynoZoDirectory + "\\backup";
            // The backup folder keeps only the latest run's backups; emptying it also keeps
            // File.Copy below from failing on a name that already exists.
            if (Directory.Exists(backupDir))
            {
                foreach (string file in Directory.GetFiles(backupDir))
                {
                    File.Delete(file);
                }
            }
            else
            {
                Directory.CreateDirectory(backupDir);
            }

            // For each downloaded file, the current program-data copy is backed up and deleted,
            // and any user-profile copy is deleted without replacement. The new file is then
            // copied into program data and removed from the source folder.
            foreach (string sourceFile in Directory.GetFiles(sourceDir))
            {
                string fileName = Path.GetFileName(sourceFile);
                string backupFile = backupDir + "\\" + fileName;
                string userProfileTargetFile = GeneralData.m_synozoUserProfileDirectory + "\\" + fileName;
                string programdataTargetFile = GeneralData.m_programDataSynoZoDirectory + "\\" + fileName;

                if (File.Exists(programdataTargetFile))
                {
                    File.Copy(programdataTargetFile, backupFile);
                    File.Delete(programdataTargetFile);
                }

                if (File.Exists(userProfileTargetFile))
                {
                    File.Delete(userProfileTargetFile);
                }

                File.Copy(sourceFile, programdataTargetFile);
                File.Delete(sourceFile);
            }
            // Non-recursive delete, which succeeds only when the loop has moved every file out and
            // the folder holds no subdirectories.
            Directory.Delete(sourceDir);
        }

        /// <summary>
        /// Creates the folder if it is missing, otherwise deletes its files; subfolders and their
        /// contents are left in place.
        /// </summary>
        private void prepareTargetDirectory(string fileFullPath)
        {
            if (!Directory.Exists(fileFullPath))
            {
                Directory.CreateDirectory(fileFullPath);
                return;
            }

            deleteFilesFromDirectory(fileFullPath);
        }

        public void deleteFilesFromDirectory(string dirPath)
        {
            string[] files = Directory.GetFiles(dirPath);
            foreach (string file in files)
            {
                File.Delete(file);
            }
        }

        public bool handleUpdate()
        {
            if (PartialUpdateChecker.s_lastFileList.Count == 0)
            {
                // An empty list is set to null and reported as failure, which YesButton_Click
                // shows as a download error.
                PartialUpdateChecker.s_lastFileList = null;
                return false;
            }

            numberOfFilesInDownload = PartialUpdateChecker.s_lastFileList.Count;
            try
            {
                // Several files share one emptied temp folder; a single file gets its folder
                // prepared inside downloadFile instead.
                if (PartialUpdateChecker.s_lastFileList.Count > 1)
                {
                    fileTempDirectory = Path.Combine(Path.GetTempPath(), "belrirelPartialUpdate");
                    prepareTargetDirectory(fileTempDirectory);
                }

                if (!downloadFile(PartialUpdateChecker.s_lastFileList[0]))
                {
                    return false;
                }
            }
            catch (Exception ex)
            {
                Logger.Instance.write("handleUpdate failed. ex.msg=" + ex.Message);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Builds the source URL and local path for one file and starts its asynchronous download.
        /// It returns false only if the root folder is unknown, the path resolves to null, or
        /// starting the download throws.
        /// </summary>
        private bool downloadFile(UpdateFile updateFile)
        {
            // Removing before adding leaves exactly one subscription per event, even though the
            // same client is reused for every file of the run.
            webClient.DownloadProgressChanged -= new DownloadProgressChangedEventHandler(client_DownloadProgressChanged);
            webClient.DownloadFileCompleted -= new AsyncCompletedEventHandler(client_DownloadFileCompleted);

            webClient.DownloadProgressChanged += new DownloadProgressChangedEventHandler(client_DownloadProgressChanged);
            webClient.DownloadFileCompleted += new AsyncCompletedEventHandler(client_DownloadFileCompleted);

            string baseDownloadPath;

            if (PartialUpdateChecker.s_lastFileList.Count == 1)
            {
                switch (updateFile.SaveInRootFolder)
                {
                    case UpdateFile.ERootFolder.localBelrirelUser:
                        baseDownloadPath = UpdateFile.GetFullPath(updateFile.SaveInRootFolder, updateFile.SaveInRelativePath);
                        break;
                    case UpdateFile.ERootFolder.temp:
                        // This only records the temp folder; the file itself is saved under the
                        // software-update subfolder built on the next line.
                        fileTempDirectory = Path.Combine(Path.GetTempPath(), "belrirelSoftwareUpdate");
                        baseDownloadPath = UpdateFile.GetFullPath(updateFile.SaveInRootFolder, Path.Combine(GeneralData.c_softwareUpdateDirectory, updateFile.SaveInRelativePath));
                        break;
                    default:
                        Logger.Instance.write("unknown root folder");
                        return false;
                }
                // GetFullPath gives null for a relative path that leaves its root folder.
                if (baseDownloadPath == null)
                {
                    return false;
                }
                prepareTargetDirectory(baseDownloadPath);
            }
            else
            {
                baseDownloadPath = fileTempDirectory;
            }

            sourceFile = stripDirs(PartialUpdateChecker.s_currentSessionUpdateUrl);
            sourceFile += updateFile.DownloadPath;
            // Only the file name of the download path is kept, and forward slashes are turned into
            // backslashes for the local path.
            destFile = baseDownloadPath + '\\' + getFileNameOnly(updateFile.DownloadPath);
            destFile = destFile.Replace('/', '\\');

            try
            {
                // This catch sees only errors raised while starting the download; failures during
                // the transfer arrive as e.Error in client_DownloadFileCompleted.
                webClient.DownloadFileAsync(new Uri(sourceFile), destFile);
            }
            catch (Exception ex)
            {
                Logger.Instance.write("download of file: " + updateFile.DownloadPath + " to local: " + baseDownloadPath + " failed. ex.msg=" + ex.Message);
                return false;
            }
            return true;
        }

        private bool postDownload(UpdateFile updateFile)
        {
            DoPostAction(updateFile.PostAction, destFile);

            return true;
        }

        private void neverCheckForUpdates_CheckedChanged(object sender, EventArgs e)
        {
            setNeverCheckForUpdate(neverCheckForUpdates.Checked);
        }

        /// <summary>
        /// set the value in the registry.
        /// </summary>
        private void setNeverCheckForUpdate(bool value)
        {
            // Creates the key if it is missing and overwrites the value with whatever
            // utils.parseBool produces for the flag.
            RegistryKey rkey = Registry.CurrentUser.CreateSubKey(GeneralData.c_BelrirelDriver_RegPath, RegistryKeyPermissionCheck.ReadWriteSubTree);
            rkey.SetValue("neverCheckForUpdates", utils.parseBool(value));
            rkey.Close();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Lays out the question, buttons, progress bar, hidden status label and check box, and
        /// wires the Yes, No and check-box handlers.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(UpdateDownloadForm));
            this.DLQuestionLabel = new System.Windows.Forms.Label();
            this.YesButton = new System.Windows.Forms.Button();
            this.NoButton = new System.Windows.Forms.Button();
            this.dlProgressBar = new System.Windows.Forms.ProgressBar();
            this.statusaLabel = new System.Windows.Forms.Label();
            this.neverCheckForUpdates = new System.Windows.Forms.CheckBox();
            this.SuspendLayout();
            // 
            // DLQuestionLabel
            // 
            this.DLQuestionLabel.AutoSize = true;
            this.DLQuestionLabel.Location = new System.Drawing.Point(37, 13);
            this.DLQuestionLabel.Name = "DLQuestionLabel";
            this.DLQuestionLabel.Size = new System.Drawing.Size(285, 13);
            this.DLQuestionLabel.TabIndex = 0;
            this.DLQuestionLabel.Text = "Would you like to download and install the newest update?";
            // 
            // YesButton
            // 
            this.YesButton.Location = new System.Drawing.Point(97, 41);
            this.YesButton.Name = "YesButton";
            this.YesButton.Size = new System.Drawing.Size(75, 23);
            this.YesButton.TabIndex = 1;
            this.YesButton.Text = "Yes";
            this.YesButton.UseVisualStyleBackColor = true;
            this.YesButton.Click += new System.EventHandler(this.YesButton_Click);
            // 
            // NoButton
            // 
            this.NoButton.Location = new System.Drawing.Point(178, 41);
            this.NoButton.Name = "NoButton";
            this.NoButton.Size = new System.Drawing.Size(75, 23);
            this.NoButton.TabIndex = 2;
            this.NoButton.Text = "No";
            this.NoButton.UseVisualStyleBackColor = true;
            this.NoButton.Click += new System.EventHandler(this.NoButton_Click);
            // 
            // dlProgressBar
            // 
            this.dlProgressBar.Location = new System.Drawing.Point(40, 80);
            this.dlProgressBar.Name = "dlProgressBar";
            this.dlProgressBar.Size = new System.Drawing.Size(282, 32);
            this.dlProgressBar.TabIndex = 3;
            // 
            // statusaLabel
            // 
            this.statusaLabel.Location = new System.Drawing.Point(40, 125);
            this.statusaLabel.Name = "statusaLabel";
            this.statusaLabel.Size = new System.Drawing.Size(201, 23);
            this.statusaLabel.TabIndex = 4;
            this.statusaLabel.Visible = false;
            // 
            // neverCheckForUpdates
            // 
            this.neverCheckForUpdates.AutoSize = true;
            this.neverCheckForUpdates.Location = new System.Drawing.Point(43, 173);
            this.neverCheckForUpdates.Name = "neverCheckForUpdates";
            this.neverCheckForUpdates.Size = new System.Drawing.Size(144, 17);
            this.neverCheckForUpdates.TabIndex = 5;
            this.neverCheckForUpdates.Text = "Never check for updates";
            this.neverCheckForUpdates.UseVisualStyleBackColor = true;
            this.neverCheckForUpdates.CheckedChanged += new System.EventHandler(this.neverCheckForUpdates_CheckedChanged);
            // 
            // UpdateDownloadForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(370, 202);
            this.Controls.Add(this.neverCheckForUpdates);
            this.Controls.Add(this.statusaLabel);
            this.Controls.Add(this.dlProgressBar);
            this.Controls.Add(this.NoButton);
            this.Controls.Add(this.YesButton);
            this.Controls.Add(this.DLQuestionLabel);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Name = "UpdateDownloadForm";
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}

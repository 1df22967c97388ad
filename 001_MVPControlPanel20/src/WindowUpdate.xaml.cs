/*
 * Runs the software update download dialog and keeps it in step with GuiLogic.Main. The
 * constructor registers two callbacks with Main, and each one marshals onto the UI thread: one
 * reports progress and one reports completion. OK starts the download through
 * Main.StartUpdateDownload. The window then moves from not started to in progress to completed and
 * never goes back, so one window runs one download at most. A one-second timer, created on the
 * first progress report, watches for a stall. After 20 ticks with no change it sets Main's status
 * to Error. Cancelling during a download only flags Main; the window closes when Main reports
 * completion with CancelCompleted.
 */
#region

using System;
using System.Timers;
using System.Windows;
using System.Windows.Input;

using GuiLogic; // For Main

#endregion

namespace MVPControlPanel20
{
    /// <summary>
    /// Interaction logic for WindowUpdate.xaml
    /// </summary>
    public partial class WindowUpdate 
    {
        private const double c_interval = 1000;            // 1 seconds
        private double m_currentProgressBarValue;          // The current progress bar value
        private double m_previousProgressBarValue;         // the previous progress bar value
        private Timer progressTimer;                       // The progress timer
        /// <summary>
        /// Counts consecutive timer ticks with an unchanged value; at 1000 ms per tick, 20 ticks is
        /// about 20 seconds.
        /// </summary>
        private int m_downloadNoChangeInSeconds = 0;       // If no change in the download %, then we gave an download error

        private enum EDownloadState
        {
            e_download_not_started = 0,
            e_donwload_in_progress = 1,
            e_download_completed = 2
        }

        private EDownloadState m_downloadState = EDownloadState.e_download_not_started;

        /// <summary>
        /// Static, so it is shared by every instance; set true by the constructor and cleared only
        /// in closeWindow.
        /// </summary>
        public static bool m_isWindowOpen = false;

        public WindowUpdate()
        {
            InitializeComponent();
            // The callbacks are registered before OK can be pressed, so Main has somewhere to
            // report once StartUpdateDownload runs.
            InvokeSetCallBacks();
            m_isWindowOpen = true;
        }

        private void Image_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            handleDownloadCancel();
        }

        private void Image_MouseLeftButtonDown_1(object sender, MouseButtonEventArgs e)
        {
            WindowState = WindowState.Minimized;
        }

        void Window_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            DragMove();
        }

        private void buttonUC1_Click(object sender, RoutedEventArgs e)
        {
            // Both buttons share this handler and are told apart by their Name.
            System.Windows.Controls.Button buttonObj = e.Source as System.Windows.Controls.Button;

            if (buttonObj.Name == "ButtonOK")
            {
                common.utils.checkRestartGUIRegKeyOK();
                // OK does nothing while a download is in progress, because neither branch matches
                // that state.
                if (m_downloadState == EDownloadState.e_download_not_started)
                {
                    m_downloadState = EDownloadState.e_donwload_in_progress;
                    downloadTextBlock.Visibility = Visibility.Hidden;
                    downloadPB.Value = 0.0;
                    statusTextBox.Text = common.utils.GetDynamicResource("DOWNLOADED") + " 0%";
                    ButtonCancel.IsEnabled = true;
                    ButtonOK.IsEnabled = false;
                    // The UI is switched to the downloading layout before the download starts, so
                    // early progress callbacks find the bar and text ready.
                    Main.Instance.StartUpdateDownload(this);
                    downloadPB.Visibility = Visibility.Visible;
                    statusTextBox.Visibility = Visibility.Visible;
                    return;
                }
                // The download has finished, so close the window.
                else if (m_downloadState == EDownloadState.e_download_completed)
                {
                    closeWindow();
                    return;
                }
            }
            else if(buttonObj.Name == "ButtonCancel")
            {
                handleDownloadCancel();
            }
            
        }

        /// <summary>
        /// While a download runs, this does not close the window. It sets CancelCompleted on Main
        /// and waits for onDownloadComplete, which closes on that status. In any other state it
        /// closes at once.
        /// </summary>
        public void handleDownloadCancel()
        {
            if (m_downloadState == EDownloadState.e_donwload_in_progress)
            {
                ButtonOK.IsEnabled = true;
                Main.Instance.SwUpdateDownloadStatus = Main.DownloadCompletionStatusEnum.CancelCompleted;
            }
            else
            {
                closeWindow();
            }
        }

        /// <summary>
        /// Gets called when the progress timer has elapsed
        /// </summary>
        /// <param name="source"></param>
        /// <param name="e"></param>
        public void progressTimer_Elapsed(object source, ElapsedEventArgs e)
        {
            // The timer is stopped at the start of each tick and restarted at the end, so ticks
            // never overlap. Elapsed runs on a thread-pool thread, not the UI thread.
            progressTimer.Stop();
            progressTimer.Enabled = false;
            // A tick that runs after onDownloadComplete stopped the timer must not start it again.
            if (m_downloadState == EDownloadState.e_download_completed)
            {
                return;
            }

            // For example, if the bar stays at 40 for 20 ticks, the status becomes Error and the
            // method returns without restarting the timer. If the status is already
            // CancelCompleted, the count keeps rising and the timer keeps running.
            if (m_previousProgressBarValue == m_currentProgressBarValue)
            {
                m_downloadNoChangeInSeconds++;
                if(m_downloadNoChangeInSeconds >= 20)
                {
                    if (Main.Instance.SwUpdateDownloadStatus != Main.DownloadCompletionStatusEnum.CancelCompleted)
                    {
                        Main.Instance.SwUpdateDownloadStatus = Main.DownloadCompletionStatusEnum.Error;
                        return;
                    }
                }
               
            }
            else
            {
                m_downloadNoChangeInSeconds = 0;
            }
            m_previousProgressBarValue = m_currentProgressBarValue;
            progressTimer.Interval = c_interval;
            progressTimer.Start();
        }

        /// <summary>
        /// Function to be called every time a progress is made while downloading SW
        /// </summary>
        public void onDownloadProgress(string textToShow, int percent)
        {
            downloadPB.Value = percent;
            statusTextBox.Text = textToShow;
            // The timer is created only here, so stall detection starts with the first progress
            // report. A download that never reports progress is not watched.
            if (progressTimer == null)
            {
                progressTimer = new Timer();
                progressTimer.Elapsed += new ElapsedEventHandler(progressTimer_Elapsed);
                progressTimer.Interval = c_interval;
                progressTimer.Start();
            }
            // The value is read back from the bar, which WPF keeps within its Minimum and Maximum,
            // so the stall check compares the shown value.
            m_currentProgressBarValue = downloadPB.Value;
        }

        /// <summary>
        /// Called when the download is complete
        /// </summary>
        public void onDownloadComplete()
        {
            // Get most up-to-date values from main model
            Main.DownloadCompletionStatusEnum completionStatus = Main.Instance.SwUpdateDownloadStatus;

            ButtonCancel.Visibility = Visibility.Hidden;
            statusTextBox.Visibility = Visibility.Visible;
            downloadPB.Visibility = Visibility.Hidden;
            ButtonOK.IsEnabled = true;

            m_previousProgressBarValue = 0;
            m_currentProgressBarValue = 0;
            m_downloadState = EDownloadState.e_download_completed;
            // The timer is null when no progress was ever reported.
            if (progressTimer != null)
            {
                progressTimer.Stop();
            }

            // A status that matches no case leaves the last progress text shown.
            switch (completionStatus)
            {
                // The download failed
                case Main.DownloadCompletionStatusEnum.Error:
                    // Error, NoUpdate and NoInternetConnection keep the window open; OK, now
                    // enabled and in the completed state, closes it.
                    statusTextBox.Text = (string)FindResource("SOFTWARE_UPDATE_DOWNLOAD_ERROR");
                    break;

                // Full Update
                case Main.DownloadCompletionStatusEnum.Success:
                    statusTextBox.Text = (string)FindResource("FULL_UPDATE_DOWNLOAD_COMPLETE_SUCCESS");
                    // Success and PartialSuccess show their message and then close the window
                    // three seconds later.
                    closeWindowAfterMessage();
                    break;

                // Partial Update
                case Main.DownloadCompletionStatusEnum.PartialSuccess:
                    statusTextBox.Text = (string)FindResource("PARTIAL_UPDATE_DOWNLOAD_COMPLETE_SUCCESS");
                    closeWindowAfterMessage();
                    break;

                // No update has happened
                case Main.DownloadCompletionStatusEnum.NoUpdate:
                    statusTextBox.Text = (string)FindResource("NO_UPDATE");
                    break;

                case Main.DownloadCompletionStatusEnum.NoInternetConnection:
                    statusTextBox.Text = (string)FindResource("NO_INTERNET_CONN");
                    break;
               
                case Main.DownloadCompletionStatusEnum.CancelCompleted:
                    // A cancelled download closes the window at once, with no message.
                    statusTextBox.Visibility = Visibility.Hidden;
                    closeWindow();
                    break;
            }
        }

        public void MyAction1(string textToShow, int percent)
        {
            // Main calls this from its own thread; Dispatcher.Invoke blocks that caller until the
            // UI has been updated.
            Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new Action((() => { onDownloadProgress(textToShow, percent); })));
        }

        public void MyAction2()
        {
            Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new Action((() => { onDownloadComplete(); })));
        }
     
        private void InvokeSetCallBacks()
        {
            // The order of args must match the parameters of SetSwUpdateCallbacksFunc: the
            // progress callback first, then the completion callback.
            object[] args = new object[2];

            Action<string, int> action = new Action<string, int>(MyAction1);
            Action action2 = new Action(MyAction2);

            args[0] = action;
            args[1] = action2;

            // The constructor already runs on the UI thread, so this Invoke runs
            // setCallBacksSwDownload synchronously.
            Dispatcher.Invoke(new Main.SetSwUpdateCallbacksFunc(Main.Instance.setCallBacksSwDownload), args);
        }

        private void NeverCheckForUpdates_Click(object sender, RoutedEventArgs e)
        {
            // Each click stores true; nothing in this window stores false.
            common.utils.setNeverCheckForUpdate(true);
        }

        public bool IsNeverCheckChecked
        {
            get
            {
                // The setting is read from common.utils each time the property is read, with no
                // cached copy.
                return common.utils.getNeverCheckForUpdate();
            }
        }

        private void closeWindow()
        {
            WindowUpdate.m_isWindowOpen = false;
            Close();
        }

        /// <summary>
        /// Closes the window three seconds later without blocking the UI thread, so the message
        /// shows meanwhile. A window already closed by then is left as it is.
        /// </summary>
        private void closeWindowAfterMessage()
        {
            // ContinueWith runs on a pool thread, so BeginInvoke moves the close back to the UI
            // thread.
            System.Threading.Tasks.Task.Delay(3000).ContinueWith(t => Dispatcher.BeginInvoke(new Action(() =>
            {
                if (IsLoaded)
                {
                    closeWindow();
                }
            })));
        }

        private void WindowUpdateKeyDown(object sender, KeyEventArgs e)
        {
            // With Alt held, F4 arrives as SystemKey, and the modifiers must be exactly Alt, so
            // Ctrl+Alt+F4 does not match.
            if ((Keyboard.Modifiers == (ModifierKeys.Alt)) && (e.SystemKey == Key.F4))
            {
                handleDownloadCancel();
                // Handled, so the system does not close the window while a download runs.
                e.Handled = true;
            }
        }

    }
}

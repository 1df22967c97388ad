/*
 * Once a day, if a GUI logic interface is set and an internet connection is found, reports the
 * license state through utils.SetInfo and fetches promotion texts for the user's language from
 * native code. When the first two entries are non-empty, it keeps the array and shows a tray
 * balloon with the third. Clicking the balloon hands the stored array to the GUI logic; closing or
 * clicking hides the icon and detaches the balloon handlers. The icon, the message array and the
 * interface are static, so a later instance replaces them for every instance.
 */
using System;
using System.Windows.Forms;
using common;
using System.Globalization;

namespace common
{
    public class CommunicatingWithServerBGWorker
    {
        static string[] promoMsg = null;
        static NotifyIcon notifyIcon = null;
        /// <summary>
        /// 86,400,000 ms; the first tick comes a full day after Start, not at startup.
        /// </summary>
        public const double c_dayInterval = 24 * 60 * 60 * 1000; // one Day (24*60*60*1000) milliseconds
        private System.Timers.Timer communicationTimer;
        private static GuiLogicInterface s_mainGuiLogicInterface;

        public CommunicatingWithServerBGWorker(GuiLogicInterface mainGuiLogicInt)
        {
            s_mainGuiLogicInterface = mainGuiLogicInt;

            // The icon is made visible and hidden again at once; only the close handler is
            // attached here, and showToolTip adds handlers for each balloon.
            notifyIcon = new NotifyIcon();
            notifyIcon.Icon = new System.Drawing.Icon(GeneralData.m_installDirectory + "\\Images\\TrayIcons\\Main_on_Problem_off_Power_off.ico");
            notifyIcon.Visible = true;
            notifyIcon.BalloonTipClosed += new EventHandler(promoBalloonTipClosed);
            notifyIcon.Visible = false;
            Start();
        }

        public void Start()
        {
            try
            {
                communicationTimer = new System.Timers.Timer();
                communicationTimer.Elapsed += new System.Timers.ElapsedEventHandler(communicateWithServerTimer_Elapsed);
                communicationTimer.Interval = c_dayInterval;
                communicationTimer.Start();
            }
            catch (Exception e)
            {
                Logger.Instance.write("Exception thrown, in CommunicatingWithServerBGWorker, in BGWorker/Timer init .\n\t\tMsg is: " + e.Message);
            }

        }


        /// <summary>
        /// Returns an English language name: the stored choice if there is one, else the current
        /// culture's two-letter prefix mapped to a five-letter code. Example: culture "fr-CA" gives
        /// "fr", then "fr-FR", then "French"; a stored code not in the list gives "English".
        /// </summary>
        public string SelectedLanguage()
        {
            string prev = utils.getRegistryString("UserChoiceCulture");
            if (string.IsNullOrEmpty(prev)) //if user didn't choose a Language - the default is by 'systemCulture'
            {
                String CurCult = CultureInfo.CurrentCulture.Name;
                string cult = CurCult.Substring(0, 2);
                prev = getFiveLettersLang(cult);
            }
            return fiveLetters2LanguageName(prev);
        }

        const int chsANSI = 936;
        const int chtANSI = 950;

        // return culture name in five letters
        public string getFiveLettersLang(string culture)
        {
            // Only the listed prefixes are mapped. Any other prefix, and "zh" under a code page
            // matching neither constant, falls through to "en-US".
            if (culture.Equals("de"))
            {
                return "de-DE";
            }
            else if (culture.Equals("en"))
            {
                return "en-US";
            }

            else if (culture.Equals("fr"))
            {
                return "fr-FR";
            }

            else if (culture.Equals("ja"))
            {
                return "ja-JP";
            }

            else if (culture.Equals("ru"))
            {
                return "ru-RU";
            }

            else if (culture.Equals("es"))
            {
                return "es-ES";
            }

            else if (culture.Equals("zh"))
            {
                // The Chinese variant is chosen from the current culture's ANSI code page, not
                // from the culture name.
                if (chsANSI == CultureInfo.CurrentCulture.TextInfo.ANSICodePage)
                    return "zh-CHS";

                else if (chtANSI == CultureInfo.CurrentCulture.TextInfo.ANSICodePage)
                    return "zh-CHT";
            }

            return "en-US";

        }

        public string fiveLetters2LanguageName(string lang)
        {
            if (lang.Equals("de-DE"))
            {
                return "German";
            }
            else if (lang.Equals("en-US"))
            {
                return "English";

            }
            else if (lang.Equals("fr-FR"))
            {
                return "French";

            }
            else if (lang.Equals("ja-JP"))
            {
                return "Japanese";

            }
            else if (lang.Equals("ru-RU"))
            {
                return "Russian";

            }
            else if (lang.Equals("es-ES"))
            {
                return "Spanish";

            }

            else if (lang.Equals("zh-CHS"))
            {
                return "Simplified Chines";

            }
            else if (lang.Equals("zh-CHT"))
            {
                return "Traditional Chinese";

            }
            else
            { return "English"; }


        }

        public void communicateWithServerTimer_Elapsed(object source, System.Timers.ElapsedEventArgs e)
        {
            // The timer is stopped during the network work and restarted at the end, so ticks
            // never overlap and the next one comes a day after this one finishes.
            communicationTimer.Stop();
            if (s_mainGuiLogicInterface != null && utils.CheckForInternetConnection())
            {
                // A null key means the native status check gets no user key.
                bool hasLic = NativeMethods.GetLicenseStatus(null) == Custom_enums.ELicenseStatus.e_ls_activated;
                utils.SetInfo(hasLic);
                string[] msgs = NativeMethods.GetPromotionMsg(SelectedLanguage());
                // Expects at least three entries. Only arrays with non-empty first and second
                // entries are kept and shown; otherwise the previous promoMsg stays.
                if (msgs[0] != "" && msgs[1] != "")
                {
                    promoMsg = msgs;
                    showToolTip(msgs[2]);
                }
            }
            communicationTimer.Start();
        }

        private void showToolTip(string msg)
        {
            notifyIcon.Visible = true;
            // Each call adds one subscription of each handler; the close handler removes one of
            // each, and a click runs it too.
            notifyIcon.BalloonTipClicked += new EventHandler(promoBalloonTipClicked);
            notifyIcon.BalloonTipClosed += new EventHandler(promoBalloonTipClosed);

            if (msg != null)
            {
                notifyIcon.ShowBalloonTip(GeneralData.c_baloonTipDuration, "Promotional Messsage", msg, ToolTipIcon.Info);
            }
            else
            {
                notifyIcon.ShowBalloonTip(GeneralData.c_baloonTipDuration, "Promotional Messsage", "you have a message", ToolTipIcon.Info);
            }


        }

        /// <summary>
        /// Hides the icon, detaches the balloon's handlers as a close does, and passes the stored
        /// promotion array to the GUI logic.
        /// </summary>
        private static void promoBalloonTipClicked(object sender, EventArgs e)
        {
            notifyIcon.Visible = false;
            promoBalloonTipClosed(sender, e);
            // Passes the array kept last, which may come from an earlier tick.
            s_mainGuiLogicInterface.presentPromotionMsg(promoMsg);
        }

        /// <summary>
        /// Delegates to the same static method compare equal, so -= with a new delegate removes an
        /// existing subscription.
        /// </summary>
        private static void promoBalloonTipClosed(object sender, EventArgs e)
        {
            //balloon tip can no longer be clicked.
            notifyIcon.Visible = false;
            notifyIcon.BalloonTipClicked -= new EventHandler(promoBalloonTipClicked);
            notifyIcon.BalloonTipClosed -= new EventHandler(promoBalloonTipClosed);
        }
    }
}

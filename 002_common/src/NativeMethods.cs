using System;
using System.Runtime.InteropServices;
using System.Security;
using System.Text;
using common.Custom_enums;

namespace common
{
    /// <summary>
    /// The user32 SB_HORZ and SB_VERT codes, passed as ShowScrollBar's wBar.
    /// </summary>
    public enum ScrollBarDirection
    {
        SB_HORZ = 0,
        SB_VERT = 1
    }

    /// <summary>
    /// P/Invoke declarations for the driver's services DLL and the few user32 calls the GUIs make.
    /// Text crosses as ANSI strings; returned strings are allocated by the DLL and freed by the
    /// marshaller.
    /// </summary>
    [SuppressUnmanagedCodeSecurity]
    public static class NativeMethods
    {
        /// <summary>
        /// Resolved by name through the standard DLL search order on the first call into it.
        /// </summary>
        private const string c_servicesDll = "BelrirelServices.dll";
        /// <summary>
        /// Characters per returned text buffer. The same size is passed to the DLL with each
        /// buffer.
        /// </summary>
        private const int c_textBufferSize = 512;

        public delegate void dLogger(string message);

        /// <summary>
        /// Values match user32's SW_ codes; cast to int for ShowWindow's nCmdShow.
        /// </summary>
        public enum ShowWindowState
        {
            SW_HIDE = 0,
            SW_SHOWNORMAL = 1,
            SW_SHOWMINIMIZED = 2,
            SW_SHOWMAXIMIZED = 3,
            SW_SHOWNOACTIVATE = 4,
            SW_SHOW = 5,
            SW_MINIMIZE = 6,
            SW_RESTORE = 9
        }

        // user32
        [DllImport("user32.dll")]
        public static extern bool ShowScrollBar(IntPtr hWnd, int wBar, bool bShow);
        [DllImport("user32.dll")]
        public static extern bool ShowWindow(IntPtr hWnd, int nCmdShow);
        [DllImport("user32.dll")]
        public static extern bool SetForegroundWindow(IntPtr hWnd);

        // GPUs
        [DllImport(c_servicesDll)]
        public static extern uint GUI_getGpuNum();
        /// <summary>
        /// Without MarshalAs, bool returns and parameters are read as the 4-byte Win32 BOOL, so the
        /// native side must use BOOL, not a one-byte bool.
        /// </summary>
        [DllImport(c_servicesDll)]
        public static extern bool GUI_getIGPUExists();
        [DllImport(c_servicesDll)]
        public static extern int GUI_getPresentingGpu();
        [DllImport(c_servicesDll)]
        public static extern bool GUI_getIsMobile();
        [DllImport(c_servicesDll)]
        public static extern int GUI_getBulkNum();
        [DllImport(c_servicesDll)]
        public static extern long GUI_getVendorId(uint index);
        [DllImport(c_servicesDll)]
        public static extern long GUI_getBusId(uint index);
        [DllImport(c_servicesDll)]
        public static extern bool GUI_isPrimary(uint index);
        [DllImport(c_servicesDll)]
        public static extern string getGPUName(uint index);
        [DllImport(c_servicesDll)]
        public static extern string getGPUDriver(uint index);
        [DllImport(c_servicesDll)]
        public static extern bool singleGPUDescriptor();
        [DllImport(c_servicesDll)]
        public static extern EDeviceMode getDeviceMode();

        // power management
        [DllImport(c_servicesDll)]
        public static extern bool GPM_permanentPowerOn();
        [DllImport(c_servicesDll)]
        public static extern bool GPM_permanentPowerOff(bool force);
        [DllImport(c_servicesDll)]
        public static extern bool GPM_control(bool enable);
        [DllImport(c_servicesDll)]
        public static extern bool isDynamicPowerSupportedInUSB();

        // games list and in-game icon
        [DllImport(c_servicesDll)]
        public static extern bool AllowChangingGamesList();
        [DllImport(c_servicesDll)]
        public static extern bool isGameIconAndGameListGroupDisabled();

        // license
        [DllImport(c_servicesDll)]
        public static extern ELicenseStatus GetLicenseStatus(string activationKey);
        [DllImport(c_servicesDll)]
        public static extern ELicenseStatus forceActivate(string activationKey);
        [DllImport(c_servicesDll)]
        public static extern ELicenseStatus AutoActivate(string activationKey);
        [DllImport(c_servicesDll)]
        public static extern bool TransferLicense();
        [DllImport(c_servicesDll)]
        public static extern uint getActivationLastErrorCode();
        [DllImport(c_servicesDll)]
        public static extern string getActivationLastErrorStr();
        [DllImport(c_servicesDll)]
        public static extern bool ShouldBelrirelRun();
        [DllImport(c_servicesDll)]
        public static extern string GetStatusLabelString();
        [DllImport(c_servicesDll)]
        public static extern bool isVVEnabledByLicense();
        [DllImport(c_servicesDll)]
        public static extern bool isHPEnabledByLicense();
        [DllImport(c_servicesDll)]
        public static extern bool isPowerMgmtEnabledByLicense();
        [DllImport(c_servicesDll)]
        public static extern bool isManualActivateButtonVisible();
        [DllImport(c_servicesDll)]
        public static extern int getDaysLeft();
        [DllImport(c_servicesDll)]
        public static extern int GetDayCount();
        [DllImport(c_servicesDll)]
        public static extern bool LicenseExpiration();
        [DllImport(c_servicesDll)]
        public static extern bool isEligible(string userInfo, string reserved);
        [DllImport(c_servicesDll)]
        public static extern void SendBadActivationInfo(string userInfo);
        [DllImport(c_servicesDll)]
        public static extern bool SendInfo(string userInfo);
        /// <summary>
        /// The DLL keeps only a function pointer. The caller must hold a reference to the delegate
        /// for as long as the DLL may call it, or it can be collected.
        /// </summary>
        [DllImport(c_servicesDll)]
        public static extern void LoggerRegisterInServiceDll(dLogger logger);

        /// <summary>
        /// EntryPoint keeps the native name for the public wrapper, which turns the buffers into
        /// strings.
        /// </summary>
        [DllImport(c_servicesDll, EntryPoint = "getCurrentLicenseDisplayText")]
        private static extern void getCurrentLicenseDisplayTextInternal(ELicenseStatus status,
            StringBuilder text, int textSize, StringBuilder toolTip, int toolTipSize);

        public static void getCurrentLicenseDisplayText(ELicenseStatus status, out string text, out string toolTip)
        {
            StringBuilder textBuilder = new StringBuilder(c_textBufferSize);
            StringBuilder toolTipBuilder = new StringBuilder(c_textBufferSize);
            // Each buffer's capacity is passed as its size, so the DLL is told 512 for both.
            getCurrentLicenseDisplayTextInternal(status, textBuilder, c_textBufferSize, toolTipBuilder, c_textBufferSize);
            text = textBuilder.ToString();
            toolTip = toolTipBuilder.ToString();
        }

        [DllImport(c_servicesDll, EntryPoint = "GetPromotionMsg")]
        private static extern void GetPromotionMsgInternal(string language, StringBuilder imageUrl, StringBuilder clickUrl,
            StringBuilder balloonText, StringBuilder height, StringBuilder width, int size);

        /// <summary>
        /// The current promotion: its image address, the address a click opens, the balloon text
        /// and the image's height and width. The first two are empty when there is none.
        /// </summary>
        public static string[] GetPromotionMsg(string language)
        {
            // Five buffers in the order the DLL fills them. Height and width come back as text;
            // WindowPromotionMsg converts them.
            StringBuilder[] fields = new StringBuilder[5];
            for (int i = 0; i < fields.Length; i++)
            {
                fields[i] = new StringBuilder(c_textBufferSize);
            }
            // One size is passed for all five, so every buffer must hold c_textBufferSize
            // characters.
            GetPromotionMsgInternal(language, fields[0], fields[1], fields[2], fields[3], fields[4], c_textBufferSize);
            // A buffer the DLL leaves untouched becomes an empty string, never null.
            return Array.ConvertAll(fields, field => field.ToString());
        }
    }
}

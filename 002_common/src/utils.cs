using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Web;
using System.Xml;
using Microsoft.Win32;

namespace common
{
    public static class utils
    {
        private const string c_activationKeyValueName = "ActivationKey";
        private const string c_activationKeyBackupFileName = "activationKey.bak";
        private static readonly Regex s_actKeyFormat = new Regex("^[A-Z0-9]+(-[A-Z0-9]+)+$", RegexOptions.IgnoreCase);
        private static readonly Regex s_newActKeyFormat = new Regex("^[A-Z0-9]{5}(-[A-Z0-9]{5}){4}$", RegexOptions.IgnoreCase);
        private static readonly char[] s_invalidFileNameChars = { '\\', '/', ':', '*', '?', '"', '<', '>', '|' };

        /// <summary>
        /// Looks up a localized text by its key; set by the GUI through Main.setCallBacks.
        /// </summary>
        public static Func<string, string> GetDynamicResource = null;

        /// <summary>
        /// Set by isCorrectNumOfGpus: the driver reports fewer than two GPUs, so the product cannot
        /// switch between them.
        /// </summary>
        public static bool onlyOneGPU = false;

        public static string parseBool(bool value)
        {
            return value ? "1" : "0";
        }

        /// <summary>
        /// Shows the error and ends the process with -1.
        /// </summary>
        public static void ExitWithMessage(string message, string stackTrace)
        {
            Logger.Instance.write(message + "\n" + stackTrace);
            MessageBoxWrapper.MessageBox(message + "\n\n" + stackTrace, ConfigData.s_GuiName + " Error");
            Environment.Exit(-1);
        }

        /// <summary>
        /// Turns an XML element name back into the name shown in the settings tree.
        /// </summary>
        public static string correctNameForNodeElement(string name)
        {
            return XmlConvert.DecodeName(name.Trim());
        }

        /// <summary>
        /// Encodes every character an XML name cannot hold as _xHHHH_, so the result serves both as
        /// an element name and as raw element text.
        /// </summary>
        public static string translateNameToXmlComplientText(string text)
        {
            return XmlConvert.EncodeLocalName(text);
        }

        public static string translateXmlComplientTextToRegularText(string xmlText)
        {
            return XmlConvert.DecodeName(HttpUtility.HtmlDecode(xmlText));
        }

        /// <summary>
        /// Writes one game section in the form ConfigData.LoadDataFromIni reads back.
        /// </summary>
        public static void writeGameInBelrirelLoader(TextWriter tw, string exactName, string active, string renderOnGpu, string checkedAsDeleted)
        {
            tw.WriteLine("[" + exactName.Replace('\\', '/') + "]");
            tw.WriteLine(ConfigData.c_active.ToUpperInvariant() + " = " + active);
            tw.WriteLine(ConfigData.c_renderOnGpu.ToUpperInvariant() + " = " + renderOnGpu);
            if (checkedAsDeleted != null)
            {
                tw.WriteLine(ConfigData.c_checkedAsDeleted.ToUpperInvariant() + " = " + checkedAsDeleted);
            }
        }

        public static bool validateFriendlyName(string friendlyName)
        {
            return !string.IsNullOrWhiteSpace(friendlyName);
        }

        /// <summary>
        /// A valid exact name is an .exe file name: something before the extension and no path or
        /// wildcard characters.
        /// </summary>
        public static bool validateExactName(string exactName)
        {
            if (string.IsNullOrWhiteSpace(exactName))
            {
                return false;
            }
            string name = exactName.Trim();
            return name.Length > ".exe".Length &&
                name.EndsWith(".exe", StringComparison.OrdinalIgnoreCase) &&
                name.IndexOfAny(s_invalidFileNameChars) == -1;
        }

        /// <summary>
        /// The product needs an integrated and a discrete GPU; sets onlyOneGPU from the driver's
        /// GPU count.
        /// </summary>
        public static bool isCorrectNumOfGpus(string productName)
        {
            uint gpuCount = NativeMethods.GUI_getGpuNum();
            onlyOneGPU = gpuCount < 2;
            Logger.Instance.write(productName + ": " + gpuCount + " GPUs found");
            return !onlyOneGPU;
        }

        /// <summary>
        /// The settings files name the rendering GPU "I" (integrated) or "D" (discrete, also the
        /// default).
        /// </summary>
        public static string GpuConfigToModeString(Custom_enums.ERenderingGpu gpu)
        {
            return (gpu == Custom_enums.ERenderingGpu.e_r_Integrated) ? "I" : ConfigData.c_defaultRenderingGpu;
        }

        /// <summary>
        /// Returns null when the file cannot be read.
        /// </summary>
        public static byte[] readByteArrayFromFile(string filePath)
        {
            try
            {
                return File.ReadAllBytes(filePath);
            }
            catch (Exception e)
            {
                Logger.Instance.write("readByteArrayFromFile " + filePath + " failed: " + e.Message);
                return null;
            }
        }

        // ---- the control panel's and the updater's shared registry key (GeneralData.c_BelrirelDriver_RegPath)

        public static string getRegistryString(string valueName)
        {
            using (RegistryKey key = Registry.CurrentUser.OpenSubKey(GeneralData.c_BelrirelDriver_RegPath))
            {
                return (key == null) ? null : key.GetValue(valueName) as string;
            }
        }

        public static void setRegistryString(string valueName, string value)
        {
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(GeneralData.c_BelrirelDriver_RegPath, RegistryKeyPermissionCheck.ReadWriteSubTree))
            {
                key.SetValue(valueName, value);
            }
        }

        /// <summary>
        /// Only a stored "1" reads as true; a missing value reads as false.
        /// </summary>
        public static bool getRegistryBoolean(string valueName)
        {
            return getRegistryString(valueName) == parseBool(true);
        }

        public static void setRegistryBoolean(string valueName, bool value)
        {
            setRegistryString(valueName, parseBool(value));
        }

        /// <summary>
        /// Asks the updater (which watches restartGui) to restart the control panel.
        /// </summary>
        public static void setRestartGuiRegKey()
        {
            setRegistryBoolean(GeneralData.c_restartGui, true);
        }

        /// <summary>
        /// Makes sure restartGui holds a value ("0" when unset) before a download may set it.
        /// </summary>
        public static void checkRestartGUIRegKeyOK()
        {
            if (getRegistryString(GeneralData.c_restartGui) == null)
            {
                setRegistryBoolean(GeneralData.c_restartGui, false);
            }
        }

        /// <summary>
        /// The "never check for updates" choice the updater reads (PartialUpdateChecker).
        /// </summary>
        public static void setNeverCheckForUpdate(bool neverCheck)
        {
            setRegistryBoolean(GeneralData.c_neverCheckForUpdates, neverCheck);
        }

        public static bool getNeverCheckForUpdate()
        {
            return PartialUpdateChecker.getNeverCheckForUpdates();
        }

        /// <summary>
        /// Connects to the vendor's server (PartialUpdateChecker.getServerAddress).
        /// </summary>
        public static bool CheckForInternetConnection()
        {
            try
            {
                Uri server = new Uri(PartialUpdateChecker.getServerAddress());
                using (TcpClient client = new TcpClient())
                {
                    return client.ConnectAsync(server.Host, server.Port).Wait(5000) && client.Connected;
                }
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// True when Windows has a program registered to open mailto: links.
        /// </summary>
        public static bool CheckDefaultMailClient()
        {
            using (RegistryKey command = Registry.ClassesRoot.OpenSubKey(@"mailto\shell\open\command"))
            {
                return command != null && !string.IsNullOrEmpty(command.GetValue("") as string);
            }
        }

        /// <summary>
        /// True when the program was started with the "hide" argument.
        /// </summary>
        public static bool hasHideInCmdParam()
        {
            return Environment.GetCommandLineArgs().Skip(1).Any(arg => arg == "hide");
        }

        /// <summary>
        /// Starts the updater from the install folder unless it already runs, for this product
        /// (MVP 2.0) and with this process as the parent it restarts after a partial update.
        /// </summary>
        public static void makeSureVeltaLinIsUp(string productName)
        {
            if (Process.GetProcessesByName(GeneralData.c_ServicesProcName).Length > 0)
            {
                return;
            }
            try
            {
                Process.Start(Path.Combine(GeneralData.m_installDirectory, "VeltaLin.exe"), "mvp 2 " + Process.GetCurrentProcess().ProcessName);
            }
            catch (Exception e)
            {
                Logger.Instance.write(productName + ": cannot start the updater: " + e.Message);
            }
        }

        // ---- license

        /// <summary>
        /// An activation key is made of letter and digit groups joined by dashes.
        /// </summary>
        public static bool validateActKey(string key)
        {
            return key != null && s_actKeyFormat.IsMatch(key.Trim());
        }

        /// <summary>
        /// The complete (new) key format: five groups of five letters or digits.
        /// </summary>
        public static bool isNewActivationKey(string key)
        {
            return key != null && s_newActKeyFormat.IsMatch(key.Trim());
        }

        /// <summary>
        /// The key of the current license, which the driver stores encrypted on the shared key;
        /// empty when there is none.
        /// </summary>
        public static string getCurrentActivationKey()
        {
            return getStringDec(getRegistryString(c_activationKeyValueName));
        }

        /// <summary>
        /// The key saved to ProgramData before a restart by the cleaner; null when there is none.
        /// </summary>
        public static string getActivationKeyFromBackupFile()
        {
            string backupFile = GeneralData.m_programDataSynoZoDirectory + @"\" + c_activationKeyBackupFileName;
            return File.Exists(backupFile) ? File.ReadAllText(backupFile).Trim() : null;
        }

        /// <summary>
        /// Encrypts with ShiftCryptor; the result is kept as Base64 of its UTF-16 code units, so it
        /// can be stored as registry text and passed as a plain string.
        /// </summary>
        public static string getStringEnc(string text)
        {
            return Convert.ToBase64String(Encoding.Unicode.GetBytes(ShiftCryptor.encrypt(text)));
        }

        public static string getStringDec(string storedText)
        {
            if (string.IsNullOrEmpty(storedText))
            {
                return "";
            }
            return ShiftCryptor.decrypt(Encoding.Unicode.GetString(Convert.FromBase64String(storedText)));
        }

        /// <summary>
        /// The machine's user info followed by the given fields, separated by ';', encrypted for the
        /// license server.
        /// </summary>
        public static string getUserInfoStringEnc(List<object> data)
        {
            return getStringEnc(SystemInfo.getUserInfoString() + string.Join(";", data.Select(x => Convert.ToString(x, CultureInfo.InvariantCulture))));
        }

        /// <summary>
        /// Sends the user info with the license state and the active time so far through the
        /// driver's services.
        /// </summary>
        public static bool SetInfo(bool hasLicense)
        {
            return NativeMethods.SendInfo(getUserInfoStringEnc(new List<object> {
                NativeMethods.GUI_getBulkNum(), parseBool(hasLicense), SfiCounterUtils.getTotalActiveTimeSecs() }));
        }

        public static bool LicenseDisabled()
        {
            return NativeMethods.GetLicenseStatus(null) == Custom_enums.ELicenseStatus.e_ls_disabled;
        }

        /// <summary>
        /// Tells the user that the program restarts to finish the license change.
        /// </summary>
        public static void RestartMessageBox()
        {
            string text = (GetDynamicResource != null) ? GetDynamicResource("RESTART_REQUIRED") : "The control panel will restart to complete the license change.";
            MessageBoxWrapper.MessageBox(text, ConfigData.s_GuiName);
        }
    }
}

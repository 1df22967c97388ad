using System;
using System.IO;
using System.Web;
using System.Xml;

namespace common
{
    public static class utils
    {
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
    }
}

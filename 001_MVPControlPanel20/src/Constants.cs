/*
 * Shared color values for the UI: one brush and one Color parsed once at type load, and the rest
 * kept as hex strings.
 */
namespace MVPControlPanel20
{
    public static class Constants
    {
        /// <summary>
        /// Declared above FOREGROUND_BLUE because static initializers run in text order. If it came
        /// later, it would still be null when the brush is converted.
        /// </summary>
        private static System.Windows.Media.BrushConverter bc = new System.Windows.Media.BrushConverter();
        public static readonly System.Windows.Media.Brush FOREGROUND_BLUE = (System.Windows.Media.Brush)bc.ConvertFromString("#8dd5ff");
        public static readonly string FOREGROUND_BLUE_DISABLED = "#6EA5C4";
        public static readonly System.Windows.Media.Color FOREGROUND_SHADOW = (System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString("#0e1d29");
        public static readonly string FOREGROUND_GRAY = "#8D8D8D";
        public static readonly string HP_VV_TEXT_FORGROUND_RED = "#AD0000"; // it is during HP
        public static readonly string HP_VV_TEXT_FORGROUND_GREEN = "#03d000"; // it is during HP
        public static readonly string HP_SYMBOL_RED = "#DA3537"; // it is during HP
        public static readonly string HP_SYMBOL_WHITE = "#FFFFFF"; // it is during HP
        public static readonly string BACKGROUND_BLUE = "#001742";
    }
}

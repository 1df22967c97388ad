using System;
using System.IO;

namespace common
{
    /// <summary>
    /// Writes one line per call, with Prefix and a time stamp, to a log file in the temp folder.
    /// Nothing is written while ShouldWrite is off; it starts on when the GeneralData logging file
    /// exists.
    /// </summary>
    public class Logger
    {
        public static bool ShouldWrite = File.Exists(GeneralData.c_enableLoggingFileName);
        public static string Prefix = "";

        private static readonly Logger s_instance = new Logger();
        private static readonly object s_padlock = new object();
        private readonly string m_logFilePath = Path.Combine(Path.GetTempPath(), "BelrirelLog.txt");

        public static Logger Instance
        {
            get { return s_instance; }
        }

        public void write(string message)
        {
            if (!ShouldWrite)
            {
                return;
            }
            lock (s_padlock)
            {
                File.AppendAllText(m_logFilePath, Prefix + " " + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff") + " " + message + Environment.NewLine);
            }
        }
    }
}

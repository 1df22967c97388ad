// Stand-in for the third-party RegistryMonitor class (a wrapper of Windows'
// RegNotifyChangeKeyValue), compiled into common. Mono has no registry change notification, so
// this one polls the key: it reads the key's value names and values a few times a second and
// raises RegChanged when they differ from the last reading. A change made by another process is seen because each poll opens the key anew.
using System;
using System.IO;
using System.Linq;
using System.Threading;
using Microsoft.Win32;

namespace common
{
    public class RegistryMonitor
    {
        private const int c_pollIntervalMs = 250;

        private readonly RegistryHive m_hive;
        private readonly string m_subKey;
        private Thread m_thread;
        private volatile bool m_stopping;

        public event EventHandler RegChanged;
        public event ErrorEventHandler Error;

        public RegChangeNotifyFilter RegChangeNotifyFilter { get; set; }

        public RegistryMonitor(RegistryHive hive, string subKey)
        {
            m_hive = hive;
            m_subKey = subKey;
        }

        public void Start()
        {
            if (m_thread != null)
            {
                return;
            }
            m_stopping = false;
            string baseline = ReadKey();
            m_thread = new Thread(() => Poll(baseline)) { IsBackground = true, Name = "RegistryMonitor " + m_subKey };
            m_thread.Start();
        }

        public void Stop()
        {
            m_stopping = true;
            m_thread = null;
        }

        private void Poll(string last)
        {
            while (!m_stopping)
            {
                Thread.Sleep(c_pollIntervalMs);
                try
                {
                    string current = ReadKey();
                    if (current != last)
                    {
                        last = current;
                        EventHandler handler = RegChanged;
                        if (handler != null && !m_stopping)
                        {
                            handler(this, EventArgs.Empty);
                        }
                    }
                }
                catch (Exception e)
                {
                    ErrorEventHandler handler = Error;
                    if (handler != null)
                    {
                        handler(this, new ErrorEventArgs(e));
                    }
                }
            }
        }

        /// <summary>
        /// One text holding the key's values; a missing key reads as empty.
        /// </summary>
        private string ReadKey()
        {
            using (RegistryKey key = RegistryKey.OpenBaseKey(m_hive, RegistryView.Default).OpenSubKey(m_subKey))
            {
                if (key == null)
                {
                    return "";
                }
                return string.Join("\n", key.GetValueNames().OrderBy(n => n).Select(n => n + "=" + key.GetValue(n)));
            }
        }
    }
}

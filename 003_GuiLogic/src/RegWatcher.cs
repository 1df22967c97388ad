using System.Threading;
using Microsoft.Win32;
using common;

namespace GuiLogic
{
    /// <summary>
    /// Runs on its own thread (Main.startRegThread) and watches the driver's registry key: when the
    /// driver changes it, the GUI logic re-reads the rendering GPU, the GPUs and the license. The
    /// thread ends when Main.onClose aborts it.
    /// </summary>
    public class RegWatcher
    {
        public static GuiLogicInterface GuiLogicInstance;

        public static void Run()
        {
            RegistryMonitor monitor = new RegistryMonitor(RegistryHive.LocalMachine, GeneralData.c_gpuPower_RegPath);
            monitor.RegChangeNotifyFilter = RegChangeNotifyFilter.Value;
            monitor.RegChanged += (sender, e) => DriverKeyChanged();
            monitor.Error += PowerRegMonitor.RegMonitorError;
            monitor.Start();
            try
            {
                Thread.Sleep(Timeout.Infinite);
            }
            finally
            {
                monitor.Stop();
            }
        }

        private static void DriverKeyChanged()
        {
            GuiLogicInstance.handleRenderingOnGpuChanged();
            utils.isCorrectNumOfGpus(ConfigData.s_GuiName);
            GuiLogicInstance.updateGPUs();
            GuiLogicInstance.handleLicenseChangeEvent();
        }
    }
}

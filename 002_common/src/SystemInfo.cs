using System;
using System.Text;
using common.Custom_enums;

namespace common
{
    /// <summary>
    /// The display adapters and machine description, as the driver's services report them.
    /// </summary>
    public class SystemInfo
    {
        private static readonly SystemInfo s_instance = new SystemInfo();

        public static SystemInfo Instance
        {
            get { return s_instance; }
        }

        public int getGPUCount()
        {
            return (int)NativeMethods.GUI_getGpuNum();
        }

        public long getDisplayAdapterVendorId(gpu_index index)
        {
            return NativeMethods.GUI_getVendorId((uint)index);
        }

        public long getBusId(gpu_index index)
        {
            return NativeMethods.GUI_getBusId((uint)index);
        }

        public bool isPrimary(gpu_index index)
        {
            return NativeMethods.GUI_isPrimary((uint)index);
        }

        /// <summary>
        /// The machine description a support request carries: the OS and each GPU's name and
        /// driver version.
        /// </summary>
        public static string getUserInfoString()
        {
            StringBuilder sb = new StringBuilder();
            sb.AppendLine("OS: " + Environment.OSVersion);
            for (uint i = 0; i < NativeMethods.GUI_getGpuNum(); i++)
            {
                sb.AppendLine("GPU " + i + ": " + NativeMethods.getGPUName(i) + ", " + NativeMethods.getGPUDriver(i));
            }
            return sb.ToString();
        }

        /// <summary>
        /// The user info an activation sends is complete only when the driver reports at least one
        /// GPU and names every one of them.
        /// </summary>
        public static bool checkUserInfoString()
        {
            uint gpuCount = NativeMethods.GUI_getGpuNum();
            for (uint i = 0; i < gpuCount; i++)
            {
                if (string.IsNullOrEmpty(NativeMethods.getGPUName(i)))
                {
                    return false;
                }
            }
            return gpuCount > 0;
        }
    }
}

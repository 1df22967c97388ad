/*
 * Static helpers for GPU information: some forward to NativeMethods, others combine SystemInfo
 * readings into enum values. The system configuration comes from the vendor IDs of the primary and
 * first auxiliary adapters, and the presenting GPU from the primary adapter's bus number and
 * primary flag. The name and driver lookups by rendering role pick an adapter index by comparing
 * the role with the native presenting GPU. A named global mutex acts as a cross-process flag that
 * mapped files have been created: one side holds it, the other only tests whether it exists.
 */
using System.Threading;
using System.Security.AccessControl;
using System.Security.Principal;
namespace common
{
    public class GpuEnumFuncs
    {
        /// <summary>
        /// The largest adapter count getCurrentSystemConfiguration accepts, and the size of its
        /// vendor array.
        /// </summary>
        const int MAX_GPU_COUNT = 4;

        const long NVIDIA_VENDOR_ID = 0x10DE;
        const long ATI_VENDOR_ID    = 0x1002;
        const long INTEL_VENDOR_ID  = 0x8086;

        /// <summary>
        /// The Global\ prefix puts the name in the machine-wide namespace, so processes in other
        /// sessions see the same mutex.
        /// </summary>
        const string MAPPED_FILES_CREATED_MUTEX = @"Global\BelrirelMemoryMappedFilesCreated";

        /// <summary>
        /// Maps one adapter's raw vendor ID to the vendor enum; an ID matching none of the three
        /// constants gives e_vendor_id_max, which the configuration switch treats as an
        /// unrecognised vendor.
        /// </summary>
        static common.Custom_enums.gpu_vendor getGPUVendorIdEnum(common.Custom_enums.gpu_index index)
        {
            common.Custom_enums.gpu_vendor vendorIdEnum = common.Custom_enums.gpu_vendor.e_vendor_id_max;

            /*
             *  Vendor IDs:
             *  NVIDIA = 0x10DE = 4318 
             *  ATI    =  0x1002 = 4098
             *  INTEL  =  0x8086 = 32902
             */
            long srcVendorIdLong = SystemInfo.Instance.getDisplayAdapterVendorId(index);

            switch (srcVendorIdLong)
            {
                case ATI_VENDOR_ID:
                    vendorIdEnum = common.Custom_enums.gpu_vendor.e_vendor_id_ati;
                    break;

                case NVIDIA_VENDOR_ID:
                    vendorIdEnum = common.Custom_enums.gpu_vendor.e_vendor_id_nvidia;
                    break;

                case INTEL_VENDOR_ID:
                    vendorIdEnum = common.Custom_enums.gpu_vendor.e_vendor_id_intel;
                    break;

                default:
                    // do nothing;
                    break;
            }

            return vendorIdEnum;
        }

        public static common.Custom_enums.ESystemGpuConfiguration getCurrentSystemConfiguration()
        {
            // Counts below 2, a single adapter included, and counts above MAX_GPU_COUNT return
            // unknown, so the single-vendor results below come only from systems with two to four
            // adapters.
            int gpu_cnt = SystemInfo.Instance.getGPUCount();

            if ((gpu_cnt < 2) || (gpu_cnt > MAX_GPU_COUNT))
            {
               return common.Custom_enums.ESystemGpuConfiguration.e_sys_gpu_cfg_unknown;
            }

            // Only the primary and first auxiliary slots are filled; the others keep the enum
            // default and are never read.
            common.Custom_enums.gpu_vendor[] vendor_ids = new common.Custom_enums.gpu_vendor[MAX_GPU_COUNT];

            vendor_ids[(int)common.Custom_enums.gpu_index.e_gpu_primary]    = getGPUVendorIdEnum(common.Custom_enums.gpu_index.e_gpu_primary);
            vendor_ids[(int)common.Custom_enums.gpu_index.e_gpu_first_aux] = getGPUVendorIdEnum(common.Custom_enums.gpu_index.e_gpu_first_aux);
            
            // The outer switch is the primary vendor and the inner one the auxiliary. An
            // unrecognised auxiliary gives the primary's single configuration. Two intel adapters
            // count as single intel, while two adapters of either other vendor give a pair value.
            switch (vendor_ids[(int)common.Custom_enums.gpu_index.e_gpu_primary])
            {
                case common.Custom_enums.gpu_vendor.e_vendor_id_intel:
                    switch (vendor_ids[(int)common.Custom_enums.gpu_index.e_gpu_first_aux])
                    {
                        case common.Custom_enums.gpu_vendor.e_vendor_id_intel:

                            return common.Custom_enums.ESystemGpuConfiguration.e_sys_gpu_cfg_single_intel;

                        case common.Custom_enums.gpu_vendor.e_vendor_id_ati:

                            return common.Custom_enums.ESystemGpuConfiguration.e_sys_gpu_cfg_intel_ati;

                        case common.Custom_enums.gpu_vendor.e_vendor_id_nvidia:

                            return common.Custom_enums.ESystemGpuConfiguration.e_sys_gpu_cfg_intel_nv;
                        case common.Custom_enums.gpu_vendor.e_vendor_id_max:
                            
                            return common.Custom_enums.ESystemGpuConfiguration.e_sys_gpu_cfg_single_intel;
                        default:
                            return common.Custom_enums.ESystemGpuConfiguration.e_sys_gpu_cfg_single_intel;
                    }

                case common.Custom_enums.gpu_vendor.e_vendor_id_ati:
                    switch (vendor_ids[(int)common.Custom_enums.gpu_index.e_gpu_first_aux])
                    {
                        case common.Custom_enums.gpu_vendor.e_vendor_id_intel:

                            return common.Custom_enums.ESystemGpuConfiguration.e_sys_gpu_cfg_ati_intel;

                        case common.Custom_enums.gpu_vendor.e_vendor_id_ati:

                            return common.Custom_enums.ESystemGpuConfiguration.e_sys_gpu_cfg_ati_ati;

                        case common.Custom_enums.gpu_vendor.e_vendor_id_nvidia:

                            return common.Custom_enums.ESystemGpuConfiguration.e_sys_gpu_cfg_ati_nv;
                        case common.Custom_enums.gpu_vendor.e_vendor_id_max:
                            
                            return common.Custom_enums.ESystemGpuConfiguration.e_sys_gpu_cfg_single_ati;
                        default:
                            return common.Custom_enums.ESystemGpuConfiguration.e_sys_gpu_cfg_single_ati;
                    }

                case common.Custom_enums.gpu_vendor.e_vendor_id_nvidia:

                    switch (vendor_ids[(int)common.Custom_enums.gpu_index.e_gpu_first_aux])
                    {
                        case common.Custom_enums.gpu_vendor.e_vendor_id_intel:

                            return common.Custom_enums.ESystemGpuConfiguration.e_sys_gpu_cfg_nv_intel;

                        case common.Custom_enums.gpu_vendor.e_vendor_id_ati:

                            return common.Custom_enums.ESystemGpuConfiguration.e_sys_gpu_cfg_nv_ati;

                        case common.Custom_enums.gpu_vendor.e_vendor_id_nvidia:

                            return common.Custom_enums.ESystemGpuConfiguration.e_sys_gpu_cfg_nvidia_nvidia;
                        case common.Custom_enums.gpu_vendor.e_vendor_id_max:
                            
                            return common.Custom_enums.ESystemGpuConfiguration.e_sys_gpu_cfg_single_nv;
                        default:
                            return common.Custom_enums.ESystemGpuConfiguration.e_sys_gpu_cfg_single_nv;
                    }
                // An unrecognised primary vendor makes the configuration unknown, whatever the
                // auxiliary is.
                default:
                    return common.Custom_enums.ESystemGpuConfiguration.e_sys_gpu_cfg_unknown;
            } 
        }

        public static common.Custom_enums.ERenderingGpu getPresentingGpu()
        {
            // A negative bus number is treated as no reading.
            long bus_id = SystemInfo.Instance.getBusId(common.Custom_enums.gpu_index.e_gpu_primary);
            if (bus_id < 0)
            {
                return common.Custom_enums.ERenderingGpu.e_r_unknown;
            }
            else
            {
                // Integrated only when the primary adapter is flagged primary and sits on bus 0;
                // every other non-negative case is Discrete.
                if (SystemInfo.Instance.isPrimary(common.Custom_enums.gpu_index.e_gpu_primary) && (0 == bus_id))
                {
                    return common.Custom_enums.ERenderingGpu.e_r_Integrated;
                }
                else
                {
                    return common.Custom_enums.ERenderingGpu.e_r_Discrete;
                }
            }

        }

        public static uint getGpuNum()
        {
            return NativeMethods.GUI_getGpuNum();
        }

        public static bool IGPUExists()
        {
            return NativeMethods.GUI_getIGPUExists();
        }

        public static string getGpuDriver(common.Custom_enums.gpu_index index)
        {
            return NativeMethods.getGPUDriver((uint)index);
        }

        public static string getGpuName(common.Custom_enums.gpu_index index)
        {
            return NativeMethods.getGPUName((uint)index);
        }

        public static bool isMobilePlatform()
        {
            return NativeMethods.GUI_getIsMobile();
        }

        public static string getGpuName(common.Custom_enums.ERenderingGpu gpu)
        {
            // The native value is cast straight to the enum, so both must use the same numbering.
            // Asking for the presenting role returns the primary adapter's name; any other role
            // returns the first auxiliary's.
            common.Custom_enums.ERenderingGpu presentingGpu = (common.Custom_enums.ERenderingGpu)NativeMethods.GUI_getPresentingGpu();
            return (presentingGpu == gpu) ? getGpuName(common.Custom_enums.gpu_index.e_gpu_primary) : getGpuName(common.Custom_enums.gpu_index.e_gpu_first_aux);
        }

        public static string getGpuDriver(common.Custom_enums.ERenderingGpu gpu)
        {
            common.Custom_enums.ERenderingGpu presentingGpu = (common.Custom_enums.ERenderingGpu)NativeMethods.GUI_getPresentingGpu();
            // Uses the same role-to-index rule as the name lookup.
            return (presentingGpu == gpu) ? getGpuDriver(common.Custom_enums.gpu_index.e_gpu_primary) : getGpuDriver(common.Custom_enums.gpu_index.e_gpu_first_aux);
        }

        internal static int getBulkNum()
        {
            return NativeMethods.GUI_getBulkNum();
        }

        // --- align with BGWorkerSrv2 & BelrirelNotify
        public static System.Threading.Mutex signalFilesCreated()
        {
            // The ACL grants everyone full control, so processes under other accounts can open the
            // mutex. initiallyOwned only applies when this call creates it, and createdNew is not
            // checked, so if the mutex already existed the caller gets a handle without ownership.
            // The name lasts only while some handle is open, so the returned mutex must be kept
            // alive for the flag to stay set.
            bool createdNew;

            Mutex m_mutex = null;

            MutexAccessRule rule = new MutexAccessRule(new SecurityIdentifier(WellKnownSidType.WorldSid,
                                                       null),
                                                       MutexRights.FullControl,
                                                       AccessControlType.Allow);
            MutexSecurity securitySettings = new MutexSecurity();
            securitySettings.AddAccessRule(rule);


            m_mutex = new System.Threading.Mutex(true, MAPPED_FILES_CREATED_MUTEX, out createdNew, securitySettings);


            return m_mutex;
        }

        public static bool isMappedFileCreated()
        {
            bool mtxCreated = false;
            // Opened with initiallyOwned false. If this call created the mutex, no one else holds
            // it, so there is no signal, and disposing at the end of the using removes it again
            // unless another handle is open.
            using (Mutex mtx = new Mutex(false, MAPPED_FILES_CREATED_MUTEX, out mtxCreated))
            {
                if (mtxCreated)
                {
                    return false;
                }
            }

            // The mutex already existed, so another holder is keeping the flag set.
            return true;
        }
    }
}

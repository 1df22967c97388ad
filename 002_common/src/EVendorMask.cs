/*
 * Bit flags with one bit per GPU configuration: each member is 1 shifted left by the matching
 * ESystemGpuConfiguration value, so several configurations can be ORed into one mask.
 */
namespace common
{
	namespace Custom_enums
	{
		internal enum EVendorMask
		{
			e_venMask_unknown_vendor        = 0,
			/// <summary>
			/// Uses Constants.ONE instead of e_sys_gpu_cfg_nvidia_nvidia, but both are 1, so this
			/// flag is 2 and fits the same pattern.
			/// </summary>
			e_venMask_double_nv             = 1 << Constants.ONE,
			e_venMask_double_ati            = 1 << (int)Custom_enums.ESystemGpuConfiguration.e_sys_gpu_cfg_ati_ati,
			e_venMask_cross_nv_ati          = 1 << (int)Custom_enums.ESystemGpuConfiguration.e_sys_gpu_cfg_nv_ati,
			e_venMask_cross_ati_nv          = 1 << (int)Custom_enums.ESystemGpuConfiguration.e_sys_gpu_cfg_ati_nv,
			e_venMask_cross_intel_nv        = 1 << (int)Custom_enums.ESystemGpuConfiguration.e_sys_gpu_cfg_intel_nv,
			e_venMask_cross_intel_ati       = 1 << (int)Custom_enums.ESystemGpuConfiguration.e_sys_gpu_cfg_intel_ati,
			e_venMask_cross_nv_intel        = 1 << (int)Custom_enums.ESystemGpuConfiguration.e_sys_gpu_cfg_nv_intel,
			e_venMask_cross_ati_intel       = 1 << (int)Custom_enums.ESystemGpuConfiguration.e_sys_gpu_cfg_ati_intel,
			e_venMask_single_ati            = 1 << (int)Custom_enums.ESystemGpuConfiguration.e_sys_gpu_cfg_single_ati,
			e_venMask_single_nv             = 1 << (int)Custom_enums.ESystemGpuConfiguration.e_sys_gpu_cfg_single_nv,
			/// <summary>
			/// The highest position is 11, giving 2048.
			/// </summary>
			e_venMask_single_intel          = 1 << (int)Custom_enums.ESystemGpuConfiguration.e_sys_gpu_cfg_single_intel
		}
	}
}

namespace common
{
	public enum ERenderMode
	{
		e_rm_IMode,
		e_rm_DMode,
		e_rm_unknown
	}

	namespace Custom_enums
	{
		public enum EError
		{
			e_err_OK = 0,
			e_err_not_certified_board,
			e_err_unknown_bulk_id,
			e_err_not_cartified_dgpu,
		}

		public enum EDeviceMode
		{
			e_dm_motherBoard,
			e_dm_discrete,
			e_dm_fixed,
			e_dm_unknown
		};
		public enum ERenderingGpu
		{
			e_r_Integrated,
			e_r_Discrete,
			e_r_unknown,
			e_r_max_value
		}
		public enum ESystemGpuConfiguration
		{
			e_sys_gpu_cfg_unknown = 0,
			e_sys_gpu_cfg_nvidia_nvidia,
			e_sys_gpu_cfg_ati_ati,
			e_sys_gpu_cfg_nv_ati,
			e_sys_gpu_cfg_ati_nv,
			e_sys_gpu_cfg_intel_nv,
			e_sys_gpu_cfg_intel_ati,
			e_sys_gpu_cfg_nv_intel,
			e_sys_gpu_cfg_ati_intel,
			e_sys_gpu_cfg_single_ati,
			e_sys_gpu_cfg_single_nv,
			e_sys_gpu_cfg_single_intel
		};

		public enum ELicenseFeatures
		{
			e_ls_feature_reserved = 4,
			e_ls_feature_hp_gui,
			e_ls_feature_hp,
			e_ls_feature_vv_gui,
			e_ls_feature_vv,
			e_ls_feature_power_mgmt
		}

		public enum ELicenseStatus
		{
			e_ls_unknown = -1,
			e_ls_disabled = Constants.ZERO,
			e_ls_not_activated = Constants.ONE,
			e_ls_activated = Constants.TWO,
		}

		public enum gpu_index
		{
			e_gpu_primary,
			e_gpu_first_aux,
			e_gpu_second_aux,
		}


		public enum gpu_vendor
		{
			e_vendor_id_unknown,
			e_vendor_id_nvidia,
			e_vendor_id_ati,
			e_vendor_id_ati_integrate,
			e_vendor_id_intel,
			e_vendor_id_na,
			e_vendor_id_max
		}
	}
}

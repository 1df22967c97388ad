/*
 * Enumerations shared by the program for render mode, errors, device modes, rendering GPU, GPU
 * configuration, license features and status, GPU index and vendor; several give extra names to an
 * earlier value.
 */
namespace common
{
	public enum ERenderMode
	{
		e_rm_IMode,
		e_rm_DMode,
		e_rm_unknown,
		/// <summary>
		/// Aliases share values, so e_rm_iGpu, INTEGRATED_MODE and IGPU_RENDER_MODE are all 0 and
		/// equal e_rm_IMode; ToString on such a value may return any of the names.
		/// </summary>
		e_rm_iGpu = e_rm_IMode,
		INTEGRATED_MODE = e_rm_IMode,
		IGPU_RENDER_MODE = e_rm_IMode,
		e_rm_dGpu = e_rm_DMode,
		DISCRETE_MODE = e_rm_DMode,
		DGPU_RENDER_MODE = e_rm_DMode,
		D_MODE = e_rm_DMode,
		e_rm_auto = e_rm_unknown,
		ERenderModeDefault = e_rm_unknown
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
			e_dm_unknown,
			e_dm_inActive,
			e_dm_lostMonitor
		};
		public enum ERenderingGpu
		{
			e_r_Integrated,
			e_r_Discrete,
			e_r_unknown,
			e_r_max_value,
			igpu = e_r_Integrated,
			dgpu = e_r_Discrete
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
			/// <summary>
			/// Numbering starts at 4, so the members after it take 5 through 9.
			/// </summary>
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
			/// <summary>
			/// Takes 3, one past e_ls_activated; none of the aliases below shares it.
			/// </summary>
			e_ls_noInternetConnection,
			/// <summary>
			/// Aliases fall on four values: 2 valid, 1 trial or expired, 0 absent or invalid, -1
			/// unknown.
			/// </summary>
			e_ls_successfull = e_ls_activated,
			LICENSE_VALID = e_ls_activated,
			NOT_EXPIRED = e_ls_activated,
			TRIAL_VALID = e_ls_not_activated,
			EXPIRED = e_ls_not_activated,
			e_ls_notExist = e_ls_disabled,
			NONE = e_ls_disabled,
			in_valid = e_ls_disabled,
			LICENSE_INVALID = e_ls_disabled,
			UNKNOWN = e_ls_unknown,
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

using common;
using common.Custom_enums;
using Xunit;

namespace Tests
{
    public class GpuTests
    {
        public GpuTests()
        {
            TestEnvironment.EnsureInstalled();
        }

        [Fact]
        public void EachGpuRoleShowsItsOwnAdapterNameAndDriver()
        {
            Assert.Equal(ERenderingGpu.e_r_Integrated, GpuEnumFuncs.getPresentingGpu());
            Assert.Equal(ESystemGpuConfiguration.e_sys_gpu_cfg_intel_nv, GpuEnumFuncs.getCurrentSystemConfiguration());

            string integratedName = GpuEnumFuncs.getGpuName(ERenderingGpu.igpu);
            string discreteName = GpuEnumFuncs.getGpuName(ERenderingGpu.dgpu);
            // On the intel_nv configuration the integrated GPU is the primary adapter and the
            // discrete one the first auxiliary, so names by role and by index must agree.
            Assert.Equal(GpuEnumFuncs.getGpuName(gpu_index.e_gpu_primary), integratedName);
            Assert.Equal(GpuEnumFuncs.getGpuName(gpu_index.e_gpu_first_aux), discreteName);
            Assert.NotEqual(integratedName, discreteName);
            Assert.Equal(GpuEnumFuncs.getGpuDriver(gpu_index.e_gpu_first_aux), GpuEnumFuncs.getGpuDriver(ERenderingGpu.dgpu));
        }
    }
}

using System.Runtime.InteropServices;
using System.Runtime.Intrinsics.Arm;

namespace Evtero.Internal.NativeBindings.CpuFeatures
{
	/// <summary>
	/// The answers of the NDK's cpufeatures (android_getCpuFamily, android_getCpuFeatures), which
	/// has no library of its own to bind on a host: the family is the architecture the process runs
	/// on, and NEON is there when the runtime can use ARM's SIMD instructions.
	/// </summary>
	public static class CpuFeaturesNativeImpl
	{
		public static AndroidCpuFamily GetCpuFamily()
		{
			switch (RuntimeInformation.ProcessArchitecture)
			{
				case Architecture.Arm:
				case Architecture.Armv6:
					return AndroidCpuFamily.AndroidCpuFamilyArm;
				case Architecture.Arm64:
					return AndroidCpuFamily.AndroidCpuFamilyArm64;
				case Architecture.X86:
					return AndroidCpuFamily.AndroidCpuFamilyX86;
				case Architecture.X64:
					return AndroidCpuFamily.AndroidCpuFamilyX86_64;
				default:
					return AndroidCpuFamily.AndroidCpuFamilyUnknown;
			}
		}

		public static AndroidCpuFeatures GetCpuFeatures() =>
			AdvSimd.IsSupported ? AndroidCpuFeatures.AndroidCpuArmFeatureNeon : 0;
	}
}

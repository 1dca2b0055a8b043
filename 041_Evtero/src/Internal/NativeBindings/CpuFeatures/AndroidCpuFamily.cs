namespace Evtero.Internal.NativeBindings.CpuFeatures
{
	/// <summary>
	/// The NDK cpufeatures' AndroidCpuFamily, with its values.
	/// </summary>
	public enum AndroidCpuFamily
	{
		AndroidCpuFamilyUnknown = 0,
		AndroidCpuFamilyArm = 1,
		AndroidCpuFamilyX86 = 2,
		AndroidCpuFamilyMips = 3,
		AndroidCpuFamilyArm64 = 4,
		AndroidCpuFamilyX86_64 = 5,
		AndroidCpuFamilyMips64 = 6,
	}
}

using System;

namespace Evtero.Internal.NativeBindings.CpuFeatures
{
	/// <summary>
	/// The NDK cpufeatures' ARM feature bits that the engine asks for, with their values.
	/// </summary>
	[Flags]
	public enum AndroidCpuFeatures : ulong
	{
		AndroidCpuArmFeatureNeon = 1 << 2,
	}
}

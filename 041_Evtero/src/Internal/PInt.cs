/*
 * PInt and PUInt wrap a signed and an unsigned pointer-sized integer, so native fields and
 * arguments keep their platform width while code converts them to and from int.
 */
using System;

namespace Evtero.Internal
{
	public struct PInt
	{
		public IntPtr Value;

		public static implicit operator PInt(int value)
		{
			return new PInt { Value = new IntPtr(value) };
		}

		public static implicit operator int(PInt value)
		{
			// On 64-bit platforms, IntPtr.ToInt32 throws OverflowException when the value is
			// outside the int range.
			return value.Value.ToInt32();
		}
	}

	public struct PUInt
	{
		public UIntPtr Value;

		public static explicit operator PUInt(int value)
		{
			return new PUInt { Value = new UIntPtr((ulong) value) };
		}

		public static explicit operator int(PUInt value)
		{
			return (int) value.Value.ToUInt32();
		}
	}
}

using System;

// ReSharper disable once CheckNamespace
namespace System.Runtime.CompilerServices
{
	/// <summary>
	/// Lets the compiler mark unmanaged constraints on a platform that lacks this attribute.
	/// </summary>
	[AttributeUsage(AttributeTargets.All)]
	internal sealed class IsUnmanagedAttribute : Attribute { }
}

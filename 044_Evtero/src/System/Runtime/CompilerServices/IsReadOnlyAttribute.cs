using System;

// ReSharper disable once CheckNamespace
namespace System.Runtime.CompilerServices
{
	/// <summary>
	/// Signifies that this type/method cannot be changed.
	/// </summary>
	[AttributeUsage(AttributeTargets.All)]
	internal sealed class IsReadOnlyAttribute : Attribute { }
}

using System;

// ReSharper disable once CheckNamespace
namespace Microsoft.CodeAnalysis
{
	/// <summary>
	/// Signifies that this class shouldn't be exported or visible.
	/// </summary>
	[AttributeUsage(AttributeTargets.All)]
	internal sealed class EmbeddedAttribute : Attribute
	{
	}
}

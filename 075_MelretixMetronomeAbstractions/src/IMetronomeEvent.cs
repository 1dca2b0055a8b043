/*
 * Declares the obsolete event contract carrying SDK name and version; IMetronomeEventV2 extends
 * it, so every V2 event is still accepted by IMetronome.Publish.
 */
using System;

namespace Melretix.Metronome.Abstractions
{
	[Obsolete("This class is obsolete and will be removed due to event naming conventions change. Use IMetronomeEventV2 instead.")]
	public interface IMetronomeEvent
	{
		[Obsolete("This property is obsolete and will be removed due to event naming conventions change.")]
		string SdkName { get; }
		[Obsolete("This property is obsolete and will be removed due to event naming conventions change.")]
		string SdkVersion { get; }
	}
}

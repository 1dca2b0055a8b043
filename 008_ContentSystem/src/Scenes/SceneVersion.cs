using System;

namespace ContentSystem.Scenes
{
	[Obsolete("Deprecated due separation of Content System and Evtero scene.", false)]
	public enum SceneVersion
	{
		V2,
		V3,
		/// <summary>The 2012 scenes that 103's builder names: the older form, V2 (an invented reading).</summary>
		v2012 = V2,
		/// <summary>The usual (older) scenes that 163's parameters name: V2, as its sibling 142's are (a reading).</summary>
		Normal = V2,
		/// <summary>The third version's scenes that 174's fly activator names: V3.</summary>
		Version3 = V3,
		/// <summary>The 4x3 scenes that 98's builder names: the older form, V2 (an invented reading, as v2012).</summary>
		Scene4x3 = V2,
		/// <summary>The 1.5 scenes that 115's builder names: the older form, V2 (a reading, as v2012; 128's, on 115's, are V2).</summary>
		Version15 = V2
	}
}

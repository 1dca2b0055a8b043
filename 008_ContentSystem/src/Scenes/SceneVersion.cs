using System;

namespace ContentSystem.Scenes
{
	[Obsolete("Deprecated due separation of Content System and Evtero scene.", false)]
	public enum SceneVersion
	{
		V2,
		V3,
		/// <summary>The 2012 scenes that 103's builder names: the older form, V2 (an invented reading).</summary>
		v2012 = V2
	}
}

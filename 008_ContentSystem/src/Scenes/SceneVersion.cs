using System;

namespace ContentSystem.Scenes
{
	[Obsolete("Deprecated due separation of Content System and Evtero scene.", false)]
	public enum SceneVersion
	{
		V2,
		V3
	}
}

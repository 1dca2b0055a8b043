/*
 * Obsolete pairing of a scene path with its scene version.
 */
using System;

namespace ContentSystem.Scenes
{
	[Obsolete("Deprecated due separation of Content System and Evtero scene.", false)]
	public struct SceneMetadata
	{
		public readonly string Path;
		public readonly SceneVersion Version;

		public SceneMetadata(string path, SceneVersion version)
		{
			Path = path;
			Version = version;
		}
	}
}

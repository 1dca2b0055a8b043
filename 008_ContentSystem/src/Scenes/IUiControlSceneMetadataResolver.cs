/*
 * Obsolete lookup of scene metadata from a type and an optional tag.
 */
using System;

namespace ContentSystem.Scenes
{
	[Obsolete("Deprecated due separation of Content System and Evtero scene.", false)]
	public interface IUiControlSceneMetadataResolver
	{
		SceneMetadata Resolve(Type type, object tag = null);
	}
}

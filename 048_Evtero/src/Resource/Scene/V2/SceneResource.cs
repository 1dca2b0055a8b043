/*
 * Top-level scene map from entry name to parsed object, filled by
 * JsonSceneProvider.GetSceneResource.
 */
using System.Collections.Generic;

namespace Evtero.Resource.Scene.V2
{
    public class SceneResource
    {
        public readonly Dictionary<string, object> Objects;

        public SceneResource()
        {
            Objects = new Dictionary<string, object>();
        }
    }
}

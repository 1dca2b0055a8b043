/*
 * Base of the scene descriptions; its only member is Id, marked with JSONKey.
 */
using Evtero.Json.Legacy;

namespace Evtero.Resource.Scene.V1
{
    public class SceneObjectDescription
    {
        [JSONKey]
        public string Id;
    }
}

/*
 * Maps an effect's JSON "type" name; the Type field has no JSON mapping.
 */
using System;
using Evtero.Json;

namespace Evtero.Resource.Scene.V2
{
    public class EffectResource
    {
        public Type Type;

        [JsonMember("type")]
        public string TypeName;
    }
}

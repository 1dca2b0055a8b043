/*
 * Ordered effect entries in a list that starts empty; readonly fixes the reference, not its
 * contents.
 */
using System.Collections.Generic;
using Evtero.Graphics.Effects;
using Evtero.Json;
using Evtero.Resource.Scene.V1;

namespace Evtero.Resource.Scene.V2
{
    public class EffectsResource
    {
        public readonly List<EffectResource> Effects;
        public EffectsResource()
        {
            Effects = new List<EffectResource>();
        }
    }
}

/*
 * Builds an Effect from an effects resource by OR-ing together the registered interface bit of
 * each entry's type and passing the combined mask to the factory. The named overload first looks
 * the resource up in the scene resource's object table. A null resource, or a name that is missing
 * or not an effects resource, yields null.
 */
using System.Collections.Generic;
using Evtero.Graphics.Effects;
using Evtero.Resource.Scene.V2;

namespace Evtero.Scene.Builders.V2
{
    public class EffectBuilder
    {
        readonly EffectFactory _factory;

        public EffectBuilder(EffectFactory factory)
        {
            _factory  = factory;
        }

        public Effect BuildEffect(EffectsResource resource)
        {
            Effect effect = null;
            if (resource != null) {
                List<EffectResource> effects = resource.Effects;
                uint bits = 0;
                for(int i = 0; i < effects.Count; i++) {
                    EffectResource r = effects[i];
                    // Entries without a Type add no bit, so an empty or typeless list builds an
                    // effect from mask 0.
                    if (r.Type != null) bits |= EffectRegistrator.DefaultEffectRegistrator.GetInterfaceBit(r.Type);
                }
                effect = _factory.CreateEffect(bits);
            }
            return effect;
        }

        public Effect BuildEffect(string name, SceneResource sr)
        {
            Effect effect = null;
            object or = null;
            sr.Objects.TryGetValue(name, out or);
            if (or != null)
                effect = BuildEffect(or as EffectsResource);
            return effect;
        }
    }
}

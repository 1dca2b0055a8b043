/*
 * Builds an EffectsResource from a JSON object whose values are effect entries, mapping each
 * entry's type string to an effect interface.
 */
using System;
using System.Collections.Generic;

using Evtero.Graphics.Effects;
using Evtero.Json.Legacy;
using Evtero.Media;
using Evtero.Resource.Scene.V2;

namespace Evtero.Content.V1
{
	public class JsonEffectProvider
	{
        /// <summary>
        /// Matching is exact and case-sensitive. A name outside the switch still produces a
        /// resource, with TypeName set and Type left at its default.
        /// </summary>
        protected virtual EffectResource DeserializeToResource(string type, Dictionary<string, object> dict)
        {
            EffectResource result = new EffectResource();

            result.TypeName = type;

            switch (type)
            {
                case "vertexColorEffect":
                    result.Type = typeof(IVertexColor);
                    break;
                case "brightnessEffect":
                    result.Type = typeof(IBrightness);
                    break;
                case "contrastEffect":
                    result.Type = typeof(IContrast);
                    break;
                case "saturationEffect":
                    result.Type = typeof(ISaturation);
                    break;
                case "hueEffect":
                    result.Type = typeof(IHue);
                    break;
                case "maskEffect":
                    result.Type = typeof(IMask);
                    break;
            }

            return result;
        }

		public EffectsResource GetEffectResource(Dictionary<string, object> dict)
		{
			EffectsResource resource = new EffectsResource();

			foreach (var key in dict.Keys)
			{
				// Each value must be a nested object with a string "type" entry, or the cast or
				// the lookup throws. The outer keys are not kept, and effects are added in
				// dictionary enumeration order.
				var effectDict = (Dictionary<string, object>)dict[key];
                var type = (string)effectDict["type"];
                EffectResource effect = DeserializeToResource(type, effectDict);

				if (effect != null)
				{
					resource.Effects.Add(effect);
				}
			}

			return resource;
		}
	}
}

/*
 * Describes a blend effect whose defaults give plain replacement: with Add, source factor One and
 * destination factor Zero, the result is the source colour alone.
 */
using Evtero.Json.Legacy;
using Evtero.Graphics.States;

namespace Evtero.Resource.Scene.V1
{
	public class BlendEffectDescription : SceneObjectDescription
	{
		[JSONValue(Name = "enabled")]
		public bool Enable;
		/// <summary>
		/// Unlike the fields around it, BlendFunction has no JSONValue attribute.
		/// </summary>
		public BlendFunction BlendFunction;
		[JSONValue(Name = "sourceFactor")]
		public BlendFactor SourceColorBlendFactor;
		[JSONValue(Name = "destinationFactor")]
		public BlendFactor DestinationColorBlendFactor;

		public BlendEffectDescription()
		{
			Enable = true;
			BlendFunction = BlendFunction.Add;
			SourceColorBlendFactor = BlendFactor.One;
			DestinationColorBlendFactor = BlendFactor.Zero;
		}
	}
}

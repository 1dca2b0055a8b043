/*
 * Holds the data for one version 1 animation. Each JSONValue field names the JSON key it maps to;
 * these names contain no ':', so each path has one segment. Most fields are interpolation
 * descriptions of a value type such as a float, a vector, a size or a colour, covering emitter,
 * transform, colour adjustment and mask settings. Name is marked with JSONKey rather than
 * JSONValue.
 */
using Evtero.Json.Legacy;
using Evtero.Threading;

namespace Evtero.Resource.Scene.V1
{
	public class AnimationDescription
	{
		[JSONKey]
		public string Name;
		/// <summary>
		/// An unsigned count; the constructor sets it to 1.
		/// </summary>
		[JSONValue(Name = "iterations")]
		public uint Iterations;
		[JSONValue(Name = "loopTime")]
		public float LoopTime;
		[JSONValue(Name = "visible")]
		public InterpolationDescription<bool> Visible;
		[JSONValue(Name = "particle")]
		public ParticleAnimationDescription Particle;
		[JSONValue(Name = "emitterPosition")]
		public InterpolationDescription<Vector2DDescription> EmitterPosition;
		[JSONValue(Name = "emitterAngle")]
		public InterpolationDescription<float> EmitterAngle;
		[JSONValue(Name = "position")]
		public InterpolationDescription<Vector2DDescription> Position;
		[JSONValue(Name = "size")]
		public InterpolationDescription<SizeDescription> Size;
		[JSONValue(Name = "origin")]
		public InterpolationDescription<Vector2DDescription> Origin;
		[JSONValue(Name = "angle")]
		public InterpolationDescription<float> Angle;
		[JSONValue(Name = "skew")]
		public InterpolationDescription<Vector2DDescription> Skew;
		[JSONValue(Name = "scale")]
		public InterpolationDescription<Vector2DDescription> Scale;
		[JSONValue(Name = "color")]
		public InterpolationDescription<ColorDescription> Color;
		[JSONValue(Name = "frame")]
		public InterpolationDescription<int> Frame;
		[JSONValue(Name = "saturation")]
		public InterpolationDescription<float> Saturation;
		[JSONValue(Name = "brightness")]
		public InterpolationDescription<float> Brightness;
		[JSONValue(Name = "contrast")]
		public InterpolationDescription<float> Contrast;
		[JSONValue(Name = "hue")]
		public InterpolationDescription<float> Hue;
		/// <summary>
		/// The mask fields mirror the position, origin, angle, skew and scale fields above, using
		/// their own JSON keys.
		/// </summary>
		[JSONValue(Name = "maskPosition")]
		public InterpolationDescription<Vector2DDescription> MaskPosition;
		[JSONValue(Name = "maskOrigin")]
		public InterpolationDescription<Vector2DDescription> MaskOrigin;
		[JSONValue(Name = "maskAngle")]
		public InterpolationDescription<float> MaskAngle;
		[JSONValue(Name = "maskSkew")]
		public InterpolationDescription<Vector2DDescription> MaskSkew;
		[JSONValue(Name = "maskScale")]
		public InterpolationDescription<Vector2DDescription> MaskScale;
		[JSONValue(Name = "video")]
		public VideoAnimationDescription Video;

		/// <summary>
		/// Iterations starts at 1 rather than 0; every other field keeps its type default.
		/// </summary>
		public AnimationDescription()
		{
			this.Iterations = 1;
		}
	}
}

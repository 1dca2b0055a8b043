using System;

namespace Evtero.Particles.Emotion
{
	/// <summary>
	/// How a layer's particles are born: the base value and plus-or-minus variance of each
	/// particle property, how much a new particle inherits from its emitter context, where the
	/// emitter shape sits, and the optional colour mask the birth position samples.
	/// The fields after the colour mask are the emission state that older updaters keep on the
	/// emitter itself instead of in EmitterContext and EmitterEnvironment.
	/// </summary>
	public struct Emitter
	{
		public float LifeTime;
		public float LifeTimeVariance;

		/// <summary> Offset of the emitter shape from the system origin. </summary>
		public Vector2D EmitterPosition;
		public Vector2D PositionVariance;
		/// <summary> Added to the birth offset before it is normalised into the direction. </summary>
		public Vector2D DirectionOrigin;

		/// <summary> In degrees. </summary>
		public float Angle;
		public float AngleVariance;
		public float Speed;
		public float SpeedVariance;
		public float RadialAccel;
		public float RadialAccelVariance;
		public float TangentialAccel;
		public float TangentialAccelVariance;
		public float FrameSpeed;
		public float FrameSpeedVariance;

		/// <summary> 0 takes nothing from the emitter context, 1 takes its value only. </summary>
		public float SpeedInheritance;
		public float ColorInheritance;
		public float SizeInheritance;
		public float MoveInheritance;

		/// <summary> Whether a particle that passed its last key frame starts again from the first. </summary>
		public bool Loopback;

		public KeyFrame2[] KeyFrames;

		/// <summary> 32-bit pixels, row by row, ColorMaskImageSize.Width a row; zero when there is no mask. </summary>
		public IntPtr ColorMaskImage;
		public Evtero.Size ColorMaskImageSize;

		/// <summary> The emitter shape. </summary>
		public EmitterFunction Function;

		public Vector2D Position;
		public Vector2D PrevPosition;
		public Vector2D Direction;
		public ColorF Color;
		public Vector2D Size;
		public float ElapsedTime;
		public float EmitCount;
		public int EmitParticleCount;
		public int InitialParticleCount;
		public int ParticleLimit;
		public float Duration;
		public float EmissionRate;
		public float EmitProbability;
		public float StartEmitTimePercent;
		public float EndEmitTimePercent;
	}

	/// <summary>
	/// One running emitter of a layer: where it is now and was last frame, how it moves, the
	/// colour and size its particles may inherit, how long it has run and lives, and how many
	/// particles it still owes (EmitCount is the fractional carry of the emission rate).
	/// </summary>
	public struct EmitterContext
	{
		public Vector2D Position;
		public Vector2D PrevPosition;
		public Vector2D Direction;
		public ColorF Color;
		public Vector2D Size;
		public float ElapsedTime;
		public float LifeTime;
		public float EmitCount;
		public int EmitParticleCount;
	}

	/// <summary>
	/// When and how much a layer emits: Duration (negative runs forever), the emission window as
	/// fractions of the duration, particles a second, the burst a new emitter starts with, the
	/// cap on live particles and the chance that a sub-layer emitter starts at all.
	/// </summary>
	public struct EmitterEnvironment
	{
		public float Duration;
		public float StartEmitTimePercent;
		public float EndEmitTimePercent;
		public float EmissionRate;
		public float EmitProbability;
		public int InitialParticleCount;
		public int ParticleLimit;
	}

	/// <summary> What the emitter shapes read: grid, circle, bezier and polyline settings. </summary>
	public struct EmitterFunctionParameters
	{
		public int GridRowCount;
		public int GridColumnCount;
		public Size GridEmitterSize;
		public float CircleEmitterRadius;
		public Vector2D[] CubicBezier;
		public Vector2D[] PointLines;
	}

	/// <summary>
	/// An emitter shape as older updaters call it, through Function(random, emitter, out point):
	/// it runs one of EmitterFunctions.Functions with its own parameters.
	/// </summary>
	public class EmitterFunction
	{
		private readonly EmitterAbstractFunction _function;
		public EmitterFunctionParameters Parameters;

		public EmitterFunction(EmitterAbstractFunction function, EmitterFunctionParameters parameters)
		{
			_function = function;
			Parameters = parameters;
			_function.Prepare(Parameters);
		}

		public void Function(Utils.XorshiftRandom random, in Emitter emitter, out Vector2D result)
		{
			_function.Emit(random, Parameters, out result);
		}
	}
}

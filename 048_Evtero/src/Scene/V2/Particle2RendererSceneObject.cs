/*
 * Puts an EmotionParticleSystem into the scene graph as a SceneObject. The settings of its root
 * layer, plus its seed, are exposed as named, typed entries in a shared static PropertyMap, and a
 * "Reset" entry is exposed in a static MethodMap. Every accessor reads RootLayer afresh, so
 * replacing the layer points all entries at the new one. The object's lifecycle drives the system:
 * OnInitialize starts it with Begin, OnDeinitialize empties it with Clear, and Reset restarts it.
 * Each Update passes the system a position relative to a reference transform, the object's origin
 * and matrix, and the frame time in milliseconds; DrawSelf then renders it with the world
 * transform and color.
 */
using System;
using Evtero;
using Evtero.Components;
using Evtero.Content;
using Evtero.Graphics;
using Evtero.Models;
using Evtero.Particles.Emotion;
using Evtero.Utils;

namespace Evtero.Scene.V2
{
	/// <summary>
	/// The property and method tables are static and shared by all instances; the only per-instance
	/// state is the particle system and the last reference position.
	/// </summary>
	public class Particle2RendererSceneObject : SceneObject
	{
		/// <summary>
		/// Created once in the constructor and never replaced; every property accessor, Seed,
		/// RootLayer and the lifecycle methods go through it.
		/// </summary>
		private readonly EmotionParticleSystem _particleSystem;

		/// <summary>
		/// Returns the static table, so every instance shares one set of accessors, each of which
		/// takes the instance as its first argument.
		/// </summary>
		public override PropertyMap GetPropertyMap()
		{
			return PropertyMap;
		}

		/// <summary>
		/// Returns the static method table shared by all instances.
		/// </summary>
		public override MethodMap GetMethodMap()
		{
			return MethodMap;
		}

		/// <summary>
		/// Adds this class's single entry, "Reset", then passes the same map to
		/// SceneObject.RegisterMethods so the base entries are added after it; the returned map is
		/// what MethodMap stores.
		/// </summary>
		protected static MethodMap RegisterMethods(MethodMap map)
		{
			map.Register<Particle2RendererSceneObject>("Reset", delegate(Particle2RendererSceneObject o)
			{
				o.Reset();
			});
			return SceneObject.RegisterMethods(map);
		}

		/// <summary>
		/// Registers each entry as name, setter, getter and default value. Setters and getters
		/// reach into RootLayer's EmitterEnvironment, Emitter, PhysicsEnvironment,
		/// EmitterFunctionParameters or KeyFrames, and the map is handed on to
		/// SceneObject.RegisterProperties at the end.
		/// </summary>
		protected static PropertyMap RegisterProperties(PropertyMap map)
		{
			// Emitter environment entries are Duration, InitialCount, ParticleLimit and
			// EmissionRate; Duration is the one entry in this method whose default is -1f rather
			// than zero, false or default.
			map.Register<Particle2RendererSceneObject, float>("Duration", delegate(Particle2RendererSceneObject o, float v)
			{
				o.RootLayer.EmitterEnvironment.Duration = v;
			}, (Particle2RendererSceneObject o) => o.RootLayer.EmitterEnvironment.Duration, -1f);
			map.Register<Particle2RendererSceneObject, int>("InitialCount", delegate(Particle2RendererSceneObject o, int v)
			{
				o.RootLayer.EmitterEnvironment.InitialParticleCount = v;
			}, (Particle2RendererSceneObject o) => o.RootLayer.EmitterEnvironment.InitialParticleCount, 0);
			map.Register<Particle2RendererSceneObject, int>("ParticleLimit", delegate(Particle2RendererSceneObject o, int v)
			{
				o.RootLayer.EmitterEnvironment.ParticleLimit = v;
			}, (Particle2RendererSceneObject o) => o.RootLayer.EmitterEnvironment.ParticleLimit, 0);
			map.Register<Particle2RendererSceneObject, float>("EmissionRate", delegate(Particle2RendererSceneObject o, float v)
			{
				o.RootLayer.EmitterEnvironment.EmissionRate = v;
			}, (Particle2RendererSceneObject o) => o.RootLayer.EmitterEnvironment.EmissionRate, 0f);
			// The Vector2D entries hold the map, name, setter, getter and default in locals before
			// calling Register; each such block is the same kind of registration as the one-call
			// float and int entries.
			PropertyMap propertyMap = map;
			string name = "EmitPos";
			Action<Particle2RendererSceneObject, Vector2D> assign2 = delegate(Particle2RendererSceneObject o, Vector2D v)
			{
				o.RootLayer.Emitter.EmitterPosition = v;
			};
			Func<Particle2RendererSceneObject, Vector2D> fetch2 = (Particle2RendererSceneObject o) => o.RootLayer.Emitter.EmitterPosition;
			Vector2D defaultValue = default(Vector2D);
			propertyMap.Register(name, assign2, fetch2, defaultValue);
			PropertyMap propertyMap2 = map;
			string name2 = "PosVariance";
			Action<Particle2RendererSceneObject, Vector2D> assign3 = delegate(Particle2RendererSceneObject o, Vector2D v)
			{
				o.RootLayer.Emitter.PositionVariance = v;
			};
			Func<Particle2RendererSceneObject, Vector2D> fetch3 = (Particle2RendererSceneObject o) => o.RootLayer.Emitter.PositionVariance;
			Vector2D defaultValue2 = default(Vector2D);
			propertyMap2.Register(name2, assign3, fetch3, defaultValue2);
			PropertyMap propertyMap3 = map;
			string name3 = "DirectionOrigin";
			Action<Particle2RendererSceneObject, Vector2D> assign4 = delegate(Particle2RendererSceneObject o, Vector2D v)
			{
				o.RootLayer.Emitter.DirectionOrigin = v;
			};
			Func<Particle2RendererSceneObject, Vector2D> fetch4 = (Particle2RendererSceneObject o) => o.RootLayer.Emitter.DirectionOrigin;
			Vector2D defaultValue3 = default(Vector2D);
			propertyMap3.Register(name3, assign4, fetch4, defaultValue3);
			// Angle, life time, speed and acceleration entries each come as a value plus a
			// Variance partner on the Emitter, and both are stored exactly as given.
			map.Register<Particle2RendererSceneObject, float>("EmitAngle", delegate(Particle2RendererSceneObject o, float v)
			{
				o.RootLayer.Emitter.Angle = v;
			}, (Particle2RendererSceneObject o) => o.RootLayer.Emitter.Angle, 0f);
			map.Register<Particle2RendererSceneObject, float>("AngleVariance", delegate(Particle2RendererSceneObject o, float v)
			{
				o.RootLayer.Emitter.AngleVariance = v;
			}, (Particle2RendererSceneObject o) => o.RootLayer.Emitter.AngleVariance, 0f);
			map.Register<Particle2RendererSceneObject, float>("LifeTime", delegate(Particle2RendererSceneObject o, float v)
			{
				o.RootLayer.Emitter.LifeTime = v;
			}, (Particle2RendererSceneObject o) => o.RootLayer.Emitter.LifeTime, 0f);
			map.Register<Particle2RendererSceneObject, float>("LifeTimeVariance", delegate(Particle2RendererSceneObject o, float v)
			{
				o.RootLayer.Emitter.LifeTimeVariance = v;
			}, (Particle2RendererSceneObject o) => o.RootLayer.Emitter.LifeTimeVariance, 0f);
			// Gravity, MagneticPoint and MagneticForce go to PhysicsEnvironment, as do the
			// turbulence, blend, wind, air resistance and point entries further down.
			PropertyMap propertyMap4 = map;
			string name4 = "Gravity";
			Action<Particle2RendererSceneObject, Vector2D> assign5 = delegate(Particle2RendererSceneObject o, Vector2D v)
			{
				o.RootLayer.PhysicsEnvironment.Gravity = v;
			};
			Func<Particle2RendererSceneObject, Vector2D> fetch5 = (Particle2RendererSceneObject o) => o.RootLayer.PhysicsEnvironment.Gravity;
			Vector2D defaultValue4 = default(Vector2D);
			propertyMap4.Register(name4, assign5, fetch5, defaultValue4);
			PropertyMap propertyMap5 = map;
			string name5 = "MagneticPoint";
			Action<Particle2RendererSceneObject, Vector2D> assign6 = delegate(Particle2RendererSceneObject o, Vector2D v)
			{
				o.RootLayer.PhysicsEnvironment.MagneticPoint = v;
			};
			Func<Particle2RendererSceneObject, Vector2D> fetch6 = (Particle2RendererSceneObject o) => o.RootLayer.PhysicsEnvironment.MagneticPoint;
			Vector2D defaultValue5 = default(Vector2D);
			propertyMap5.Register(name5, assign6, fetch6, defaultValue5);
			map.Register<Particle2RendererSceneObject, float>("MagneticForce", delegate(Particle2RendererSceneObject o, float v)
			{
				o.RootLayer.PhysicsEnvironment.MagneticForce = v;
			}, (Particle2RendererSceneObject o) => o.RootLayer.PhysicsEnvironment.MagneticForce, 0f);
			// Start entries write KeyFrames[0] and End entries write KeyFrames[1], so the root
			// layer needs at least two keyframes before any of these accessors run, or the
			// indexing fails.
			map.Register<Particle2RendererSceneObject, float>("StartRotate", delegate(Particle2RendererSceneObject o, float v)
			{
				o.RootLayer.KeyFrames[0].Rotate = v;
			}, (Particle2RendererSceneObject o) => o.RootLayer.KeyFrames[0].Rotate, 0f);
			map.Register<Particle2RendererSceneObject, float>("StartRotateVariance", delegate(Particle2RendererSceneObject o, float v)
			{
				o.RootLayer.KeyFrames[0].RotateVariance = v;
			}, (Particle2RendererSceneObject o) => o.RootLayer.KeyFrames[0].RotateVariance, 0f);
			map.Register<Particle2RendererSceneObject, float>("EndRotate", delegate(Particle2RendererSceneObject o, float v)
			{
				o.RootLayer.KeyFrames[1].Rotate = v;
			}, (Particle2RendererSceneObject o) => o.RootLayer.KeyFrames[1].Rotate, 0f);
			map.Register<Particle2RendererSceneObject, float>("EndRotateVariance", delegate(Particle2RendererSceneObject o, float v)
			{
				o.RootLayer.KeyFrames[1].RotateVariance = v;
			}, (Particle2RendererSceneObject o) => o.RootLayer.KeyFrames[1].RotateVariance, 0f);
			map.Register<Particle2RendererSceneObject, float>("Speed", delegate(Particle2RendererSceneObject o, float v)
			{
				o.RootLayer.Emitter.Speed = v;
			}, (Particle2RendererSceneObject o) => o.RootLayer.Emitter.Speed, 0f);
			map.Register<Particle2RendererSceneObject, float>("SpeedVariance", delegate(Particle2RendererSceneObject o, float v)
			{
				o.RootLayer.Emitter.SpeedVariance = v;
			}, (Particle2RendererSceneObject o) => o.RootLayer.Emitter.SpeedVariance, 0f);
			map.Register<Particle2RendererSceneObject, float>("TangentialAccel", delegate(Particle2RendererSceneObject o, float v)
			{
				o.RootLayer.Emitter.TangentialAccel = v;
			}, (Particle2RendererSceneObject o) => o.RootLayer.Emitter.TangentialAccel, 0f);
			map.Register<Particle2RendererSceneObject, float>("TangentialAccelVariance", delegate(Particle2RendererSceneObject o, float v)
			{
				o.RootLayer.Emitter.TangentialAccelVariance = v;
			}, (Particle2RendererSceneObject o) => o.RootLayer.Emitter.TangentialAccelVariance, 0f);
			map.Register<Particle2RendererSceneObject, float>("RadialAccel", delegate(Particle2RendererSceneObject o, float v)
			{
				o.RootLayer.Emitter.RadialAccel = v;
			}, (Particle2RendererSceneObject o) => o.RootLayer.Emitter.RadialAccel, 0f);
			map.Register<Particle2RendererSceneObject, float>("RadialAccelVariance", delegate(Particle2RendererSceneObject o, float v)
			{
				o.RootLayer.Emitter.RadialAccelVariance = v;
			}, (Particle2RendererSceneObject o) => o.RootLayer.Emitter.RadialAccelVariance, 0f);
			// Sizes and size variances are per-keyframe Vector2D values and follow the same index
			// rule as rotation: 0 for start, 1 for end.
			PropertyMap propertyMap6 = map;
			string name6 = "StartSize";
			Action<Particle2RendererSceneObject, Vector2D> assign7 = delegate(Particle2RendererSceneObject o, Vector2D v)
			{
				o.RootLayer.KeyFrames[0].Size = v;
			};
			Func<Particle2RendererSceneObject, Vector2D> fetch7 = (Particle2RendererSceneObject o) => o.RootLayer.KeyFrames[0].Size;
			Vector2D defaultValue6 = default(Vector2D);
			propertyMap6.Register(name6, assign7, fetch7, defaultValue6);
			PropertyMap propertyMap7 = map;
			string name7 = "StartSizeVariance";
			Action<Particle2RendererSceneObject, Vector2D> assign8 = delegate(Particle2RendererSceneObject o, Vector2D v)
			{
				o.RootLayer.KeyFrames[0].SizeVariance = v;
			};
			Func<Particle2RendererSceneObject, Vector2D> fetch8 = (Particle2RendererSceneObject o) => o.RootLayer.KeyFrames[0].SizeVariance;
			Vector2D defaultValue7 = default(Vector2D);
			propertyMap7.Register(name7, assign8, fetch8, defaultValue7);
			PropertyMap propertyMap8 = map;
			string name8 = "EndSize";
			Action<Particle2RendererSceneObject, Vector2D> assign9 = delegate(Particle2RendererSceneObject o, Vector2D v)
			{
				o.RootLayer.KeyFrames[1].Size = v;
			};
			Func<Particle2RendererSceneObject, Vector2D> fetch9 = (Particle2RendererSceneObject o) => o.RootLayer.KeyFrames[1].Size;
			Vector2D defaultValue8 = default(Vector2D);
			propertyMap8.Register(name8, assign9, fetch9, defaultValue8);
			PropertyMap propertyMap9 = map;
			string name9 = "EndSizeVariance";
			Action<Particle2RendererSceneObject, Vector2D> assign10 = delegate(Particle2RendererSceneObject o, Vector2D v)
			{
				o.RootLayer.KeyFrames[1].SizeVariance = v;
			};
			Func<Particle2RendererSceneObject, Vector2D> fetch10 = (Particle2RendererSceneObject o) => o.RootLayer.KeyFrames[1].SizeVariance;
			Vector2D defaultValue9 = default(Vector2D);
			propertyMap9.Register(name9, assign10, fetch10, defaultValue9);
			PropertyMap propertyMap10 = map;
			// Colors and color variances are ColorF values on the same two keyframes, defaulting
			// to default(ColorF).
			string name10 = "StartColor";
			Action<Particle2RendererSceneObject, ColorF> assign11 = delegate(Particle2RendererSceneObject o, ColorF v)
			{
				o.RootLayer.KeyFrames[0].Color = v;
			};
			Func<Particle2RendererSceneObject, ColorF> fetch11 = (Particle2RendererSceneObject o) => o.RootLayer.KeyFrames[0].Color;
			propertyMap10.Register(name10, assign11, fetch11, default(ColorF));
			PropertyMap propertyMap11 = map;
			string name11 = "StartColorVariance";
			Action<Particle2RendererSceneObject, ColorF> assign12 = delegate(Particle2RendererSceneObject o, ColorF v)
			{
				o.RootLayer.KeyFrames[0].ColorVariance = v;
			};
			Func<Particle2RendererSceneObject, ColorF> fetch12 = (Particle2RendererSceneObject o) => o.RootLayer.KeyFrames[0].ColorVariance;
			propertyMap11.Register(name11, assign12, fetch12, default(ColorF));
			PropertyMap propertyMap12 = map;
			string name12 = "EndColor";
			Action<Particle2RendererSceneObject, ColorF> assign13 = delegate(Particle2RendererSceneObject o, ColorF v)
			{
				o.RootLayer.KeyFrames[1].Color = v;
			};
			Func<Particle2RendererSceneObject, ColorF> fetch13 = (Particle2RendererSceneObject o) => o.RootLayer.KeyFrames[1].Color;
			propertyMap12.Register(name12, assign13, fetch13, default(ColorF));
			PropertyMap propertyMap13 = map;
			string name13 = "EndColorVariance";
			Action<Particle2RendererSceneObject, ColorF> assign14 = delegate(Particle2RendererSceneObject o, ColorF v)
			{
				o.RootLayer.KeyFrames[1].ColorVariance = v;
			};
			Func<Particle2RendererSceneObject, ColorF> fetch14 = (Particle2RendererSceneObject o) => o.RootLayer.KeyFrames[1].ColorVariance;
			propertyMap13.Register(name13, assign14, fetch14, default(ColorF));
			// Only the start keyframe has a frame and a frame variance; FrameSpeed and its
			// variance sit on the Emitter, not on a keyframe.
			map.Register<Particle2RendererSceneObject, float>("StartFrame", delegate(Particle2RendererSceneObject o, float v)
			{
				o.RootLayer.KeyFrames[0].Frame = v;
			}, (Particle2RendererSceneObject o) => o.RootLayer.KeyFrames[0].Frame, 0f);
			map.Register<Particle2RendererSceneObject, float>("StartFrameVariance", delegate(Particle2RendererSceneObject o, float v)
			{
				o.RootLayer.KeyFrames[0].FrameVariance = v;
			}, (Particle2RendererSceneObject o) => o.RootLayer.KeyFrames[0].FrameVariance, 0f);
			map.Register<Particle2RendererSceneObject, float>("FrameSpeed", delegate(Particle2RendererSceneObject o, float v)
			{
				o.RootLayer.Emitter.FrameSpeed = v;
			}, (Particle2RendererSceneObject o) => o.RootLayer.Emitter.FrameSpeed, 0f);
			map.Register<Particle2RendererSceneObject, float>("FrameSpeedVariance", delegate(Particle2RendererSceneObject o, float v)
			{
				o.RootLayer.Emitter.FrameSpeedVariance = v;
			}, (Particle2RendererSceneObject o) => o.RootLayer.Emitter.FrameSpeedVariance, 0f);
			// Loopback is the only bool entry and defaults to false.
			map.Register<Particle2RendererSceneObject, bool>("Loopback", delegate(Particle2RendererSceneObject o, bool v)
			{
				o.RootLayer.Emitter.Loopback = v;
			}, (Particle2RendererSceneObject o) => o.RootLayer.Emitter.Loopback, false);
			// Seed skips RootLayer and goes to the particle system itself, the same storage the
			// public Seed property wraps.
			map.Register<Particle2RendererSceneObject, int>("Seed", delegate(Particle2RendererSceneObject o, int v)
			{
				o._particleSystem.Seed = v;
			}, (Particle2RendererSceneObject o) => o._particleSystem.Seed, 0);
			map.Register<Particle2RendererSceneObject, float>("TurbulenceAffectSize", delegate(Particle2RendererSceneObject o, float v)
			{
				o.RootLayer.PhysicsEnvironment.TurbulenceAffectSize = v;
			}, (Particle2RendererSceneObject o) => o.RootLayer.PhysicsEnvironment.TurbulenceAffectSize, 0f);
			map.Register<Particle2RendererSceneObject, float>("TurbulenceAffectPosition", delegate(Particle2RendererSceneObject o, float v)
			{
				o.RootLayer.PhysicsEnvironment.TurbulenceAffectPosition = v;
			}, (Particle2RendererSceneObject o) => o.RootLayer.PhysicsEnvironment.TurbulenceAffectPosition, 0f);
			PropertyMap propertyMap14 = map;
			string name14 = "TurbulenceEvolution";
			Action<Particle2RendererSceneObject, Vector2D> assign15 = delegate(Particle2RendererSceneObject o, Vector2D v)
			{
				o.RootLayer.PhysicsEnvironment.TurbulenceEvolution = v;
			};
			Func<Particle2RendererSceneObject, Vector2D> fetch15 = (Particle2RendererSceneObject o) => o.RootLayer.PhysicsEnvironment.TurbulenceEvolution;
			Vector2D defaultValue10 = default(Vector2D);
			propertyMap14.Register(name14, assign15, fetch15, defaultValue10);
			map.Register<Particle2RendererSceneObject, float>("TurbulenceFadeInTime", delegate(Particle2RendererSceneObject o, float v)
			{
				o.RootLayer.PhysicsEnvironment.TurbulenceFadeInTime = v;
			}, (Particle2RendererSceneObject o) => o.RootLayer.PhysicsEnvironment.TurbulenceFadeInTime, 0f);
			PropertyMap propertyMap15 = map;
			string name15 = "BlendPosition";
			Action<Particle2RendererSceneObject, Vector2D> assign16 = delegate(Particle2RendererSceneObject o, Vector2D v)
			{
				o.RootLayer.PhysicsEnvironment.BlendPosition = v;
			};
			Func<Particle2RendererSceneObject, Vector2D> fetch16 = (Particle2RendererSceneObject o) => o.RootLayer.PhysicsEnvironment.BlendPosition;
			Vector2D defaultValue11 = default(Vector2D);
			propertyMap15.Register(name15, assign16, fetch16, defaultValue11);
			map.Register<Particle2RendererSceneObject, float>("BlendAlphaMultiplier", delegate(Particle2RendererSceneObject o, float v)
			{
				o.RootLayer.PhysicsEnvironment.BlendAlphaMultiplier = v;
			}, (Particle2RendererSceneObject o) => o.RootLayer.PhysicsEnvironment.BlendAlphaMultiplier, 0f);
			PropertyMap propertyMap16 = map;
			string name16 = "Wind";
			Action<Particle2RendererSceneObject, Vector2D> assign17 = delegate(Particle2RendererSceneObject o, Vector2D v)
			{
				o.RootLayer.PhysicsEnvironment.Wind = v;
			};
			Func<Particle2RendererSceneObject, Vector2D> fetch17 = (Particle2RendererSceneObject o) => o.RootLayer.PhysicsEnvironment.Wind;
			Vector2D defaultValue12 = default(Vector2D);
			propertyMap16.Register(name16, assign17, fetch17, defaultValue12);
			map.Register<Particle2RendererSceneObject, float>("AirResistance", delegate(Particle2RendererSceneObject o, float v)
			{
				o.RootLayer.PhysicsEnvironment.AirResistance = v;
			}, (Particle2RendererSceneObject o) => o.RootLayer.PhysicsEnvironment.AirResistance, 0f);
			// EmitterFunctionParameters holds circle and grid values side by side; these entries
			// set each value on its own, whichever EmitterFunction is selected.
			map.Register<Particle2RendererSceneObject, float>("CircleEmitterRadius", delegate(Particle2RendererSceneObject o, float v)
			{
				o.RootLayer.EmitterFunctionParameters.CircleEmitterRadius = v;
			}, (Particle2RendererSceneObject o) => o.RootLayer.EmitterFunctionParameters.CircleEmitterRadius, 0f);
			PropertyMap propertyMap17 = map;
			string name17 = "GridEmitterSize";
			// GridEmitterSize is the only Size entry, with default(Size) as its default.
			Action<Particle2RendererSceneObject, Size> assign18 = delegate(Particle2RendererSceneObject o, Size v)
			{
				o.RootLayer.EmitterFunctionParameters.GridEmitterSize = v;
			};
			Func<Particle2RendererSceneObject, Size> fetch18 = (Particle2RendererSceneObject o) => o.RootLayer.EmitterFunctionParameters.GridEmitterSize;
			Size defaultValue13 = default(Size);
			propertyMap17.Register(name17, assign18, fetch18, defaultValue13);
			map.Register<Particle2RendererSceneObject, int>("GridColumnCount", delegate(Particle2RendererSceneObject o, int v)
			{
				o.RootLayer.EmitterFunctionParameters.GridColumnCount = v;
			}, (Particle2RendererSceneObject o) => o.RootLayer.EmitterFunctionParameters.GridColumnCount, 0);
			map.Register<Particle2RendererSceneObject, int>("GridRowCount", delegate(Particle2RendererSceneObject o, int v)
			{
				o.RootLayer.EmitterFunctionParameters.GridRowCount = v;
			}, (Particle2RendererSceneObject o) => o.RootLayer.EmitterFunctionParameters.GridRowCount, 0);
			// Setting picks the function by its position in EmitterFunctions.Functions, while
			// reading returns the chosen item's IntType cast through AbstractItem. A written value
			// reads back unchanged only where that IntType equals the index, and an index outside
			// the table fails at the indexer rather than being clamped.
			map.Register<Particle2RendererSceneObject, int>("EmitterFunction", delegate(Particle2RendererSceneObject o, int v)
			{
				o.RootLayer.EmitterFunction = EmitterFunctions.Functions[v];
			}, (Particle2RendererSceneObject o) => ((AbstractItem)o.RootLayer.EmitterFunction).IntType, 0);
			// Both percentages are passed to EmitterEnvironment as given; this code does no
			// clamping or ordering check between start and end.
			map.Register<Particle2RendererSceneObject, float>("StartEmitTimePercent", delegate(Particle2RendererSceneObject o, float v)
			{
				o.RootLayer.EmitterEnvironment.StartEmitTimePercent = v;
			}, (Particle2RendererSceneObject o) => o.RootLayer.EmitterEnvironment.StartEmitTimePercent, 0f);
			map.Register<Particle2RendererSceneObject, float>("EndEmitTimePercent", delegate(Particle2RendererSceneObject o, float v)
			{
				o.RootLayer.EmitterEnvironment.EndEmitTimePercent = v;
			}, (Particle2RendererSceneObject o) => o.RootLayer.EmitterEnvironment.EndEmitTimePercent, 0f);
			// StartPoint, CPoint1, CPoint2 and EndPoint are four separate PhysicsEnvironment
			// entries, so changing all of them takes four separate sets.
			PropertyMap propertyMap18 = map;
			string name18 = "StartPoint";
			Action<Particle2RendererSceneObject, Vector2D> assign19 = delegate(Particle2RendererSceneObject o, Vector2D v)
			{
				o.RootLayer.PhysicsEnvironment.StartPoint = v;
			};
			Func<Particle2RendererSceneObject, Vector2D> fetch19 = (Particle2RendererSceneObject o) => o.RootLayer.PhysicsEnvironment.StartPoint;
			Vector2D defaultValue14 = default(Vector2D);
			propertyMap18.Register(name18, assign19, fetch19, defaultValue14);
			PropertyMap propertyMap19 = map;
			string name19 = "CPoint1";
			Action<Particle2RendererSceneObject, Vector2D> assign20 = delegate(Particle2RendererSceneObject o, Vector2D v)
			{
				o.RootLayer.PhysicsEnvironment.CPoint1 = v;
			};
			Func<Particle2RendererSceneObject, Vector2D> fetch20 = (Particle2RendererSceneObject o) => o.RootLayer.PhysicsEnvironment.CPoint1;
			Vector2D defaultValue15 = default(Vector2D);
			propertyMap19.Register(name19, assign20, fetch20, defaultValue15);
			PropertyMap propertyMap20 = map;
			string name20 = "CPoint2";
			Action<Particle2RendererSceneObject, Vector2D> assign21 = delegate(Particle2RendererSceneObject o, Vector2D v)
			{
				o.RootLayer.PhysicsEnvironment.CPoint2 = v;
			};
			Func<Particle2RendererSceneObject, Vector2D> fetch21 = (Particle2RendererSceneObject o) => o.RootLayer.PhysicsEnvironment.CPoint2;
			Vector2D defaultValue16 = default(Vector2D);
			propertyMap20.Register(name20, assign21, fetch21, defaultValue16);
			PropertyMap propertyMap21 = map;
			string name21 = "EndPoint";
			Action<Particle2RendererSceneObject, Vector2D> assign22 = delegate(Particle2RendererSceneObject o, Vector2D v)
			{
				o.RootLayer.PhysicsEnvironment.EndPoint = v;
			};
			Func<Particle2RendererSceneObject, Vector2D> fetch22 = (Particle2RendererSceneObject o) => o.RootLayer.PhysicsEnvironment.EndPoint;
			Vector2D defaultValue17 = default(Vector2D);
			propertyMap21.Register(name21, assign22, fetch22, defaultValue17);
			// Chaining last means the base class's entries are added to the same map after this
			// class's entries.
			return SceneObject.RegisterProperties(map);
		}

		/// <summary>
		/// Seeds the particle system from the game's XorshiftRandom seed, so it starts with that
		/// seed unless Seed is set afterwards.
		/// </summary>
		public Particle2RendererSceneObject(Game game)
			: base(game)
		{
			_particleSystem = new EmotionParticleSystem(game.XorshiftRandom.Seed);
		}

		/// <summary>
		/// Same storage as the "Seed" map entry.
		/// </summary>
		public int Seed
		{
			get
			{
				return _particleSystem.Seed;
			}
			set
			{
				_particleSystem.Seed = value;
			}
		}

		/// <summary>
		/// Passes straight through to the particle system; every map accessor reads this on each
		/// call, so assigning a new layer changes what all of them read and write at once.
		/// </summary>
		public Layer RootLayer
		{
			get
			{
				return _particleSystem.RootLayer;
			}
			set
			{
				_particleSystem.RootLayer = value;
			}
		}

		/// <summary>
		/// Calls Begin, the same call OnInitialize makes; this is what the "Reset" map entry
		/// invokes.
		/// </summary>
		public void Reset()
		{
			if (_particleSystem != null)
			{
				_particleSystem.Begin();
			}
		}

		/// <summary>
		/// Base initialization runs first, then Begin starts the particle system.
		/// </summary>
		protected override void OnInitialize()
		{
			base.OnInitialize();
			_particleSystem.Begin();
		}

		/// <summary>
		/// Base teardown runs first, then Clear empties the system; a later Reset or OnInitialize
		/// calls Begin again.
		/// </summary>
		protected override void OnDeinitialize()
		{
			base.OnDeinitialize();
			_particleSystem.Clear();
		}

		/// <summary>
		/// Position of the reference transform from the last Update that supplied one. It stays at
		/// zero until then and keeps its last value when later updates supply none.
		/// </summary>
		private Vector2D _referencePosition = Vector2D.Zero;

		public override void Update(GameTime time, TransformModel transformModel, ColorCorrectionModel colorCorrectionModel, AbstractModel[] customModels)
		{
			// The slot at TransformModel.IntType in customModels is cast to TransformModel. A null
			// slot skips the refresh and keeps the previous reference, while a model of another
			// type in that slot makes the cast throw.
			TransformModel referenceModel = (TransformModel)customModels[TransformModel.IntType];
			if (referenceModel != null)
			{
				Vector2D position = referenceModel.WorldTransform.Position;
				_referencePosition = position;
			}
			// The reference is captured before base.Update runs, and the offset below is built
			// from base.TransformModel after it has run.
			base.Update(time, transformModel, colorCorrectionModel, customModels);
			// The offset is the object's world position minus the reference position. For example,
			// an object at (120, 80) with a reference at (100, 50) gives (20, 30); if no reference
			// was ever supplied, the offset equals the world position.
			Vector2D offset = new Vector2D(base.TransformModel.WorldTransform.Position.X - _referencePosition.X, base.TransformModel.WorldTransform.Position.Y - _referencePosition.Y);
			EmotionParticleSystem particleSystem = _particleSystem;
			// Origin and transform are passed as refs to the WorldTransform fields themselves
			// rather than as local copies.
			ref Vector2D referenceOrigin = ref base.TransformModel.WorldTransform.Origin;
			ref Matrix2D referenceTransform = ref base.TransformModel.WorldTransform.Transform;
			// Elapsed time is passed as float milliseconds; for example, a 16 ms frame passes 16f.
			TimeSpan elapsedTime = time.ElapsedTime;
			particleSystem.Update(ref offset, ref referenceOrigin, ref referenceTransform, (float)elapsedTime.TotalMilliseconds);
		}

		protected override void DrawSelf(RenderContext renderContext)
		{
			// Rendering gets the reference position itself, not the offset used in Update, along
			// with the world transform, the world color and the context's batch state manager.
			_particleSystem.Render(ref _referencePosition, ref base.TransformModel.WorldTransform.Transform, ref base.TransformModel.WorldColor, renderContext.BatchStateManager);
		}

		/// <summary>
		/// Built once for the type by running RegisterProperties on a fresh map, then shared by
		/// every instance through GetPropertyMap.
		/// </summary>
		public static readonly PropertyMap PropertyMap = RegisterProperties(new PropertyMap());

		/// <summary>
		/// Built once for the type by running RegisterMethods on a fresh map, then shared by every
		/// instance through GetMethodMap.
		/// </summary>
		public static readonly MethodMap MethodMap = RegisterMethods(new MethodMap());
	}
}

/*
 * Wraps a particle system and its renderer as a scene object, exposing the system's emission
 * parameters by name through a static property map and a Reset call through a method map.
 * Initialization optionally loads a sprite frame sheet and starts emission. Each Update takes a
 * reference position from the custom models, places the emitter in world space relative to it and
 * steps the simulation. Drawing then renders relative to that same reference point.
 */
using Evtero.Components;
using Evtero.Content;
using Evtero.Graphics;
using Evtero.Models;
using Evtero.Particles;
using Evtero.Renderers;
using Evtero.Sprite;
using System;

namespace Evtero.Scene.V2
{
    public class ParticleSceneObject : SceneObject
    {
        /// <summary>
        /// Used only to load the sprite sheet named by SpriteName during initialization.
        /// </summary>
        public readonly IContentManager ContentManager;
        public readonly ParticleRenderer ParticleRenderer;
        /// <summary>
        /// Created in the constructor and handed to ParticleRenderer; every registered property
        /// below reads and writes this instance directly.
        /// </summary>
        public readonly AbstractParticleSystem ParticleSystem;

        /// <summary>
        /// Read only in OnInitialize, so changing it later has no effect until the object is
        /// initialized again.
        /// </summary>
        public string SpriteName;

        public static readonly PropertyMap PropertyMap = RegisterProperties(new PropertyMap());

        /// <summary>
        /// Registers each emitter parameter as a named getter/setter pair forwarding to
        /// ParticleSystem, then chains to SceneObject's registration so the inherited properties
        /// share the same map.
        /// </summary>
        protected static PropertyMap RegisterProperties(PropertyMap map)
        {
            map.Register<ParticleSceneObject, int>("MaxCount", (o, v) => o.ParticleSystem.MaxParticlesCount = v, o => o.ParticleSystem.MaxParticlesCount);
            map.Register<ParticleSceneObject, string>("SpriteName", (o, v) => o.SpriteName = v, o => o.SpriteName);

            map.Register<ParticleSceneObject, float>("Duration", (o, v) => o.ParticleSystem.Duration = v, o => o.ParticleSystem.Duration, -1f);
            map.Register<ParticleSceneObject, float>("EmissionRate", (o, v) => o.ParticleSystem.EmissionRate = v, o => o.ParticleSystem.EmissionRate);

            map.Register<ParticleSceneObject, Vector2D>("EmitPos", (o, v) => o.ParticleSystem.EmitterPosition = v, o => o.ParticleSystem.EmitterPosition);
            map.Register<ParticleSceneObject, Vector2D>("PosVariance", (o, v) => o.ParticleSystem.PositionVariance = v, o => o.ParticleSystem.PositionVariance);

            map.Register<ParticleSceneObject, float>("EmitAngle", (o, v) => o.ParticleSystem.Angle = v, o => o.ParticleSystem.Angle);
            map.Register<ParticleSceneObject, float>("AngleVariance", (o, v) => o.ParticleSystem.AngleVariance = v, o => o.ParticleSystem.AngleVariance);

            map.Register<ParticleSceneObject, float>("LifeTime", (o, v) => o.ParticleSystem.LifeTime = v, o => o.ParticleSystem.LifeTime);
            map.Register<ParticleSceneObject, float>("LifeTimeVariance", (o, v) => o.ParticleSystem.LifeTimeVariance = v, o => o.ParticleSystem.LifeTimeVariance);

            map.Register<ParticleSceneObject, Vector2D>("Gravity", (o, v) => o.ParticleSystem.Gravity = v, o => o.ParticleSystem.Gravity);

            map.Register<ParticleSceneObject, float>("StartRotate", (o, v) => o.ParticleSystem.StartRotate = v, o => o.ParticleSystem.StartRotate);
            map.Register<ParticleSceneObject, float>("StartRotateVariance", (o, v) => o.ParticleSystem.StartRotateVariance = v, o => o.ParticleSystem.StartRotateVariance);
            map.Register<ParticleSceneObject, float>("EndRotate", (o, v) => o.ParticleSystem.EndRotate = v, o => o.ParticleSystem.EndRotate);
            map.Register<ParticleSceneObject, float>("EndRotateVariance", (o, v) => o.ParticleSystem.EndRotateVariance = v, o => o.ParticleSystem.EndRotateVariance);

            map.Register<ParticleSceneObject, float>("Speed", (o, v) => o.ParticleSystem.Speed = v, o => o.ParticleSystem.Speed);
            map.Register<ParticleSceneObject, float>("SpeedVariance", (o, v) => o.ParticleSystem.SpeedVariance = v, o => o.ParticleSystem.SpeedVariance);
            map.Register<ParticleSceneObject, float>("TangentialAccel", (o, v) => o.ParticleSystem.TangentialAccel = v, o => o.ParticleSystem.TangentialAccel);
            map.Register<ParticleSceneObject, float>("TangentialAccelVariance", (o, v) => o.ParticleSystem.TangentialAccelVariance = v, o => o.ParticleSystem.TangentialAccelVariance);
            map.Register<ParticleSceneObject, float>("RadialAccel", (o, v) => o.ParticleSystem.RadialAccel = v, o => o.ParticleSystem.RadialAccel);
            map.Register<ParticleSceneObject, float>("RadialAccelVariance", (o, v) => o.ParticleSystem.RadialAccelVariance = v, o => o.ParticleSystem.RadialAccelVariance);

            map.Register<ParticleSceneObject, float>("StartSize", (o, v) => o.ParticleSystem.StartSize = v, o => o.ParticleSystem.StartSize);
            map.Register<ParticleSceneObject, float>("StartSizeVariance", (o, v) => o.ParticleSystem.StartSizeVariance = v, o => o.ParticleSystem.StartSizeVariance);
            map.Register<ParticleSceneObject, float>("EndSize", (o, v) => o.ParticleSystem.EndSize = v, o => o.ParticleSystem.EndSize);
            map.Register<ParticleSceneObject, float>("EndSizeVariance", (o, v) => o.ParticleSystem.EndSizeVariance = v, o => o.ParticleSystem.EndSizeVariance);

            map.Register<ParticleSceneObject, ColorF>("StartColor", (o, v) => o.ParticleSystem.StartColor = v, o => o.ParticleSystem.StartColor);
            map.Register<ParticleSceneObject, ColorF>("StartColorVariance", (o, v) => o.ParticleSystem.StartColorVariance = v, o => o.ParticleSystem.StartColorVariance);
            map.Register<ParticleSceneObject, ColorF>("EndColor", (o, v) => o.ParticleSystem.EndColor = v, o => o.ParticleSystem.EndColor);
            map.Register<ParticleSceneObject, ColorF>("EndColorVariance", (o, v) => o.ParticleSystem.EndColorVariance = v, o => o.ParticleSystem.EndColorVariance);

            map.Register<ParticleSceneObject, float>("StartFrame", (o, v) => o.ParticleSystem.StartFrame = v, o => o.ParticleSystem.StartFrame);
            map.Register<ParticleSceneObject, float>("StartFrameVariance", (o, v) => o.ParticleSystem.StartFrameVariance = v, o => o.ParticleSystem.StartFrameVariance);
            map.Register<ParticleSceneObject, float>("FrameSpeed", (o, v) => o.ParticleSystem.FrameSpeed = v, o => o.ParticleSystem.FrameSpeed);
            map.Register<ParticleSceneObject, float>("FrameSpeedVariance", (o, v) => o.ParticleSystem.FrameSpeedVariance = v, o => o.ParticleSystem.FrameSpeedVariance);


            // Acts as a trigger: assigning any bool, true or false, restarts the system through
            // Reset, and reading it always returns true.
            map.Register<ParticleSceneObject, bool>("Reset", (o, b) => o.Reset(), o => true);

            return SceneObject.RegisterProperties(map);
        }

        public static readonly MethodMap MethodMap = RegisterMethods(new MethodMap());

        protected static MethodMap RegisterMethods(MethodMap map)
        {
            // Same restart as the Reset property, reachable by name as a callable method.
            map.Register<ParticleSceneObject>("Reset", o => o.Reset());

            return SceneObject.RegisterMethods(map);
        }

        public override MethodMap GetMethodMap()
        {
            return MethodMap;
        }

        public override PropertyMap GetPropertyMap()
        {
            return PropertyMap;
        }

        public ParticleSceneObject(Game game, IContentManager manager) :
            base(game)
        {
            ContentManager = manager;
            // The renderer is built from the system, so the system has to exist first.
            ParticleSystem = new ParticleSystem(game.Random, 0);

            ParticleRenderer = new ParticleRenderer(ParticleSystem);
        }

        public void Reset()
        {
            // Restarts emission by calling Begin again; the Reset property and the Reset method
            // both come here, and initialization calls Begin the same way.
            ParticleSystem.Begin();
        }

        /// <summary>
        /// World position of the reference transform found in the custom models; it persists
        /// between updates, so it keeps its last value when a later update supplies none.
        /// </summary>
        Vector2D _referencePosition = Vector2D.Zero;

        protected override void OnInitialize()
        {
            base.OnInitialize();

            // Runs after base initialization; with no sprite name the renderer keeps whatever
            // sheet it already had.
            if (!string.IsNullOrEmpty(SpriteName))
                ParticleRenderer.SpriteFrameSheet = ContentManager.Load<SpriteFrameSheet>(SpriteName);

            ParticleSystem.Begin();
        }

        protected override void OnDeinitialize()
        {
            base.OnDeinitialize();
            // Drops the loaded sheet, so a reinitialized object only gets a sheet again if
            // SpriteName names one.
            ParticleRenderer.SpriteFrameSheet = null;
        }

        public override void Update(GameTime time, TransformModel transformModel, ColorCorrectionModel colorModel, AbstractModel[] customModels)
        {
            if (customModels != null)
            {
                // The slot at TransformModel.IntType is taken as the reference transform; any
                // other type there, or null, leaves _referencePosition unchanged.
                TransformModel model = customModels[TransformModel.IntType] as TransformModel;
                if (model != null)
                    _referencePosition = model.WorldTransform.Position;
            }

            // The base update runs before the emitter is placed, and the code below reads
            // TransformModel.WorldTransform only after it.
            base.Update(time, transformModel, colorModel, customModels);

            Vector2D origin = Vector2D.Zero;
            // Transforms the local origin by the world matrix so the pivot offset is removed in
            // world units.
            Matrix2D.Multiply(ref TransformModel.WorldTransform.Transform, ref TransformModel.WorldTransform.Origin, out origin);

            // Emitter position is expressed relative to the reference point; for example position
            // (100, 50), an identity transform with origin (10, 10) and reference (20, 0) give
            // (100-10-20, 50-10-0) = (70, 40).
            ParticleSystem.WorldEmitterPosition = (TransformModel.WorldTransform.Position - origin) - _referencePosition;
            ParticleSystem.WorldEmitterTransform = TransformModel.WorldTransform.Transform;
            // Step receives elapsed time in milliseconds, not seconds.
            ParticleSystem.Step((float)time.ElapsedTime.TotalMilliseconds);
        }

        protected override void DrawSelf(RenderContext renderContext)
        {
            // Draws with the same reference position that Update subtracted, tinted by the
            // object's world colour.
            ParticleRenderer.Render(_referencePosition, new ColorF(TransformModel.WorldColor), renderContext.BatchStateManager);
        }
    }
}

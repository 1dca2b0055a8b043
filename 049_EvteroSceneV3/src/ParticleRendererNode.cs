/*
 * A scene node that owns one EmotionParticleSystem, exposes its emitter, physics, keyframe and
 * emitter-function settings as named entries in static property and method maps, and drives it
 * from the node lifecycle. Initialization starts the system with Begin and deinitialization clears
 * it. Each Update takes a reference position from a custom transform model and copies the world
 * positions of any linked models into the physics environment. It then advances the system with
 * the offset between the node's world position and that reference. Draw renders with the reference
 * position. Every mapped property except Seed goes through RootLayer, so a layer must be assigned
 * before those accessors run.
 */
using System.Threading.Tasks;
using Evtero.Components;
using Evtero.Particles.Emotion;
using Evtero.Utils;
using Evtero.Graphics;

using MonoMatrix2D = Evtero.Matrix2D;
using MonoRectangle = Evtero.Rectangle;
using MonoSize = Evtero.Size;
using MonoVector2D = Evtero.Vector2D;

namespace Evtero.Scene.V3
{
    /// <summary>
    /// Scene node that renders a particle system; scripting reaches its settings by name through
    /// the maps below rather than through typed members.
    /// </summary>
    public class ParticleRendererNode : AbstractNode
    {
        /// <summary>
        /// Built once per type and shared by every instance; the map is filled with this class's
        /// entries and then the base class's entries before it is stored.
        /// </summary>
        public static readonly PropertyMap PropertyMap = RegisterProperties(new PropertyMap());
        public static readonly MethodMap MethodMap = RegisterMethods(new MethodMap());

        /// <summary>
        /// Created in the constructor and never replaced, so the node has exactly one particle
        /// system for its lifetime.
        /// </summary>
        private readonly EmotionParticleSystem _particleSystem;

        /// <summary>
        /// Last world position read from the custom transform model in Update; it stays at zero
        /// until such a model is supplied. It is the base that offset is measured from, and it is
        /// passed to Render.
        /// </summary>
        private MonoVector2D _referencePosition = MonoVector2D.Zero;

        public ParticleRendererNode(Game game)
            : base(game)
        {
            // The seed comes from the game's shared xorshift generator, so nodes differ in seed
            // unless Seed is set explicitly later.
            _particleSystem = new EmotionParticleSystem(game.XorshiftRandom.Next());
        }

        /// <summary>
        /// Forwards to the particle system; the "Seed" map entry reaches the same value by the same
        /// path.
        /// </summary>
        public int Seed
        {
            get { return _particleSystem.Seed; }
            set { _particleSystem.Seed = value; }
        }

        /// <summary>
        /// Layer whose emitter, environments and keyframes nearly all map entries read and write;
        /// the node keeps no copy of it.
        /// </summary>
        public Layer RootLayer
        {
            get { return _particleSystem.RootLayer; }
            set { _particleSystem.RootLayer = value; }
        }

        /// <summary>
        /// When set, Update overwrites the physics BlendPosition with this model's world position
        /// each frame, so values written through the "BlendPosition" property only last until the
        /// next Update.
        /// </summary>
        public Models.TransformModel BlendPositionModel;
        /// <summary>
        /// When set, Update overwrites the physics MagneticPoint with this model's world position
        /// each frame.
        /// </summary>
        public Models.TransformModel MagneticPointModel;
        /// <summary>
        /// When non-null, Update reads indices 0 to 3 as the Bezier start point, first control
        /// point, second control point and end point, so the array needs at least four non-null
        /// entries.
        /// </summary>
        public Models.TransformModel[] CubicBezierTrajectoryModels;
        #region Common Overrides

        public override PropertyMap GetPropertyMap()
        {
            return PropertyMap;
        }

        public override MethodMap GetMethodMap()
        {
            return MethodMap;
        }

        /// <summary>
        /// Adds "Reset" to the same map object and then lets the base class add its methods, so the
        /// returned map holds both sets.
        /// </summary>
        protected static MethodMap RegisterMethods(MethodMap map)
        {
            map.Register<ParticleRendererNode>("Reset",
                o => { o.Reset(); });

            return AbstractNode.RegisterMethods(map);
        }

        /// <summary>
        /// Each entry pairs a name with a setter and a getter on this node. Scalar entries pass a
        /// fourth value to Register, while vector, size and color entries pass none. The chained
        /// base call at the end adds the base class's properties to the same map.
        /// </summary>
        protected static PropertyMap RegisterProperties(PropertyMap map)
        {
            // The first four entries write the layer's emitter environment, which holds run-wide
            // counts, rates and duration rather than per-particle values.
            map.Register<ParticleRendererNode, float>("Duration",
                (o, v) => { o.RootLayer.EmitterEnvironment.Duration = v; },
                (o) => { return o.RootLayer.EmitterEnvironment.Duration; },
                -1.0f);
            map.Register<ParticleRendererNode, int>("InitialCount",
                (o, v) => { o.RootLayer.EmitterEnvironment.InitialParticleCount = v; },
                (o) => { return o.RootLayer.EmitterEnvironment.InitialParticleCount; },
                0);
            map.Register<ParticleRendererNode, int>("ParticleLimit",
                (o, v) => { o.RootLayer.EmitterEnvironment.ParticleLimit = v; },
                (o) => { return o.RootLayer.EmitterEnvironment.ParticleLimit; },
                0);
            map.Register<ParticleRendererNode, float>("EmissionRate",
                (o, v) => { o.RootLayer.EmitterEnvironment.EmissionRate = v; },
                (o) => { return o.RootLayer.EmitterEnvironment.EmissionRate; },
                (float)0);

            // Position, spread and direction settings below live on the layer's emitter.
            map.Register<ParticleRendererNode, MonoVector2D>("EmitPos",
                (o, v) => { o.RootLayer.Emitter.EmitterPosition = v; },
                (o) => { return o.RootLayer.Emitter.EmitterPosition; });
            map.Register<ParticleRendererNode, MonoVector2D>("PosVariance",
                (o, v) => { o.RootLayer.Emitter.PositionVariance = v; },
                (o) => { return o.RootLayer.Emitter.PositionVariance; });
            map.Register<ParticleRendererNode, MonoVector2D>("DirectionOrigin",
                (o, v) => { o.RootLayer.Emitter.DirectionOrigin = v; },
                (o) => { return o.RootLayer.Emitter.DirectionOrigin; });

            map.Register<ParticleRendererNode, float>("EmitAngle",
                (o, v) => { o.RootLayer.Emitter.Angle = v; },
                (o) => { return o.RootLayer.Emitter.Angle; },
                (float)0);
            map.Register<ParticleRendererNode, float>("AngleVariance",
                (o, v) => { o.RootLayer.Emitter.AngleVariance = v; },
                (o) => { return o.RootLayer.Emitter.AngleVariance; },
                (float)0);
            map.Register<ParticleRendererNode, float>("LifeTime",
                (o, v) => { o.RootLayer.Emitter.LifeTime = v; },
                (o) => { return o.RootLayer.Emitter.LifeTime; },
                (float)0);
            map.Register<ParticleRendererNode, float>("LifeTimeVariance",
                (o, v) => { o.RootLayer.Emitter.LifeTimeVariance = v; },
                (o) => { return o.RootLayer.Emitter.LifeTimeVariance; },
                (float)0);

            // Gravity, the magnetic pull and the later turbulence, blend, wind and Bezier entries
            // all write the layer's physics environment.
            map.Register<ParticleRendererNode, MonoVector2D>("Gravity",
                (o, v) => { o.RootLayer.PhysicsEnvironment.Gravity = v; },
                (o) => { return o.RootLayer.PhysicsEnvironment.Gravity; });
            map.Register<ParticleRendererNode, MonoVector2D>("MagneticPoint",
                (o, v) => { o.RootLayer.PhysicsEnvironment.MagneticPoint = v; },
                (o) => { return o.RootLayer.PhysicsEnvironment.MagneticPoint; });
            map.Register<ParticleRendererNode, float>("MagneticForce",
                (o, v) => { o.RootLayer.PhysicsEnvironment.MagneticForce = v; },
                (o) => { return o.RootLayer.PhysicsEnvironment.MagneticForce; },
                (float)0);

            // Start* entries use keyframe 0 and End* entries use keyframe 1, so
            // RootLayer.KeyFrames must hold at least two frames for these accessors.
            map.Register<ParticleRendererNode, float>("StartRotate",
                (o, v) => { o.RootLayer.KeyFrames[0].Rotate = v; },
                (o) => { return o.RootLayer.KeyFrames[0].Rotate; },
                (float)0);
            map.Register<ParticleRendererNode, float>("StartRotateVariance",
                (o, v) => { o.RootLayer.KeyFrames[0].RotateVariance = v; },
                (o) => { return o.RootLayer.KeyFrames[0].RotateVariance; },
                (float)0);
            map.Register<ParticleRendererNode, float>("EndRotate",
                (o, v) => { o.RootLayer.KeyFrames[1].Rotate = v; },
                (o) => { return o.RootLayer.KeyFrames[1].Rotate; },
                (float)0);
            map.Register<ParticleRendererNode, float>("EndRotateVariance",
                (o, v) => { o.RootLayer.KeyFrames[1].RotateVariance = v; },
                (o) => { return o.RootLayer.KeyFrames[1].RotateVariance; },
                (float)0);

            map.Register<ParticleRendererNode, float>("Speed",
                (o, v) => { o.RootLayer.Emitter.Speed = v; },
                (o) => { return o.RootLayer.Emitter.Speed; },
                (float)0);
            map.Register<ParticleRendererNode, float>("SpeedVariance",
                (o, v) => { o.RootLayer.Emitter.SpeedVariance = v; },
                (o) => { return o.RootLayer.Emitter.SpeedVariance; },
                (float)0);
            map.Register<ParticleRendererNode, float>("TangentialAccel",
                (o, v) => { o.RootLayer.Emitter.TangentialAccel = v; },
                (o) => { return o.RootLayer.Emitter.TangentialAccel; },
                (float)0);
            map.Register<ParticleRendererNode, float>("TangentialAccelVariance",
                (o, v) => { o.RootLayer.Emitter.TangentialAccelVariance = v; },
                (o) => { return o.RootLayer.Emitter.TangentialAccelVariance; },
                (float)0);
            map.Register<ParticleRendererNode, float>("RadialAccel",
                (o, v) => { o.RootLayer.Emitter.RadialAccel = v; },
                (o) => { return o.RootLayer.Emitter.RadialAccel; },
                (float)0);
            map.Register<ParticleRendererNode, float>("RadialAccelVariance",
                (o, v) => { o.RootLayer.Emitter.RadialAccelVariance = v; },
                (o) => { return o.RootLayer.Emitter.RadialAccelVariance; },
                (float)0);

            map.Register<ParticleRendererNode, MonoVector2D>("StartSize",
                (o, v) => { o.RootLayer.KeyFrames[0].Size = v; },
                (o) => { return o.RootLayer.KeyFrames[0].Size; });
            map.Register<ParticleRendererNode, MonoVector2D>("StartSizeVariance",
                (o, v) => { o.RootLayer.KeyFrames[0].SizeVariance = v; },
                (o) => { return o.RootLayer.KeyFrames[0].SizeVariance; });
            map.Register<ParticleRendererNode, MonoVector2D>("EndSize",
                (o, v) => { o.RootLayer.KeyFrames[1].Size = v; },
                (o) => { return o.RootLayer.KeyFrames[1].Size; });
            map.Register<ParticleRendererNode, MonoVector2D>("EndSizeVariance",
                (o, v) => { o.RootLayer.KeyFrames[1].SizeVariance = v; },
                (o) => { return o.RootLayer.KeyFrames[1].SizeVariance; });

            map.Register<ParticleRendererNode, ColorF>("StartColor",
                (o, v) => { o.RootLayer.KeyFrames[0].Color = v; },
                (o) => { return o.RootLayer.KeyFrames[0].Color; });
            map.Register<ParticleRendererNode, ColorF>("StartColorVariance",
                (o, v) => { o.RootLayer.KeyFrames[0].ColorVariance = v; },
                (o) => { return o.RootLayer.KeyFrames[0].ColorVariance; });
            map.Register<ParticleRendererNode, ColorF>("EndColor",
                (o, v) => { o.RootLayer.KeyFrames[1].Color = v; },
                (o) => { return o.RootLayer.KeyFrames[1].Color; });
            map.Register<ParticleRendererNode, ColorF>("EndColorVariance",
                (o, v) => { o.RootLayer.KeyFrames[1].ColorVariance = v; },
                (o) => { return o.RootLayer.KeyFrames[1].ColorVariance; });

            map.Register<ParticleRendererNode, float>("StartFrame",
                (o, v) => { o.RootLayer.KeyFrames[0].Frame = v; },
                (o) => { return o.RootLayer.KeyFrames[0].Frame; },
                (float)0);
            map.Register<ParticleRendererNode, float>("StartFrameVariance",
                (o, v) => { o.RootLayer.KeyFrames[0].FrameVariance = v; },
                (o) => { return o.RootLayer.KeyFrames[0].FrameVariance; },
                (float)0);
            map.Register<ParticleRendererNode, float>("FrameSpeed",
                (o, v) => { o.RootLayer.Emitter.FrameSpeed = v; },
                (o) => { return o.RootLayer.Emitter.FrameSpeed; },
                (float)0);
            map.Register<ParticleRendererNode, float>("FrameSpeedVariance",
                (o, v) => { o.RootLayer.Emitter.FrameSpeedVariance = v; },
                (o) => { return o.RootLayer.Emitter.FrameSpeedVariance; },
                (float)0);

            map.Register<ParticleRendererNode, bool>("Loopback", 
                (o, v) => { o.RootLayer.Emitter.Loopback = v; },
                (o) => { return o.RootLayer.Emitter.Loopback; },
                false);

            // Unlike its neighbours, this entry goes to the particle system itself and does not
            // touch RootLayer, so it works even before a layer is assigned.
            map.Register<ParticleRendererNode, int>("Seed",
                (o, v) => { o._particleSystem.Seed = v; },
                (o) => { return o._particleSystem.Seed; },
                0);

            map.Register<ParticleRendererNode, float>("TurbulenceAffectSize",
                (o, v) => { o.RootLayer.PhysicsEnvironment.TurbulenceAffectSize = v; },
                (o) => { return o.RootLayer.PhysicsEnvironment.TurbulenceAffectSize; },
                (float)0);
            map.Register<ParticleRendererNode, float>("TurbulenceAffectPosition",
                (o, v) => { o.RootLayer.PhysicsEnvironment.TurbulenceAffectPosition = v; },
                (o) => { return o.RootLayer.PhysicsEnvironment.TurbulenceAffectPosition; },
                (float)0);
            map.Register<ParticleRendererNode, MonoVector2D>("TurbulenceEvolution",
                (o, v) => { o.RootLayer.PhysicsEnvironment.TurbulenceEvolution = v; },
                (o) => { return o.RootLayer.PhysicsEnvironment.TurbulenceEvolution; });
            map.Register<ParticleRendererNode, float>("TurbulenceFadeInTime",
                (o, v) => { o.RootLayer.PhysicsEnvironment.TurbulenceFadeInTime = v; },
                (o) => { return o.RootLayer.PhysicsEnvironment.TurbulenceFadeInTime; },
                (float)0);

            map.Register<ParticleRendererNode, MonoVector2D>("BlendPosition",
                (o, v) => { o.RootLayer.PhysicsEnvironment.BlendPosition = v; },
                (o) => { return o.RootLayer.PhysicsEnvironment.BlendPosition; });
            map.Register<ParticleRendererNode, float>("BlendAlphaMultiplier",
                (o, v) => { o.RootLayer.PhysicsEnvironment.BlendAlphaMultiplier = v; },
                (o) => { return o.RootLayer.PhysicsEnvironment.BlendAlphaMultiplier; },
                (float)0);

            map.Register<ParticleRendererNode, MonoVector2D>("Wind",
                (o, v) => { o.RootLayer.PhysicsEnvironment.Wind = v; },
                (o) => { return o.RootLayer.PhysicsEnvironment.Wind; });
            map.Register<ParticleRendererNode, float>("AirResistance",
                (o, v) => { o.RootLayer.PhysicsEnvironment.AirResistance = v; },
                (o) => { return o.RootLayer.PhysicsEnvironment.AirResistance; },
                (float)0);

            // These entries configure the shape-specific parameters used by the emitter functions:
            // a circle radius and a grid size with column and row counts.
            map.Register<ParticleRendererNode, float>("CircleEmitterRadius",
                (o, v) => { o.RootLayer.EmitterFunctionParameters.CircleEmitterRadius = v; },
                (o) => { return o.RootLayer.EmitterFunctionParameters.CircleEmitterRadius; },
                (float)0);
            map.Register<ParticleRendererNode, MonoSize>("GridEmitterSize",
                (o, v) => { o.RootLayer.EmitterFunctionParameters.GridEmitterSize = v; },
                (o) => { return o.RootLayer.EmitterFunctionParameters.GridEmitterSize; });
            map.Register<ParticleRendererNode, int>("GridColumnCount",
                (o, v) => { o.RootLayer.EmitterFunctionParameters.GridColumnCount = v; },
                (o) => { return o.RootLayer.EmitterFunctionParameters.GridColumnCount; },
                0);
            map.Register<ParticleRendererNode, int>("GridRowCount",
                (o, v) => { o.RootLayer.EmitterFunctionParameters.GridRowCount = v; },
                (o) => { return o.RootLayer.EmitterFunctionParameters.GridRowCount; },
                0);
            // The setter treats the integer as an index into EmitterFunctions.Functions, while the
            // getter returns the IntType of the current function after casting it to AbstractItem.
            // A round trip returns the same number only when the function at that index reports
            // that IntType, and the cast throws if the function is not an AbstractItem.
            map.Register<ParticleRendererNode, int>("EmitterFunction",
                (o, v) => { o.RootLayer.EmitterFunction = EmitterFunctions.Functions[v]; },
                (o) => { return ((AbstractItem)o.RootLayer.EmitterFunction).IntType; },
                0);

            map.Register<ParticleRendererNode, float>("StartEmitTimePercent",
                (o, v) => { o.RootLayer.EmitterEnvironment.StartEmitTimePercent = v; },
                (o) => { return o.RootLayer.EmitterEnvironment.StartEmitTimePercent; },
                0);
            map.Register<ParticleRendererNode, float>("EndEmitTimePercent",
                (o, v) => { o.RootLayer.EmitterEnvironment.EndEmitTimePercent = v; },
                (o) => { return o.RootLayer.EmitterEnvironment.EndEmitTimePercent; },
                0);

            // The four Bezier trajectory points are recomputed in Update whenever
            // CubicBezierTrajectoryModels is set, replacing anything written here.
            map.Register<ParticleRendererNode, MonoVector2D>("StartPoint",
                (o, v) => { o.RootLayer.PhysicsEnvironment.StartPoint = v; },
                (o) => { return o.RootLayer.PhysicsEnvironment.StartPoint; });
            map.Register<ParticleRendererNode, MonoVector2D>("CPoint1",
                (o, v) => { o.RootLayer.PhysicsEnvironment.CPoint1 = v; },
                (o) => { return o.RootLayer.PhysicsEnvironment.CPoint1; });
            map.Register<ParticleRendererNode, MonoVector2D>("CPoint2",
                (o, v) => { o.RootLayer.PhysicsEnvironment.CPoint2 = v; },
                (o) => { return o.RootLayer.PhysicsEnvironment.CPoint2; });
            map.Register<ParticleRendererNode, MonoVector2D>("EndPoint",
                (o, v) => { o.RootLayer.PhysicsEnvironment.EndPoint = v; },
                (o) => { return o.RootLayer.PhysicsEnvironment.EndPoint; });

            return AbstractNode.RegisterProperties(map);
        }

        /// <summary>
        /// Restarts the system by calling Begin again, which is the same call used during
        /// initialization.
        /// </summary>
        public void Reset()
        {
            if (_particleSystem != null)
            {
                _particleSystem.Begin();
            }
        }
        #endregion

        #region Methods

        /// <summary>
        /// Bounds cover only the emitter's spawn area, a box centred on EmitterPosition that
        /// reaches PositionVariance to each side, and do not cover live particles. The option
        /// argument is not read. For example, position (100, 50) with variance (10, 4) gives X 90,
        /// Y 46, width 20 and height 8, each rounded by MathHelper.Round.
        /// </summary>
        protected override void GetBoundingRect(BoundsCalculateOption option, out MonoRectangle bounds)
        {
            bounds.X = MathHelper.Round(RootLayer.Emitter.EmitterPosition.X - RootLayer.Emitter.PositionVariance.X);
            bounds.Y = MathHelper.Round(RootLayer.Emitter.EmitterPosition.Y - RootLayer.Emitter.PositionVariance.Y);
            bounds.Width = MathHelper.Round(RootLayer.Emitter.PositionVariance.X * 2);
            bounds.Height = MathHelper.Round(RootLayer.Emitter.PositionVariance.Y * 2);
        }
        #endregion

        #region Common

        /// <summary>
        /// The synchronous path runs the base initialization before starting the system.
        /// </summary>
        protected override void OnInitialize()
        {
            base.OnInitialize();
            _particleSystem.Begin();
        }

        /// <summary>
        /// The asynchronous path starts the system before the base initialization task is created,
        /// which is the reverse of the synchronous order.
        /// </summary>
        protected override Task OnInitializeAsync()
        {
            _particleSystem.Begin();
            return base.OnInitializeAsync();
        }

        /// <summary>
        /// The base deinitialization runs first, and then all particles are cleared.
        /// </summary>
        protected override void OnDeinitialize()
        {
            base.OnDeinitialize();
            _particleSystem.Clear();
        }

        #endregion

        #region V2

        public override void Update(GameTime time, Models.TransformModel transformModel, Models.AbstractModel[] customModels)
        {
            // The custom model sits in the slot indexed by TransformModel.IntType. The explicit
            // cast throws if that slot holds a different model type, and an empty slot simply
            // yields null.
            Models.TransformModel positionModel = (Models.TransformModel)customModels[Models.TransformModel.IntType];
            if (positionModel != null)
            {
                // Only refreshed when the model is present; otherwise the previous reference
                // position, or zero, is kept.
                _referencePosition = positionModel.WorldTransform.Position;
            }
            // The base update runs before TransformModel is read below, so the offset uses the
            // world position as it stands after the base update.
            base.Update(time, transformModel, customModels);

            if (BlendPositionModel != null)
            {
                RootLayer.PhysicsEnvironment.BlendPosition = BlendPositionModel.WorldTransform.Position;
            }
            
            if (MagneticPointModel != null)
            {
                RootLayer.PhysicsEnvironment.MagneticPoint = MagneticPointModel.WorldTransform.Position;
            }

            // Offset is the node's world position minus the reference position. For example, a
            // node at (120, 80) with reference (100, 50) gives offset (20, 30).
            MonoVector2D offset;
            offset.X = TransformModel.WorldTransform.Position.X - _referencePosition.X;
            offset.Y = TransformModel.WorldTransform.Position.Y - _referencePosition.Y;

            if (CubicBezierTrajectoryModels != null)
            {
                // Each trajectory point is its model's world position minus the offset, written
                // straight into the physics environment fields through out parameters. With offset
                // (20, 30), a start model at (200, 100) becomes StartPoint (180, 70), so the curve
                // stays fixed in world space while the node moves.
                MonoVector2D.Subtract(
                    ref CubicBezierTrajectoryModels[0].WorldTransform.Position, ref offset,
                    out RootLayer.PhysicsEnvironment.StartPoint);
                MonoVector2D.Subtract(
                    ref CubicBezierTrajectoryModels[1].WorldTransform.Position, ref offset,
                    out RootLayer.PhysicsEnvironment.CPoint1);
                MonoVector2D.Subtract(
                    ref CubicBezierTrajectoryModels[2].WorldTransform.Position, ref offset,
                    out RootLayer.PhysicsEnvironment.CPoint2);
                MonoVector2D.Subtract(
                    ref CubicBezierTrajectoryModels[3].WorldTransform.Position, ref offset,
                    out RootLayer.PhysicsEnvironment.EndPoint);
            }

            // The system is advanced with the offset, the world origin and transform, and the
            // frame time converted to float milliseconds.
            _particleSystem.Update(
                    ref offset,
                    ref TransformModel.WorldTransform.Origin,
                    ref TransformModel.WorldTransform.Transform,
                    (float)time.ElapsedTime.TotalMilliseconds);
        }

        public override void Draw(RenderContext renderContext)
        {
            // Rendering uses the reference position, not the offset that Update passed, together
            // with the node's world transform and world color.
            _particleSystem.Render(
                    ref _referencePosition,
                    ref TransformModel.WorldTransform.Transform,
                    ref TransformModel.WorldColor,
                    renderContext.BatchStateManager);
        }
        #endregion
    }
}

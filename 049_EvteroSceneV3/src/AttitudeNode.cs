/*
 * A container node that moves itself by device tilt, read from the platform inclinometer, and
 * bounces inside a rectangle. Each Update turns the oriented attitude into an acceleration and
 * adds it to a speed that persists between frames. It then damps that speed by friction, advances
 * the node's position and clamps the position to Edge. On contact with a side it reverses the
 * speed and scales it. The new position is written before the base container update runs. Both
 * initialisation paths reset the speed to zero.
 */
using System;
using Evtero;
using Evtero.Utils;
using Evtero.Models;
using Evtero.Device;
using Evtero.Components;

namespace Evtero.Scene.V3
{
    public class AttitudeNode : ContainerNode
    {
        #region Properties
        public static readonly PropertyMap PropertyMap = RegisterProperties(
            new PropertyMap()
            );

        public override PropertyMap GetPropertyMap() => PropertyMap;

        protected static new PropertyMap RegisterProperties(PropertyMap map)
        {
            map.Register<AttitudeNode, Vector2D>("Acceleration",
                (o, v) => { o.Acceleration = v; },
                o => o.Acceleration);

            map.Register<AttitudeNode, Vector2D>("Friction",
                (o, v) => { o.Friction = v; },
                o => o.Friction);

            map.Register<AttitudeNode, float>("Elasticity",
                (o, v) => { o.Elasticity = v; },
                o => o.Elasticity);

            map.Register<AttitudeNode, RectangleF>("Edge",
                (o, v) => { o.Edge = v; },
                o => o.Edge);

            return AbstractNode.RegisterProperties(map);
        }
        #endregion

        #region Ctor
        /// <summary>
        /// Fetched once from game.Platform in the constructor and read on every Update.
        /// </summary>
        private readonly IInclinometer _inclinometer;

        /// <summary>
        /// Allowed range for the position: X to X+Width and Y to Y+Height, with the edges included.
        /// </summary>
        public RectangleF Edge;

        public Vector2D Acceleration;
        /// <summary>
        /// Fraction of speed kept per second on each axis: 1 keeps all of it, 0.5 halves it each
        /// second, 0 stops movement at once.
        /// </summary>
        public Vector2D Friction;

        /// <summary>
        /// Factor applied to the whole speed vector on each side hit, after that axis is reversed.
        /// </summary>
        public float Elasticity;

        public AttitudeNode(Game game, int capacity = 0) : base(game, capacity)
        {
            _inclinometer = game.Platform.Inclinometer;
        }
        #endregion

        #region Init
        protected override void OnInitialize()
        {
            _speed = Vector2D.Zero;
            base.OnInitialize();
        }

        protected override System.Threading.Tasks.Task OnInitializeAsync()
        {
            _speed = Vector2D.Zero;
            return base.OnInitializeAsync();
        }
        #endregion

        #region Update & Draw
        /// <summary>
        /// Carried from frame to frame; only initialisation resets it.
        /// </summary>
        private Vector2D _speed;

        public override void Update(GameTime time, TransformModel transformModel, AbstractModel[] customModels)
        {
            var elapsed = (float)time.ElapsedTime.TotalSeconds;

            var orientedAttitude = _inclinometer.OrientedAttitude;
            // The sine of each tilt axis scales the configured acceleration, e.g. a tilt whose
            // sine is 0.5 with Acceleration.X 100 gives 50 on X.
            var acceleration = new Vector2D(
                MathHelper.Sin(orientedAttitude.X) * this.Acceleration.X,
                MathHelper.Sin(orientedAttitude.Y) * this.Acceleration.Y);
            Vector2D.Multiply(in acceleration, elapsed, out acceleration);
            Vector2D.Add(in _speed, in acceleration, out _speed);

            // Friction is raised to the power elapsed so damping does not depend on frame rate:
            // Friction.X 0.5 over a 0.1 s frame multiplies speed by about 0.933, and ten such
            // frames give 0.5.
            _speed.X *= (float)Math.Pow(this.Friction.X, elapsed);
            _speed.Y *= (float)Math.Pow(this.Friction.Y, elapsed);

            // vel is the candidate new position, not a velocity: speed times elapsed, added to the
            // current position.
            Vector2D.Multiply(in _speed, elapsed, out var vel);
            Vector2D.Add(in vel, in TransformModel.position, out vel);

            // Each side the position crosses clamps it, flips that axis' speed and then scales
            // both axes by Elasticity, so a corner hit applies Elasticity twice.
            if (vel.X < Edge.X)
            {
                vel.X = Edge.X;
                _speed.X = -_speed.X;
                Vector2D.Multiply(in _speed, Elasticity, out _speed);
            }
            if (vel.Y < Edge.Y)
            {
                vel.Y = Edge.Y;
                _speed.Y = -_speed.Y;
                Vector2D.Multiply(in _speed, Elasticity, out _speed);
            }
            if (vel.X > Edge.X + Edge.Width)
            {
                vel.X = Edge.X + Edge.Width;
                _speed.X = -_speed.X;
                Vector2D.Multiply(in _speed, Elasticity, out _speed);
            }
            if (vel.Y > Edge.Y + Edge.Height)
            {
                vel.Y = Edge.Y + Edge.Height;
                _speed.Y = -_speed.Y;
                Vector2D.Multiply(in _speed, Elasticity, out _speed);
            }

            TransformModel.Position = vel;

            // The base update runs only after the clamped position has been written to
            // TransformModel.
            base.Update(time, transformModel, customModels);
        }

        #endregion
    }
}

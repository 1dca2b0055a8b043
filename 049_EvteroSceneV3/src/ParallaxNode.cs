/*
 * Moves the node to follow device tilt. Each update reads the inclinometer attitude and
 * median-filters its X and Y. It then eases toward the filtered value with a cubic Bézier over a
 * four-entry history. Finally it maps the sine of the result into Center plus per-axis offsets,
 * before the base update runs.
 */
using Evtero.Device;
using Evtero.Models;
using Evtero.Utils;

namespace Evtero.Scene.V3
{
    public class ParallaxNode : ContainerNode
    {
        public static readonly Evtero.Components.PropertyMap PropertyMap = RegisterProperties(new Evtero.Components.PropertyMap());

        /// <summary>
        /// Adds the four parallax fields with getter and setter lambdas, then passes the same map
        /// to AbstractNode.RegisterProperties so the base properties land in it too.
        /// </summary>
        protected static Evtero.Components.PropertyMap RegisterProperties(Evtero.Components.PropertyMap map)
        {
            map.Register<ParallaxNode, float>("Sensitivity",
                (o, v) => o.Sensitivity = v,
                o => o.Sensitivity, 0.0f);
            map.Register<ParallaxNode, Vector2D>("Center",
                (o, v) => o.Center = v,
                o => o.Center, default);
            map.Register<ParallaxNode, Vector2D>("MinOffset",
                (o, v) => o.MinOffset = v,
                o => o.MinOffset, default);
            map.Register<ParallaxNode, Vector2D>("MaxOffset",
                (o, v) => o.MaxOffset = v,
                o => o.MaxOffset, default);

            return AbstractNode.RegisterProperties(map);
        }

        public override Evtero.Components.PropertyMap GetPropertyMap()
        {
            return PropertyMap;
        }

        private readonly IInclinometer _inclinometer;
        private readonly MedianFilter _medianFilter;

        /// <summary>
        /// Slot 0 holds the last eased output, slots 1 and 2 hold older filtered samples, and slot
        /// 3 holds the newest; all start at default.
        /// </summary>
        private readonly Vector2D[] _currentValues = new Vector2D[4];

        public float Sensitivity;
        public Vector2D Center;
        public Vector2D MinOffset;
        public Vector2D MaxOffset;

        public ParallaxNode(Game game, int filterWindowSize, int capacity = 0) : base(game, capacity)
        {
            Sensitivity = 1.0f;
            _inclinometer = game.Platform.Inclinometer;
            _medianFilter = new MedianFilter(filterWindowSize, 30);
        }

        public override void Update(GameTime time, TransformModel transformModel, AbstractModel[] customModels)
        {
            Vector3D attitude = _inclinometer.OrientedAttitude;
            _medianFilter.AddValue(new Vector2D(attitude.X, attitude.Y));
            // The position changes only on frames where the filter yields a value, which is
            // written straight into slot 3.
            if (_medianFilter.GetValue(out _currentValues[3]))
            {
                ref Vector2D c0 = ref _currentValues[0];
                ref Vector2D c1 = ref _currentValues[1];
                ref Vector2D c2 = ref _currentValues[2];
                ref Vector2D c3 = ref _currentValues[3];
                // The curve parameter is Sensitivity times elapsed seconds, so sensitivity 1.0
                // over 0.016 s gives t of 0.016; the output overwrites slot 0, which becomes the
                // next curve's start.
                Vector2D.CubicBezierInterpolation(ref c0, ref c1, ref c2, ref c3,
                    (float)(Sensitivity * time.ElapsedTime.TotalSeconds), out _currentValues[0]);
                // Shifts the history so the next frame uses the two latest samples as control
                // points.
                _currentValues[1] = _currentValues[2];
                _currentValues[2] = _currentValues[3];

                float px = MathHelper.Sin(_currentValues[0].X);
                float py = MathHelper.Sin(_currentValues[0].Y);
                // Negative sines scale by MinOffset and others by MaxOffset; for example, Center.X
                // 100, sine 0.5 and MaxOffset.X 40 give X 120.
                px *= px < 0.0f ? MinOffset.X : MaxOffset.X;
                py *= py < 0.0f ? MinOffset.Y : MaxOffset.Y;
                // Writes the node's own TransformModel, not the transformModel argument, before
                // base.Update runs.
                TransformModel.Position = new Vector2D(Center.X + px, Center.Y + py);
            }

            base.Update(time, transformModel, customModels);
        }
    }
}

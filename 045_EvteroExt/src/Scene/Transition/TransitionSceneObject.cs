/*
 * Builds a full circular shade out of four quarter objects that share one origin, size, angle step
 * and circle centre, and keeps their radius in step with its own. The quarters are created only in
 * OnInitialize. Any radius set before that is stored and then passed to each quarter as it is
 * built. After that point, every set is forwarded to every quarter in the list.
 */
using Evtero.Content;
using Evtero.Scene;
using System.Collections.Generic;
using Evtero.Scene.V2;

namespace Evtero.Ext.Scene.Transition
{
    public class TransitionSceneObject : SceneObject
    {
        private readonly float _angleStepRad;
        private readonly Vector2D _origin;
        private readonly Vector2D _circlePosition;
        private readonly Size _shadeSize;
        private readonly List<AbstractQuarterShadeObject> _quarters;

        private float _circleRadius;

        /// <summary>
        /// Before initialization the quarter list is empty, so setting the radius only stores it.
        /// </summary>
        public float CircleRadius
        {
            get => _circleRadius;
            set
            {
                _circleRadius = value;
                foreach (var quarter in _quarters)
                    quarter.CircleRadius = _circleRadius;
            }
        }

        public TransitionSceneObject(Game game, IContentManager manager, Vector2D origin, Size shadeSize, float initCircleRadius, float angleStepRad, Vector2D? circlePosition = null) : base(game, manager)
        {
            _origin = origin;
            var shadeBounds = new RectangleF(origin.X, origin.Y, shadeSize.Width, shadeSize.Height);
            // Defaults the circle centre to the middle of the shade: origin (0,0) and size 800×600
            // give (400,300).
            _circlePosition = circlePosition ?? new Vector2D(shadeBounds.X + shadeBounds.Width / 2, shadeBounds.Y + shadeBounds.Height / 2);
            _shadeSize = shadeSize;
            _circleRadius = initCircleRadius;
            _angleStepRad = angleStepRad;
            _quarters = new List<AbstractQuarterShadeObject>();
        }

        protected override void OnInitialize()
        {
            base.OnInitialize();
            // The quarters are created here and not in the constructor, so each initialization
            // adds another four.
            _quarters.Add(new DownLeftQuarterShadeObject(Game, ContentManager, _origin, _shadeSize, CircleRadius, _angleStepRad, _circlePosition));
            _quarters.Add(new UpLeftQuarterShadeObject(Game, ContentManager, _origin, _shadeSize, CircleRadius, _angleStepRad, _circlePosition));
            _quarters.Add(new DownRightQuarterShadeObject(Game, ContentManager, _origin, _shadeSize, CircleRadius, _angleStepRad, _circlePosition));
            _quarters.Add(new UpRightQuarterShadeObject(Game, ContentManager, _origin, _shadeSize, CircleRadius, _angleStepRad, _circlePosition));
            // Each quarter builds its geometry from the absolute origin and circle centre, so its
            // own position is set to zero after it is added as a child.
            foreach (var quarter in _quarters)
            {
                AddChild(quarter);
                quarter.Model.Position = new Vector2D(0, 0);
            }
        }
    }
}

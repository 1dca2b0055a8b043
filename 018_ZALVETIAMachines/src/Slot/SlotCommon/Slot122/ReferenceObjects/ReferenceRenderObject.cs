/*
 * Animates and draws a list of scene objects, each moving along a cubic Bezier curve from a start
 * to an end position and optionally scaling between two scales. ReferenceComplexSceneObject holds
 * each object's path, scales and durations together with its actions. The render node builds those
 * actions lazily on the first draw, then on every draw steps them by the frame's elapsed
 * milliseconds, writes the results into the object's transform and draws it. The move action
 * derives an extra control point by reflecting the start across the middle position, and the scale
 * action interpolates linearly.
 */
using System;
using Evtero;
using Evtero.Actions;
using Evtero.Actions.Interval;
using Evtero.Components;
using Evtero.Ext;
using Evtero.Ext.Actions;
using Evtero.Graphics;
using Evtero.Scene.V3;
using ReelsEngine.V2ToV3Migration;
using System.Collections.Generic;
using System.Linq;

namespace ZALVETIA.Machines.Slot.SlotCommon.Slot122.ReferenceObjects
{
    /// <summary>
    /// Per-object animation record; MoveAction stays null until the first draw, and that null is
    /// what triggers BuildActions.
    /// </summary>
    internal class ReferenceComplexSceneObject
    {
        public GameComponent SceneObject;
        public Vector2D StartPosition;
        public Vector2D MiddlePosition;
        public Vector2D EndPosition;
        public float MoveDuration;
        public ReferenceBezierMoveAction MoveAction;
        public ReferenceScaleAction ScaleAction;
        public Vector2D StartScale;
        public Vector2D EndScale;
        public float ScaleDuration;
    }
    
    internal class ReferenceScaleAction : InterpolateIntervalAction<Vector2D>
    {
        public ReferenceScaleAction(Vector2D start, Vector2D end, float duration)
        {
            StartValue = start;
            EndValue = end;
            // Unlike the move action, the duration is kept as a float without truncation.
            DurationInMilliseconds = duration;
        }

        protected override bool Update(float elapsedtime, float lastupdatetime)
        {
            return base.Update(elapsedtime, lastupdatetime);
        }
    }
    
    internal class ReferenceBezierMoveAction : AnimatePropertyAction<Vector2D>
    {
        /// <summary>
        /// Latest elapsed time passed to Update; GetNewValue reads it to compute the curve
        /// parameter.
        /// </summary>
        private float _elapsed;
        protected readonly Vector2D[] _points;
        /// <summary>
        /// Reflection of the first point across the second, computed once in the constructor.
        /// </summary>
        private readonly Vector2D _secondPoint;
        
        public Vector2D Value { get; protected set; }

        public ReferenceBezierMoveAction(float duration, params Vector2D[] points)
        {
            // The cast truncates a fractional duration, e.g. 250.7 becomes 250.
            DurationInMilliseconds = (int)duration;
            _points = points;
            _secondPoint = CalculateSecondPoint(_points);
        }

        /// <summary>
        /// Both branches on each axis give 2 * p1 - p0: for p0 = (0, 0) and p1 = (10, 20) the
        /// result is (20, 40). At least two points are needed.
        /// </summary>
        private Vector2D CalculateSecondPoint(Vector2D[] ponts)
        {
            var result = new Vector2D();

            if (_points[0].X > _points[1].X)
            {
                result.X = _points[1].X - (_points[0].X - _points[1].X);
            }
            else
            {
                result.X = _points[1].X + (_points[1].X - _points[0].X);
            }

            if (_points[0].Y > _points[1].Y)
            {
                result.Y = _points[1].Y - (_points[0].Y - _points[1].Y);
            }
            else
            {
                result.Y = _points[1].Y + (_points[1].Y - _points[0].Y);
            }

            return result;
        }

        /// <summary>
        /// StartValue and EndValue are the first and last points, and Value is set to the start
        /// before the base begins, so a read right after Begin sees the start position.
        /// </summary>
        public override void Begin()
        {
            StartValue = _points.First();
            EndValue = _points.Last();
            SetValue(StartValue);
            base.Begin();
        }

        protected override bool Update(float elapsedtime, float lastupdatetime)
        {
            _elapsed = elapsedtime;

            // At or past the duration, End is called before the base update runs for this step.
            if (elapsedtime >= DurationInMilliseconds)
            {
                End();
            }

            return base.Update(elapsedtime, lastupdatetime);
        }

        protected override void SetValue(Vector2D value)
        {
            Value = value;
        }

        /// <summary>
        /// Returns 0 for equal vectors and -1 otherwise, never 1, so it separates only equal from
        /// unequal.
        /// </summary>
        protected override int Compare(Vector2D v1, Vector2D v2)
        {
            return v1.Equals(v2) ? 0 : -1;
        }

        /// <summary>
        /// t is elapsed over duration, e.g. 500 of 1000 ms gives 0.5. The control points are the
        /// first point, the reflected point, the middle point and the last point, so three points
        /// are required.
        /// </summary>
        protected override Vector2D GetNewValue(float elapsedtime)
        {
            return BezierInterpolations.Cubic.CalculateBezierPoint(_elapsed / DurationInMilliseconds, 
                _points[0], _secondPoint, _points[1], _points[2]);
        }
    }

    internal class Slot122ReferenceRenderObjectWithScaleAndBezierMoving : ControlNode
    {
        public List<ReferenceComplexSceneObject> RenderedObjects { get; private set; }

        public Slot122ReferenceRenderObjectWithScaleAndBezierMoving(Game game)
            : base(game, 0)
        {
            RenderedObjects = new List<ReferenceComplexSceneObject>();
        }

        public override void Draw(RenderContext renderContext)
        {
            base.Draw(renderContext);

            // With nothing to animate, only the base draw runs.
            if (RenderedObjects.Count == 0)
            {
                return;
            }

            var interruptBatch = false;

            foreach (var referenceSceneObject in RenderedObjects)
            {
                var sceneObject = referenceSceneObject.SceneObject;

                // A record without a scene object is skipped and never gets its actions built.
                if (sceneObject == null)
                {
                    continue;
                }

                var transformModel = sceneObject.GetTransformModel();

                // MoveAction doubles as the built flag, so actions are created and started once,
                // on the first draw.
                if (referenceSceneObject.MoveAction == null)
                {
                    BuildActions(referenceSceneObject);
                    referenceSceneObject.MoveAction.Begin();
                    // The position written here, and the offset added to it below, are replaced by
                    // the move action's value later in the same draw; the lasting effect of this
                    // block is the start scale.
                    transformModel.Position = referenceSceneObject.StartPosition;

                    if (referenceSceneObject.ScaleDuration != 0)
                    {
                        referenceSceneObject.ScaleAction.Begin();

                        // First() throws InvalidOperationException when the object holds no
                        // VideoSpriteNode, so a scaled object must contain one.
                        var startPosition = sceneObject.FindByType<VideoSpriteNode>().First().TransformModel.Position;

                        // The offset grows as the scale shrinks: a sprite at (-100, -50) with
                        // start scale 0.6 gives (40, 20), and at scale 1 the offset is zero.
                        var animatedSceneObjectOffsetAfterScale = new Vector2D(Math.Abs(startPosition.X) * (1 - referenceSceneObject.StartScale.X), Math.Abs(startPosition.Y) * (1 - referenceSceneObject.StartScale.Y));
  
                        transformModel.Position += animatedSceneObjectOffsetAfterScale;

                        transformModel.Scale = referenceSceneObject.StartScale;
                    }
                }

                referenceSceneObject.MoveAction.Step((float)Game.GameTime.ElapsedTime.TotalMilliseconds);

                // The position is rebuilt from the curve on each draw, so offsets from earlier
                // draws do not accumulate.
                transformModel.Position = referenceSceneObject.MoveAction.Value;

                // Scale and its offset are applied only while the scale action is unfinished;
                // afterwards the transform keeps the last scale and gets no offset.
                if (referenceSceneObject.ScaleDuration != 0 && !referenceSceneObject.ScaleAction.IsDone)
                {
                    // The sprite position is read before stepping, and the offset uses its
                    // absolute value, so the sign of the sprite's placement does not flip the
                    // offset.
                    var startPosition = sceneObject.FindByType<VideoSpriteNode>().First().TransformModel.Position;

                    referenceSceneObject.ScaleAction.Step((float)Game.GameTime.ElapsedTime.TotalMilliseconds);

                    var currentScaleValue = referenceSceneObject.ScaleAction.Value;

                    transformModel.Scale = currentScaleValue;

                    var animatedSceneObjectOffsetAfterScale = new Vector2D(Math.Abs(startPosition.X) * (1 - currentScaleValue.X),
                        Math.Abs(startPosition.Y) * (1 - currentScaleValue.Y));

                    transformModel.Position += animatedSceneObjectOffsetAfterScale;
                }
                
                // An abstract node gets an update with this node's transform before it draws.
                if (sceneObject is AbstractNode)
                {
                    (sceneObject as AbstractNode).Update(Game.GameTime, TransformModel);
                }
                
                sceneObject.Draw(renderContext);
                interruptBatch |= sceneObject.IsInterruptBatch;
            }
        }
        
        /// <summary>
        /// A scale action is built only for a positive ScaleDuration; the move action always gets
        /// start, middle and end in that order.
        /// </summary>
        private void BuildActions(ReferenceComplexSceneObject referenceSceneObject)
        {
            if (referenceSceneObject.ScaleDuration > 0)
            {
                referenceSceneObject.ScaleAction =
                    (ReferenceScaleAction) new ReferenceScaleAction(referenceSceneObject.StartScale,
                            referenceSceneObject.EndScale, referenceSceneObject.ScaleDuration)
                        .WithInterpolateFunction(Vector2D.LinearInterpolation);
            }

            referenceSceneObject.MoveAction = new ReferenceBezierMoveAction(referenceSceneObject.MoveDuration, 
                referenceSceneObject.StartPosition,
                referenceSceneObject.MiddlePosition,
                referenceSceneObject.EndPosition);
        }
    }
}

/*
 * Draws a list of flying objects, each moving in a straight line from a start to an end position.
 * On an object's first draw, a linear move action is built from its start, end and duration,
 * started and stored on the object. Every later draw steps that action by the frame's elapsed
 * time, copies the new position and the fixed angle onto the node, updates the node against this
 * node's transform and draws it. Null entries and entries whose SceneObject is not a ControlNode
 * are skipped.
 */
using System.Collections.Generic;
using Evtero;
using Evtero.Actions.Interval;
using Evtero.Components;
using Evtero.Graphics;
using Evtero.Models;
using Evtero.Scene.V3;

using ZALVETIA.Machines.Minigame.MiniGame122;
using ZALVETIA.Machines.Shared.Slot.Common.ReferenceObjects;

namespace ZALVETIA.Machines.Slot.Slot.Slot178.Animation.Reference
{
    internal class Slot178MovableReferenceRenderObject: MovableReferenceRenderNode, IReference178FlyingObjectConteiner
    {
        /// <summary>
        /// Filled by callers. Objects stay in the list after their move ends, since nothing here
        /// removes them.
        /// </summary>
        public List<Slot178ReferenceFlyingObject> RenderedObjectsWithAngle { get; }

        public Slot178MovableReferenceRenderObject(Evtero.Game game)
            : base(game)
        {
            RenderedObjectsWithAngle = new List<Slot178ReferenceFlyingObject>();
        }

        public override void Draw(RenderContext renderContext)
        {
            if (RenderedObjectsWithAngle.Count == 0)
            {
                return;
            }
            foreach (var reference178FlyingObject in RenderedObjectsWithAngle)
            {
                if (reference178FlyingObject?.SceneObject is ControlNode cobject && cobject != null)
                {
                    // A null MoveAction marks an object that has not started yet. An object handed
                    // in with an action already set keeps that action and is only stepped.
                    if (reference178FlyingObject.MoveAction == null)
                    {
                        reference178FlyingObject.MoveAction = BuildMoveAction(reference178FlyingObject);
                        reference178FlyingObject.MoveAction.Begin();
                        cobject.TransformModel.Position = reference178FlyingObject.StartPosition;
                        cobject.TransformModel.Angle = reference178FlyingObject.Angle;
                    }

                    // Example: at 60 frames per second each step adds about 16.7 ms, so a 500 ms
                    // duration is used up after about 30 frames.
                    reference178FlyingObject.MoveAction.Step((float) Game.GameTime.ElapsedTime.TotalMilliseconds);
                    cobject.TransformModel.Position = reference178FlyingObject.MoveAction.Value;
                    cobject.TransformModel.Angle = reference178FlyingObject.Angle;
                    cobject.Update(Game.GameTime, TransformModel);
                    cobject.Draw(renderContext);
                }
            }
        }

        private MovePositionAction BuildMoveAction(ReferenceSceneObject referenceSceneObject)
        {
            // The int cast drops fractions of a millisecond, so a duration of 499.9 becomes 499.
            var action = new MovePositionAction(referenceSceneObject.StartPosition, referenceSceneObject.EndPosition)
            {
                DurationInMilliseconds = (int) referenceSceneObject.Duration
            };
            return (MovePositionAction) action.WithInterpolateFunction(Vector2D.LinearInterpolation);
        }
    }
}

/*
 * Runs the same per-frame flying object animation as the ControlNode version, but for SceneObject
 * nodes, and is marked obsolete in favour of that version. Each object gets a linear move action
 * on its first draw. After that it is stepped by frame time, positioned, angled, updated and drawn
 * in turn. Null entries and entries that are not a SceneObject are skipped.
 */
using System.Collections.Generic;
using Evtero;
using Evtero.Actions.Interval;
using Evtero.Components;
using Evtero.Graphics;
using Evtero.Scene.V2;

using ZALVETIA.Machines.Minigame.MiniGame122;
using ZALVETIA.Machines.Shared.Slot.Common.ReferenceObjects;

namespace ZALVETIA.Machines.Slot.Slot.Slot178.Animation.Reference
{
    [System.Obsolete("Old version please use V3 "+ nameof(Slot178MovableReferenceRenderObject))]
    internal class Slot178MovableReferenceRenderObjectV2: MovableReferenceRenderObject, IReference178FlyingObjectConteiner
    {
        /// <summary>
        /// Filled by callers. Finished objects are not removed here, and the list must not change
        /// while Draw iterates it with foreach.
        /// </summary>
        public List<Slot178ReferenceFlyingObject> RenderedObjectsWithAngle { get; }

        public Slot178MovableReferenceRenderObjectV2(Evtero.Game game)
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
                if (reference178FlyingObject?.SceneObject is SceneObject sceneObject && sceneObject != null)
                {
                    // A missing action means the object has not started. Its action is built and
                    // begun, and its node is placed at the start position with its angle.
                    if (reference178FlyingObject.MoveAction == null)
                    {
                        reference178FlyingObject.MoveAction = BuildMoveAction(reference178FlyingObject);
                        reference178FlyingObject.MoveAction.Begin();
                        sceneObject.TransformModel.Position = reference178FlyingObject.StartPosition;
                        sceneObject.TransformModel.Angle = reference178FlyingObject.Angle;
                    }

                    // Example: with a 16 ms frame, a 320 ms move reaches its full duration after
                    // 20 draws.
                    reference178FlyingObject.MoveAction.Step((float) Game.GameTime.ElapsedTime.TotalMilliseconds);
                    sceneObject.TransformModel.Position = reference178FlyingObject.MoveAction.Value;
                    sceneObject.TransformModel.Angle = reference178FlyingObject.Angle;
                    // Unlike the ControlNode version, the update also passes this object's color
                    // correction model along with its transform.
                    sceneObject.Update(Game.GameTime, TransformModel, ColorCorrectionModel);
                    sceneObject.Draw(renderContext);
                }
            }
        }

        private MovePositionAction BuildMoveAction(ReferenceSceneObject referenceSceneObject)
        {
            // The int cast drops fractions of a millisecond, for example 250.7 becomes 250.
            var action = new MovePositionAction(referenceSceneObject.StartPosition, referenceSceneObject.EndPosition)
            {
                DurationInMilliseconds = (int) referenceSceneObject.Duration
            };
            return (MovePositionAction) action.WithInterpolateFunction(Vector2D.LinearInterpolation);
        }
    }
}

/*
 * Popup that shows a multiplier label. When its default animation ends, it flies a child object
 * toward a given world point while shrinking it and playing the hide animation in parallel. The
 * constructor finds the text and fly objects by name, converts the target into the fly object's
 * local space and wires the animation Done handlers. Finished is raised when the hide animation
 * completes, and callers wait on that event.
 */
using System;
using ZALVETIA.Machines.Slot.Components.PopupsComponents;
using ContentSystem.Scenes;
using Evtero;
using Evtero.Actions;
using Evtero.Actions.Interval;
using Evtero.Ext;
using Evtero.Scene.V2;
using ReelsEngine;
using ReelsEngine.V2ToV3Migration;
using Slots.Common.Machines;
using Slots.Common.Utils;
using Slots.Common.Utils.AnimatePropertyActions;

namespace ZALVETIA.Machines.Slot.Slot.Slot146
{
    internal class Slot146MultiplierPopup : BaseSlotPopup
    {
        private const string MultiplierText = "multiplier";
        private const string MultiplierFly = "mult_fly";

        public Slot146MultiplierPopup(Game game, IResourceFactory resourceFactory, string scenePath, string multiplierText, Vector2D targetPosition, ActionLauncher launcher, SceneVersion sceneVersion) : base(game, resourceFactory, scenePath, sceneVersion)
        {
            var multiplierTextObject = SceneObject.BfSearch<BitmapTextSceneObject>(MultiplierText);
            var multiplierFlyObject = SceneObject.BfSearch<SceneObject>(MultiplierFly);
            multiplierTextObject.TextRenderer.Text = multiplierText;

            // Converted once, at construction, so a target point that moves afterwards is not
            // followed.
            var targetLocalPosition = multiplierFlyObject.CalculateWorldToLocal(targetPosition);

            // The hide animation's length times the shrink and the move, so all three end
            // together.
            var animDuration = SceneObject.GetAnimation("hide").DurationInMilliseconds;
            // Scale runs from the object's current scale to zero.
            var scaleAction = new InterpolateIntervalAction<Vector2D>().WithParameters(animDuration, multiplierFlyObject.TransformModel.Scale, Vector2D.Zero, Vector2D.LinearInterpolation);
            scaleAction.ValueChange += v => multiplierFlyObject.TransformModel.Scale = v;
            // One parallel group posts the hide state event, shrinks the fly object and moves it
            // to the target, all launched on the caller's launcher.
            SceneObject.GetAnimation("default").Done += () => launcher.StartActionAsync(
                new ParallelInterval(
                    new FuncIntervalAction(() => SceneObject.PostStateMachineEvent("hide")),
                    scaleAction,
                    new MoveToPositionAction(multiplierFlyObject, targetLocalPosition, animDuration)
                        .WithInterpolateFunction(Vector2D.LinearInterpolation))
            );
            // Finished is read when the hide animation is done, so a handler added after
            // construction is still called.
            SceneObject.GetAnimation("hide").Done += () => Finished?.Invoke();

        }

        public event Action Finished;
    }
}

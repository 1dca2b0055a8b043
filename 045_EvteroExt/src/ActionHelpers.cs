/*
 * Extension helpers that start animated actions on scene objects, either without waiting or as
 * tasks that complete when the action raises Done. Each run wraps the action in an ActionActivator
 * driven by the object's FramePulse and keeps it in a static set until Done. Circle transitions
 * take two steps: PrepareCircleTransition adds a shade above everything under an object, then
 * CircleTransition shows it, animates its radius and can dispose it. The move, scale, rotate and
 * digit-count helpers each build one action and hand it to StartAction or StartActionAsync. The V3
 * node overloads forward to ActionExtensions.
 */
using Evtero.Actions;
using Evtero.Ext.Actions;
using Evtero.Scene;
using Evtero.Ext.Scene.Transition;

using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Evtero.Actions.Interval;
using Evtero.Scene.V2;
using Evtero.Scene.V2.Widgets;
using Evtero.Components;
using Evtero.Utils;
using Core.Utils;

namespace Evtero.Ext
{
    public static class ActionHelpers
    {
        /// <summary>
        /// Shared by every helper here: an activator is added just before it starts and removed
        /// when its action raises Done, so each activator stays referenced for as long as its
        /// action runs.
        /// </summary>
        private static readonly HashSet<ActionActivator> ActionActivators = new HashSet<ActionActivator>();

        /// <summary>
        /// Builds a transition at the local origin with the given shade size, then moves its model
        /// to position. It stays hidden unless visibleAtStart is set, and is meant to be passed to
        /// CircleTransition next.
        /// </summary>
        public static TransitionSceneObject PrepareCircleTransition(this SceneObject sceneObject, Vector2D position, Size shadeSize, float startRadius, Vector2D? circlePosition = null, bool visibleAtStart = false)
        {
            var transition = new TransitionSceneObject(sceneObject.Game, sceneObject.ContentManager, new Vector2D(0, 0), shadeSize, startRadius, MathHelper.ToRadians(2), circlePosition);
            sceneObject.AddChild(transition);
            // A hidden transition becomes visible only when the first step of CircleTransition
            // runs, so it does not flash before the animation begins.
            transition.Visible = visibleAtStart;
            transition.Model.Position = position;
            // Puts the transition above every object under sceneObject. Max throws on an empty sequence,
            // which the shown code can only rule out if FindByType also yields sceneObject itself.
            transition.DrawOrder = sceneObject.FindByType<SceneObject>().Select(o => o.DrawOrder).Max() + 1;
            return transition;
        }

        /// <summary>
        /// Runs up to three steps in series: make visible, animate CircleRadius from its current
        /// value to endRadius over duration, and, when isNeedRemove is set, remove the transition
        /// from its parent with Dispose mode. The task completes when the whole series raises Done.
        /// </summary>
        public static Task CircleTransition(this TransitionSceneObject transition, float endRadius, float duration, bool isNeedRemove = true)
        {
            var actions = new List<AbstractIntervalAction>
            {
                new FuncIntervalAction(
                        () =>
                        {
                            transition.Visible = true;
                        }, true),
                new AnimateTransitionAction(transition, transition.CircleRadius, endRadius, duration)
            };

            if (isNeedRemove)
                actions.Add(new FuncIntervalAction(
                        () =>
                        {
                            transition.SceneParent.RemoveChild(transition, ComponentRemoveMode.Dispose);
                            transition = null;
                        }, false));

            return transition.StartActionAsync(new SeriesAction(actions));
        }

        /// <summary>
        /// Covers the current projection with a circle transition whose radius is half the
        /// projection's diagonal. Fading out grows the circle from 0, starts visible and disposes
        /// it at the end, so the returned object has already been removed. Fading in shrinks the
        /// circle to 0 and keeps it on the scene.
        /// </summary>
        public static async Task<TransitionSceneObject> CenterScreenTransition(this SceneObject sceneObject, float duration, bool isFadeOut)
        {
            Rectangle coords = default(Rectangle);
            // The marshalled lambda writes coords, which the following lines read as the screen
            // rectangle.
            sceneObject.Game.Marshal(() => coords = RectangleF.ToRectangle(sceneObject.Game.GetCurrentProjection()));

            Vector2D position = new Vector2D(coords.X, coords.Y);
            Size size = new Size(coords.Width, coords.Height);

            float startRadius = 0;
            float endRadius = 0;

            // For a 1920x1080 projection: sqrt(1920² + 1080²) ≈ 2202.9, so the radius is about
            // 1101.5.
            var radius = (float)Math.Sqrt(Math.Pow(coords.Width, 2) + Math.Pow(coords.Height, 2)) * 0.5f;

            if (isFadeOut)
                endRadius = radius;
            else
                startRadius = radius;

            // The transition is added to the parent, so it is a sibling of sceneObject and is
            // drawn above everything under that parent.
            var transition = (sceneObject.SceneParent.PrepareCircleTransition(position, size, startRadius, visibleAtStart: isFadeOut));
            // isFadeOut doubles as isNeedRemove, which is why only the fade-out transition is
            // disposed.
            await transition.CircleTransition(endRadius, duration, isFadeOut);

            return transition;
        }

        /// <summary>
        /// Starts a wheel rotation with acceleration, steady and braking phases, returning at once.
        /// The four callbacks are handed to RotateWheelAction for it to invoke; RotateAsync is the
        /// awaitable form.
        /// </summary>
        public static void Rotate(this SceneObject sceneObject, float accelerationTime, float rotationTime, float brakingTime, float rotationSpeed, float endAngle, bool useBlur = false,
            Action<SceneObject> onStartAccelerating = null,
            Action<SceneObject> onFullyAccelerated = null,
            Action<SceneObject> onStartBraking = null,
            Action<SceneObject> onFullyStopped = null)
        {
            var action = new RotateWheelAction(sceneObject, accelerationTime, rotationTime, brakingTime, rotationSpeed, endAngle, useBlur, onStartAccelerating, onFullyAccelerated, onStartBraking, onFullyStopped);
            sceneObject.StartAction(action);
        }

        public static Task RotateAsync(this SceneObject sceneObject, float accelerationTime, float rotationTime, float brakingTime, float rotationSpeed, float endAngle, bool useBlur = false,
            Action<SceneObject> onStartAccelerating = null,
            Action<SceneObject> onFullyAccelerated = null,
            Action<SceneObject> onStartBraking = null,
            Action<SceneObject> onFullyStopped = null)
        {
            var action = new RotateWheelAction(sceneObject, accelerationTime, rotationTime, brakingTime, rotationSpeed, endAngle, useBlur, onStartAccelerating, onFullyAccelerated, onStartBraking, onFullyStopped);
            return sceneObject.StartActionAsync(action);
        }

        /// <summary>
        /// Sets the angle in degrees so the object faces from → to. The Y difference is negated to
        /// turn screen Y-down into math Y-up, and the result is negated back. For example, from
        /// (0,0) to (10,-10) gives direction (10,10), atan(1) = π/4 and an angle of -45.
        /// </summary>
        public static void Rotate(this SceneObject sceneObject, Vector2D from, Vector2D to)
        {
            var direction = new Vector2D(to.X - from.X, -(to.Y - from.Y));
            // When from and to share the same X this divides by zero, and Atan gives plus or minus
            // pi/2; when they are the same point the angle is 0.
            var angle = direction.X == 0 && direction.Y == 0 ? 0 : Math.Atan(direction.Y / direction.X);
            // Atan covers only -π/2 to π/2, so adding π moves the angle into the left half when X
            // is negative. For example, to (-10,0) gives atan(-0) = -0, then π, then an angle of
            // -180.
            var formatAngle = direction.X >= 0 ? angle : Math.PI + angle;

            sceneObject.Model.Angle = -Convert.ToSingle(180 * formatAngle / Math.PI);
        }

        /// <summary>
        /// Counts every TextRendererSceneObject found under sceneObject toward to. The start value
        /// is read from the first label when the action begins.
        /// </summary>
        public static void AnimateDigitValue(this SceneObject sceneObject, long to, float duration)
        {
            sceneObject.StartAction(GetAnimateTextLabelDigitAction(sceneObject, to, duration));
        }

        public static Task AnimateDigitValueAsync(this SceneObject sceneObject, long to, float duration)
        {
            return sceneObject.StartActionAsync(GetAnimateTextLabelDigitAction(sceneObject, to, duration));
        }

        /// <summary>
        /// The lookup happens when the action is built, so labels added later are not updated.
        /// </summary>
        private static AbstractAction GetAnimateTextLabelDigitAction(this SceneObject sceneObject, long to, float duration)
        {
            var sceneObjects = sceneObject.FindByType<TextRendererSceneObject>();
            var action = new AnimateTextLabelLongValueAction(sceneObjects, to, duration);
            return action;
        }

        public static void Move(this SceneObject sceneObject, SceneObject to, int duration = 00, SceneObject from = null)
        {
            sceneObject.StartAction(GetMoveAction(sceneObject, to, duration, from));
        }

        public static Task MoveAsync(this SceneObject sceneObject, SceneObject to, int duration = 00, SceneObject from = null)
        {
            return sceneObject.StartActionAsync(GetMoveAction(sceneObject, to, duration, from));
        }

        /// <summary>
        /// At Begin the object jumps to from's position (its own when from is null), then moves
        /// linearly toward to over duration. With f = 0.5 the interpolation gives the midpoint a +
        /// (b − a) / 2.
        /// </summary>
        public static AbstractIntervalAction GetMoveAction(this SceneObject sceneObject, SceneObject to, int duration = 00, SceneObject from = null)
        {
            return new MoveFromToObjectAction(sceneObject, from ?? sceneObject, to).WithInterpolateFunction((a, b, f) => a + ((b - a) * f)).WithDuration(duration);
        }

        public static void ScaleTo(this SceneObject sceneObject, Vector2D to, int duration = 0)
        {
            sceneObject.StartAction(GetScaleAction(sceneObject, to, duration));
        }

        public static Task ScaleToAsync(this SceneObject sceneObject, Vector2D to, int duration = 0)
        {
            return sceneObject.StartActionAsync(GetScaleAction(sceneObject, to, duration));
        }

        /// <summary>
        /// The start value is the scale at the time this method is called, not when the action
        /// begins. A scale action queued in a series after another scale change therefore starts
        /// from the older value.
        /// </summary>
        public static AbstractIntervalAction GetScaleAction(this SceneObject sceneObject, Vector2D to, int duration = 0)
        {
            var scaleAction = new InterpolateIntervalAction<Vector2D>();
            // Each interpolated value is written straight to the model's scale.
            scaleAction.ValueChange += scale =>
            {
                sceneObject.Model.Scale = scale;
            };
            return scaleAction.WithValues(sceneObject.Model.Scale, to).WithInterpolateFunction((a, b, f) => a + ((b - a) * f)).WithDuration(duration);
        }

        /// <summary>
        /// The float duration is truncated to int, so 16.9 waits 16. The wait is timed on the
        /// object's own frame pulse.
        /// </summary>
        public static Task WaitAsync(this SceneObject sceneObject, float duration)
        {
            return GameTimer.Wait((int)duration, pulse: sceneObject.FramePulse);
        }

        /// <summary>
        /// Animates from the bar's value at the time of the call to to.
        /// </summary>
        public static void AnimateValue(this ProgressBar progressBar, float to, float duration)
        {
            progressBar.StartAction(GetAnimateProgressBarValueAction(progressBar, to, duration));
        }

        private static AbstractAction GetAnimateProgressBarValueAction(this ProgressBar progressBar, float to, float duration)
        {
            var action = new AnimateProgressBarValueAction(progressBar, to, duration);
            return action;
        }

        /// <summary>
        /// Returns without waiting. The Done handler stops the activator, drops it from the set and
        /// unsubscribes itself; it is declared null first so the lambda can refer to itself.
        /// Because it subscribes before Start, a Done raised during Start is still caught.
        /// </summary>
        public static void StartAction(this SceneObject sceneObject, AbstractAction abstractAction)
        {
            var activator = new ActionActivator(sceneObject.FramePulse, abstractAction);
            ActionActivators.Add(activator);

            Action onDone = null;
            onDone = () =>
            {
                activator.Stop();
                ActionActivators.Remove(activator);
                abstractAction.Done -= onDone;
            };
            abstractAction.Done += onDone;

            activator.Start();
        }

        /// <summary>
        /// Wraps the actions in a SeriesAction, so they run one after another and the task
        /// completes when the last one is done.
        /// </summary>
        public static Task StartSequenceAsync(this SceneObject sceneObject, params AbstractIntervalAction[] actions)
        {
            return sceneObject.StartActionAsync(new SeriesAction(actions));
        }

        /// <summary>
        /// The V3 forms the UI and slot parts call through this class: one text node counting up to a value, a progress
        /// bar node moving between two values, and an action run on a node's frame pulse.
        /// </summary>
        public static AbstractIntervalAction GetAnimateTextLabelDigitAction(Evtero.Scene.V3.TextRendererNode label, long to, int duration)
        {
            return new AnimateTextLabelLongValueActionV3(new[] { label }, to, duration);
        }

        /// <summary>
        /// The explicit from is passed on; the bar's current value is not read here.
        /// </summary>
        public static AbstractAction GetAnimateProgressBarValueAction(Evtero.Scene.V3.Widgets.ProgressBarNode bar, float from, float to, int duration)
        {
            return ActionExtensions.GetAnimateProgressBarValueAction(bar, from, to, duration);
        }

        public static Task StartActionAsync(Evtero.Scene.V3.AbstractNode node, AbstractAction abstractAction)
        {
            return ActionExtensions.StartActionAsync(node, abstractAction);
        }

        /// <summary>
        /// Starts the activator, then awaits the next Done event through TaskUtils.FromEvent.
        /// Cleanup happens only after Done, so an action that never finishes keeps its activator in
        /// the set.
        /// </summary>
        public static async Task StartActionAsync(this SceneObject sceneObject, AbstractAction abstractAction)
        {
            var activator = new ActionActivator(sceneObject.FramePulse, abstractAction);
            ActionActivators.Add(activator);

            activator.Start();
            await TaskUtils.FromEvent(s => abstractAction.Done += s, s => abstractAction.Done -= s);
            activator.Stop();
            ActionActivators.Remove(activator);
        }
    }
}

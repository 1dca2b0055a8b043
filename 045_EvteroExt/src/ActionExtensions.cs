/*
 * Builds and runs frame-driven actions on scene nodes. The Get… helpers only construct configured
 * actions. The Start… helpers wrap an action in an ActionActivator bound to an IFramePulse and
 * start it. That frame pulse comes either from GetFramePulse, which may create a helper node, or
 * from the node's Game. The cancellable async variant completes a TaskCompletionSource from the
 * action's Done event or from cancellation, whichever comes first, and detaches its Done handler
 * on either path.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Evtero.Actions;
using Evtero.Actions.Interval;
using Evtero.Ext.Actions;
using Evtero.Ext.Actions.Move;
using Evtero.Scene.V3;
using Evtero.Scene.V3.Widgets;

namespace Evtero.Ext
{
    /// <summary>
    /// This is entry point of actions ext
    /// </summary>
    public static class ActionExtensions
    {
        /// <summary>
        /// Sets the duration on the action itself and returns the same instance, so calls can chain
        /// while keeping the concrete type T.
        /// </summary>
        public static T WithDuration<T>(this T @this, float durationInMs) where T: AbstractIntervalAction
        {
            @this.DurationInMilliseconds = durationInMs;

            return @this;
        }

        public static AbstractIntervalAction GetAnimateTextLabelDigitActionV3(this AbstractNode node, long to,
            int duration, string template = null)
        {
            return new AnimateTextLabelLongValueActionV3(node.FindByType<TextRendererNode>(), to, duration, template);
        }

        public static Task QuadraticBezierMoveAsync(this AbstractNode node, int duration, Vector2D p0, Vector2D p1, Vector2D p2)
        {
            var action = new QuadraticBezierMoveActionV3(node, duration, p0, p1, p2);

            return node.StartActionAsync(action);
        }

        public static AbstractIntervalAction GetMoveAction(this AbstractNode node, AbstractNode to, int duration, AbstractNode @from = null)
        {
            // When no start node is given, the node moves from its own position. The interpolation
            // is linear: with a=0, b=10 and c=0.25 it yields 2.5.
            var moveAction = new MoveFromToObjectActionV3(node, from ?? node, to)
                .WithInterpolateFunction((a, b, c) => a + (b - a) * c);

            return moveAction.WithDuration(duration);
        }

        public static AbstractAction GetAnimateProgressBarValueAction(this ProgressBarNode progressBar, float from, float to, int duration)
        {
            return new AnimateProgressBarValueActionV3(progressBar, from, to, duration);
        }

        /// <summary>
        /// Fire-and-forget start with no completion signal. The frame pulse is found through
        /// GetFramePulse, which may add a helper child to a container.
        /// </summary>
        public static void StartAction(this AbstractNode node, AbstractAction abstractAction)
        {
            var framePulse = node.GetFramePulse();

            StartAction(framePulse, abstractAction);
        }

        private static void StartAction(IFramePulse framePulse, AbstractAction abstractAction)
        {
            var actionActivator = new ActionActivator(framePulse, abstractAction);

            // Declared as null first so the lambda can refer to itself and unsubscribe from Done
            // when it runs.
            Action lambda = null;

            lambda = () =>
            {
                actionActivator.Stop();
                abstractAction.Done -= lambda;
                actionActivator.Stop();
            };

            abstractAction.Done += lambda;

            actionActivator.Start();
        }

        public static async Task<bool> StartActionAsync(this IFramePulse framePulse, AbstractAction abstractAction, CancellationToken cancellationToken = default)
        {
            var taskSource = new TaskCompletionSource<bool>();

            var actionActivator = new ActionActivator(framePulse, abstractAction);

            // On cancellation the activator is stopped and the task resolves to false.
            // TrySetResult lets whichever of cancel or Done comes first set the result, and the
            // later one does nothing. The registration is disposed when the using block ends,
            // after the await.
            using (cancellationToken.Register(() =>
            {
                actionActivator.Stop();
                taskSource.TrySetResult(false);
            }))
            {
                Action lambda = null;
                lambda = () =>
                {
                    actionActivator.Stop();
                    abstractAction.Done -= lambda;
                    // true means the action reached Done.
                    taskSource.TrySetResult(true);
                };

                abstractAction.Done += lambda;

                actionActivator.Start();

                // A token cancelled before the start stops the action at once, as a later cancel
                // would, so StartActionSafeAsync still ends a begun action.
                if (cancellationToken.IsCancellationRequested)
                {
                    actionActivator.Stop();
                }

                var result = await taskSource.Task;
                // Needed when cancellation won, because the Done handler never ran and would stay
                // attached. Repeating the removal after Done is harmless.
                abstractAction.Done -= lambda;

                return result;
            }
        }

        public static async Task<bool> StartActionSafeAsync(this IFramePulse framePulse, AbstractAction abstractAction, CancellationToken cancellationToken = default)
        {
            try
            {
                // A cancelled run resolves to false rather than throwing. The explicit check turns
                // cancellation into the exception caught below, where End is called on the action.
                // Every path returns true.
                await framePulse.StartActionAsync(abstractAction, cancellationToken);
                cancellationToken.ThrowIfCancellationRequested();
            }
            catch (OperationCanceledException)
            {
                abstractAction.End();
            }

            return true;
        }

        public static Task StartActionAsync(this AbstractNode node, AbstractAction abstractAction)
        {
            // Uses the Game's frame pulse directly and passes no token. The cancellable overload
            // below instead resolves the pulse through GetFramePulse.
            var framePulse = node.Game.FramePulse;

            return framePulse.StartActionAsync(abstractAction);
        }

        public static Task<bool> StartActionAsync(this AbstractNode node, AbstractAction abstractAction, CancellationToken cancellationToken)
        {
            var framePulse = node.GetFramePulse();

            return framePulse.StartActionAsync(abstractAction, cancellationToken);
        }
    }
}

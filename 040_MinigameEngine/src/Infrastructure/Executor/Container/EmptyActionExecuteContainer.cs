/*
 * Yields a single executor for an EmptyIntervalAction whose duration is the container's action
 * duration; the element ids are not used.
 */
namespace MinigameEngine.Infrastructure.Executor.Container
{
    using System.Collections.Generic;

    using Evtero.Actions.Interval;
    using Evtero.Scene.V3;

    using MinigameEngine.Infrastructure.Executor.Message;
    using MinigameEngine.Infrastructure.Executor.OnceExecute;

    public class EmptyActionExecuteContainer : ActionExecuteContainer
    {
        public EmptyActionExecuteContainer()
            : base(ExecuteType.EmptyAction)
        {
        }

        /// <summary>
        /// Being an iterator, the action is created only when the result is enumerated, and anew on
        /// each enumeration.
        /// </summary>
        protected override IEnumerable<IOnceExecute> GetExecutorCore(ContainerNode scene, List<string> elements, MessageContext context)
        {
            var action = new EmptyIntervalAction();
            action.DurationInMilliseconds = this.ActionDuration;
            
            yield return this.CreateActionExecutor(action, scene);
        }
    }
}

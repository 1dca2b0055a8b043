/*
 * Base for containers whose step runs a timed action. Load reads the duration attribute from XML,
 * and GetExecutorCore resolves it into ActionDuration before the base class builds the executors.
 * CreateActionExecutor wraps an action and its scene in a one-shot executor that carries the
 * IsInitial flag. The duration may be a literal integer or an expression evaluated against the
 * round message.
 */
namespace MinigameEngine.Infrastructure.Executor.Container
{
    using System.Collections.Generic;
    using Evtero.Actions;
    using Evtero.Components;
    using Evtero.Scene.V3;
    using Evtero.Xml;
    using MinigameEngine.Infrastructure.Executor.Extensions;
    using MinigameEngine.Infrastructure.Executor.OnceExecute;
    using MinigameEngine.Infrastructure.Executor.Message;

    public abstract class ActionExecuteContainer : ElementExecuteContainer
    {
        private const string DurationAttribute = "duration";

        /// <summary>
        /// Resolved duration. Load presets it for literal integers, and every GetExecutorCore call
        /// computes it again.
        /// </summary>
        public int ActionDuration;
        public string DurationString;

        protected ActionExecuteContainer(ExecuteType type) : base(type)
        {
        }

        protected override IEnumerable<IOnceExecute> GetExecutorCore(
            ContainerNode scene, MessageContext context)
        {
            if (int.TryParse(DurationString, out var duration))
            {
                ActionDuration = duration;
            }
            else
            {
                // A non-numeric string is evaluated through the message context, so "{duration}"
                // yields the message's value, which is then converted with Convert.ToInt32. A null
                // string evaluates to null, which converts to 0.
                ActionDuration = System.Convert.ToInt32(context.Eval(DurationString));
            }

            return base.GetExecutorCore(scene, context);
        }

        public override void Load(XmlNode element)
        {
            base.Load(element);
            DurationString = element.GetAttributeAsString(DurationAttribute);
            var durationString = element.GetAttributeAsString(DurationAttribute);
            if (!string.IsNullOrEmpty(durationString) && int.TryParse(durationString, out var duration))
            {
                ActionDuration = duration;
            }
        }

        protected IOnceExecute CreateActionExecutor(AbstractAction action, GameComponent scene)
        {
            return new ActionOnceExecute(action, scene, IsInitial);
        }
    }
}

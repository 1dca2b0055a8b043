/*
 * Builds one CounterDigitAction over all matched elements, from an optional start value to an end
 * value, over the action duration. StartValue and EndValue are expressions evaluated and converted
 * to 64-bit integers. Each element id is resolved to all matching nodes, and the nodes are
 * gathered into one list. Because the method is an iterator, evaluation and lookup happen only
 * when the result is enumerated.
 */
namespace MinigameEngine.Infrastructure.Executor.Container
{
    using System;
    using System.Collections.Generic;

    using Evtero.Scene.V3;
    using Evtero.Xml;

    using MinigameEngine.Infrastructure.Executor.CustomAction;
    using MinigameEngine.Infrastructure.Executor.Extensions;
    using MinigameEngine.Infrastructure.Executor.Message;
    using MinigameEngine.Infrastructure.Executor.OnceExecute;

    /// <summary>
    /// Container for action of text increment action.
    /// </summary>
    internal class CounterTextExecuteContainer : StartEndExecuteContainer
    {
        public CounterTextExecuteContainer()
            : base(ExecuteType.IncrementAction)
        {
        }

        protected override IEnumerable<IOnceExecute> GetExecutorCore(ContainerNode scene, List<string> elements, MessageContext context)
        {
            var isStartEmpty = string.IsNullOrEmpty(this.StartValue);
            var start = isStartEmpty ? 0L : Convert.ToInt64(context.Eval(this.StartValue));
            var end = Convert.ToInt64(context.Eval(this.EndValue));
            // A given start that is not below end yields no executor, for example start 5 and end
            // 3; an empty start is never compared, so only the end-only constructor is used.
            if (start >= end && !isStartEmpty)
            {
                yield break;
            }
            
            var elementCollection = new List<AbstractNode>();
            foreach (var element in elements)
            {
                elementCollection.AddRange(scene.FindAllByUniqueId(element, '.'));
            }

            CounterDigitAction action = isStartEmpty
                ? new CounterDigitAction(elementCollection, end, (float)this.ActionDuration)
                : new CounterDigitAction(elementCollection, start, end, (float)this.ActionDuration);

            yield return this.CreateActionExecutor(action, scene);
        }
    }
}

/*
 * Builds one move action per target element, moving it toward an end element over the action
 * duration. StartValue optionally names one start element shared by all moves. EndValue is
 * evaluated into a list of end ids, paired with the moved elements by index. Executors are
 * produced lazily as the result is enumerated.
 */
namespace MinigameEngine.Infrastructure.Executor.Container
{
    using System.Collections.Generic;
    using System.Linq;

    using Evtero.Ext.Actions.Move;
    using Evtero.Scene.V3;

    using MinigameEngine.Infrastructure.Executor.Extensions;
    using MinigameEngine.Infrastructure.Executor.Message;
    using MinigameEngine.Infrastructure.Executor.OnceExecute;
    using MinigameEngine.Infrastructure.Executor.CustomAction;

    /// <summary>
    /// Container for action of element's position change.
    /// </summary>
    public class MoveExecuteContainer : StartEndExecuteContainer
    {
        public MoveExecuteContainer()
            : base(ExecuteType.MoveElementAction)
        {
        }

        protected override IEnumerable<IOnceExecute> GetExecutorCore(ContainerNode scene, List<string> elements, MessageContext context)
        {
            // Without a start element, the moved element itself is passed as the start.
            var startElement = string.IsNullOrEmpty(this.StartValue) ? null : scene.FindByUniqueId(context.EvalAsString(this.StartValue), '.');
            var endElementsIds = context.EvalAsEnumerable<string>(this.EndValue).ToList();

            for (int i = 0; i < elements.Count; ++i)
            {
                var endElementId = endElementsIds.GetValueByIndex(i);
                var endElement = scene.FindByUniqueId(endElementId, '.');
                var movedElementId = elements[i];
                
                var movedElement = scene.FindByUniqueId(movedElementId, '.');

                // A moved id that does not resolve throws when that item is reached, after earlier
                // executors may already have been yielded.
                if (movedElement == null)
                {
                    throw new System.ArgumentException($"There are no element with id: {movedElementId}");
                }

                var action = new MoveFromToObjectAction(movedElement, startElement ?? movedElement, endElement);
                // Eases time by raising it to Speed: Speed 1 is linear, while Speed 2 at t 0.5
                // gives 0.25, so motion starts slow.
                action.TimeFunction = t => (float)System.Math.Pow(t, this.Speed);
                // Linear interpolation: a 0, b 10 and c 0.25 give 2.5.
                action.InterpolateFunction = (a, b, c) => a + (b - a) * c;
                action.DurationInMilliseconds = this.ActionDuration;
                
                yield return this.CreateActionExecutor(action, scene);
            }
        }

        private float GetT(float t)
        {
            return (float)System.Math.Pow(t, this.Speed);
        }
    }
}

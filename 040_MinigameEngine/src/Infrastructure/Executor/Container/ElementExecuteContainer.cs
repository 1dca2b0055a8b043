/*
 * Base for containers whose actions target a list of elements. Load reads the elementId expression
 * after the base fields. At execution, the two-argument GetExecutorCore evaluates that expression
 * into a list of element ids. It hands the list, with the scene and context, to the derived
 * class's overload, which decides how ids map to executors.
 */
namespace MinigameEngine.Infrastructure.Executor.Container
{
    using System.Collections.Generic;
    using System.Linq;

    using Evtero.Scene.V3;
    using Evtero.Xml;

    using MinigameEngine.Infrastructure.Executor.Extensions;
    using MinigameEngine.Infrastructure.Executor.Message;
    using MinigameEngine.Infrastructure.Executor.OnceExecute;

    /// <summary>
    /// Container for actions with element list.
    /// </summary>
    public abstract class ElementExecuteContainer : BaseExecuteContainer
    {
        private const string ElementIdAttribute = "elementId";

        public string ElementId;

        protected ElementExecuteContainer(ExecuteType type)
            : base(type)
        {
        }

        /// <summary>
        /// Get executor without cache checking
        /// </summary>
        protected abstract IEnumerable<IOnceExecute> GetExecutorCore(
            ContainerNode scene,
            List<string> elements,
            MessageContext context);

        /// <summary>
        /// Get executor without cache checking
        /// </summary>
        protected override IEnumerable<IOnceExecute> GetExecutorCore(
            ContainerNode scene,
            MessageContext context)
        {
            // Evaluated on every call, so the same container can target different elements for
            // different messages.
            var elements = context.EvalAsEnumerable<string>(this.ElementId).ToList();
            return this.GetExecutorCore(scene, elements, context);
        }

        public override void Load(XmlNode element)
        {
            base.Load(element);
            this.ElementId = element.GetAttributeAsString(ElementIdAttribute);
        }
    }
}

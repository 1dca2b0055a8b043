/*
 * Executes an action supplied at run time by the message instead of one described in XML. Load
 * reads only the action name. GetExecutorCore looks that name up in the message's dynamic-action
 * dictionary and, when it is found, yields one executor running that action on the scene.
 */
namespace MinigameEngine.Infrastructure.Executor.Container
{
    using System.Collections.Generic;

    using Evtero;
    using Evtero.Actions;
    using Evtero.Scene.V3;
    using Evtero.Xml;

    using MinigameEngine.Infrastructure.Executor.Extensions;
    using MinigameEngine.Infrastructure.Executor.OnceExecute;
    using MinigameEngine.Infrastructure.Executor.Message;

    /// <summary>
    /// Container with dynamic action of actions.
    /// </summary>
    internal class DynamicExecuteContainer : BaseExecuteContainer
    {
        private const string ActionNameAttribute = "name";

        /// <summary>
        /// Gets or sets action name.
        /// </summary>
        protected string ActionName;

        public DynamicExecuteContainer()
            : base(ExecuteType.DynamicAction)
        {
        }

        protected override IEnumerable<IOnceExecute> GetExecutorCore(ContainerNode scene, MessageContext context)
        {
            // A null dictionary or a missing name yields nothing rather than throwing; the lookup
            // happens only when the result is enumerated.
            if (context.Message.DynamicActions != null && context.Message.DynamicActions.ContainsKey(this.ActionName))
            {
                AbstractAction action = context.Message.DynamicActions[this.ActionName];
                yield return new ActionOnceExecute(action, scene, this.IsInitial);
            }
        }

        public override void Load(XmlNode element)
        {
            this.ActionName = element.GetAttributeAsString(ActionNameAttribute);
        }
    }
}

/*
 * Common base for executor containers: Load reads shared settings from an XML node, and
 * GetExecutor turns a round message into one-shot executors. GetExecutor stores the resource
 * manager in a field and wraps the message in a MessageContext before delegating to
 * GetExecutorCore. Derived code can therefore use ResourceManager only after GetExecutor has run,
 * and each call replaces the stored manager.
 */
namespace MinigameEngine.Infrastructure.Executor.Container
{
    using System.Collections.Generic;
    using Evtero.Scene.V3;
    using Evtero.Xml;
    using MinigameEngine.Infrastructure.Executor.OnceExecute;
    using MinigameEngine.Infrastructure.Executor.Message;
    using MinigameEngine.Infrastructure.Interface;
    using MinigameEngine.Infrastructure.Messaging;

    public abstract class BaseExecuteContainer : IExecuteContainer
    {
        private const string DataElement = "data";
        private const string LoopAttribute = "loop";
        private const string ExecuteElementTypeAttribute = "type";

        protected IResourceManager ResourceManager;

        protected BaseExecuteContainer(ExecuteType type)
        {
            Type = type;
        }

        public ExecuteType Type { get; private set; }
        public bool IsInitial { get; set; }
        public bool Loop { get; protected set; }
        
        public virtual IEnumerable<IOnceExecute> GetExecutor(ContainerNode scene,
            IRoundMessage message, IResourceManager resourceManager)
        {
            ResourceManager = resourceManager;
            // MessageContext throws ArgumentNullException for a null message, before any executor
            // is built.
            var context = new MessageContext(message);
            return GetExecutorCore(scene, context);
        }

        protected abstract IEnumerable<IOnceExecute> GetExecutorCore(ContainerNode scene, MessageContext context);

        public virtual void Load(XmlNode element)
        {
            // Loop depends only on whether the attribute exists. Its value is not read, so any
            // value turns looping on.
            Loop = element.Attribute(LoopAttribute) != null;
        }
    }
}

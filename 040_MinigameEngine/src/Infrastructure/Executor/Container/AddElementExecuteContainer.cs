/*
 * Adds a node loaded from another scene resource to the current scene when the step runs. Load
 * reads the source file and an optional new id from XML. GetAction returns a closure that loads
 * the scene, picks the requested element from it and attaches it under a target node on the game
 * thread. Every attribute value is evaluated against the round message when the closure runs, not
 * when it is loaded.
 */
namespace MinigameEngine.Infrastructure.Executor.Container
{
    using System;
    using Evtero.Scene.V3;
    using Evtero.Xml;
    using MinigameEngine.Infrastructure.Executor.Extensions;
    using MinigameEngine.Infrastructure.Executor.Message;

    public class AddElementExecuteContainer : TargetExecuteContainer
    {
        private const string SourceFileAttribute = "source";
        private const string NewElementIdAttribute = "newElementId";
        public string SourceFile;
        public string NewElementId;

        public AddElementExecuteContainer() : base(ExecuteType.AddComponentAction)
        {
        }

        public override void Load(XmlNode element)
        {
            base.Load(element);
            SourceFile = element.GetAttributeAsString(SourceFileAttribute);
            NewElementId = element.GetAttributeAsString(NewElementIdAttribute);
        }

        protected override Action GetAction(ContainerNode scene, string element, string targetId, MessageContext context)
        {
            return () =>
            {
                // Without a new id the element id is used.
                var newElementId = NewElementId;
                if (string.IsNullOrEmpty(newElementId))
                {
                    newElementId = element;
                }
                // The source path is evaluated against the message, so it may contain a
                // placeholder.
                var container = ResourceManager.LoadScene(context.EvalAsString(SourceFile), element);
                var source = container.FindByUniqueId(element);
                // If the element isn't found in the loaded scene, the whole loaded container is
                // added instead and renamed. A found element keeps its own id, so NewElementId
                // applies only in this case.
                if (source == null)
                {
                    source = container;
                    source.Id = context.EvalAsString(newElementId);
                }

                // An unmatched target id falls back to the scene root.
                var target = (ContainerNode)(scene.FindByUniqueId(context.EvalAsString(targetId)) ?? scene);

                target.AddSceneAsChild(source);
            };
        }
    }
}

/*
 * Helpers for addressing scene nodes by dotted unique ids such as "panel.button", where each
 * segment is a child id one level deeper. Lookups split the id and walk down from a container.
 * GetUniqueId builds such an id by prefixing ancestor ids until IsIdUnique accepts it, and the add
 * and remove helpers run tree changes through the game thread's SynchronizationContext.
 */
namespace MinigameEngine.Infrastructure.Executor.Extensions
{
    using System.Linq;
    using System.Collections.Generic;
    using System.Threading;
    using Evtero.Components;
    using Evtero.Fsm;
    using Evtero.Scene.V3;

    public static class SceneExtensions
    {
        public static string CombineToUniqueId(string firstId, string secondId, char separator = '.')
        {
            return string.Join(separator.ToString(), firstId, secondId);
        }

        public static IEnumerable<AbstractNode> FindAllByUniqueId(this ContainerNode scene, string uniqueId, char separator = '.') 
        {
            var childIds = uniqueId.Split(separator);
            IEnumerable<AbstractNode> current = new List<AbstractNode> { scene };
            // Keeps every match at every level: each segment replaces the current set with all of
            // its children that have that id, so "a.b" returns each b under each a.
            return childIds.Aggregate(current, (nodes, id) => nodes.SelectMany(x => x.FindAllById<AbstractNode>(id)));
        }

        public static AbstractNode FindByUniqueId(this ContainerNode scene, string uniqueId, char separator = '.')
        {
            var childIds = uniqueId.Split(separator);
            AbstractNode item = scene;
            // Only the first match per segment is followed. Once a result is not a container (null
            // included), the remaining segments change nothing and that result is returned.
            foreach (var id in childIds)
            {
                if (item is ContainerNode container)
                {
                    item = container.FindById<AbstractNode>(id);
                }
            }
            return item;
        }

        public static IEnumerable<AbstractNode> FindElementsByStateId(this ContainerNode scene, string stateId)
        {
            // Nodes without a state machine are skipped by the null-conditional check.
            return scene.FindByType<ControlNode>()
                        .Where(x => x.StateMachine?.FindStateById(stateId) != null);
        }

        public static ContainerNode GetRootScene(this AbstractNode item)
        {
            var node = item;
            while (node?.Parent != null)
            {
                node = node.Parent;
            }
            return node as ContainerNode;
        }

        public static string GetUniqueId(this AbstractNode element, ContainerNode rootScene)
        {
            if (element.Id == null)
            {
                return null;
            }
            var id = element.Id;
            var parent = element.Parent;
            // Suppose a "btn" sits under "panel" under the root and a second "btn" exists
            // elsewhere: "btn" fails the check and becomes "panel.btn". Ancestors without an id
            // add nothing. The walk stops after the root scene's own level, and the id is returned
            // even if it is still ambiguous.
            while (!rootScene.IsIdUnique(id) && 
                   parent != null && 
                   parent != rootScene.Parent)
            {
                if (parent.Id != null)
                {
                    id = CombineToUniqueId(parent.Id, id);
                }
                parent = parent.Parent;
            }

            return id;
        }

        public static bool IsIdUnique(this AbstractNode scene, string uniqueId, char separator = '.')
        {
            var childIds = uniqueId.Split(separator);
            AbstractNode currentItem = scene;
            foreach (var id in childIds)
            {
                if (!(currentItem is ContainerNode container))
                {
                    continue;
                }
                IReadOnlyList<AbstractNode> item = container.FindAllById<AbstractNode>(id);
                // More than one child with this id makes the path ambiguous; a single match
                // becomes the node for the next segment.
                if (item.Count() > 1)
                {
                    return false;
                }
                currentItem = item.Single();
            }
            return true;
        }

        public static void AddSceneAsChild(this ContainerNode parent, AbstractNode child)
        {
            // Send dispatches synchronously, so the caller blocks until AddChild has run on the
            // game thread's context; removal below works the same way.
            parent.Game.Platform.GameThreadEnvironment.SynchronizationContext.Send(e => 
                parent.AddChild(child), null);
        }

        /// <summary>The same for an older scene (V2) object.</summary>
        public static void AddSceneAsChild(this Evtero.Scene.V2.SceneObject parent, Evtero.Scene.V2.SceneObject child)
        {
            parent.Game.Platform.GameThreadEnvironment.SynchronizationContext.Send(e =>
                parent.AddChild(child), null);
        }

        public static void RemoveSceneInUiThread(this ContainerNode parent, AbstractNode child, ComponentRemoveMode mode = ComponentRemoveMode.RemoveFromUpdate)
        {
            parent.Game.Platform.GameThreadEnvironment.SynchronizationContext.Send(e => 
                parent.RemoveChild(child, mode), null);
        }
    }
}

/*
 * Records one scene injection: the entity reported to clients, the content manager and scene name
 * needed to rebuild the scene, and weak references to the injected instances and their parent
 * container, so keeping the record does not keep removed nodes alive.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Communicator.Core.Responses;
using Evtero.Content;
using Evtero.Scene.V3;

namespace Communicator.Listener
{
    public class InjectionState
    {
        public Injection Entity { get; set; }
        public IContentManager ContentManager { get; set; }
        public string SceneName { get; set; }

        /// <summary>
        /// One slot per instance created; re-injection replaces slots in place, so the length stays
        /// at the original count.
        /// </summary>
        public WeakReference<AbstractNode>[] Scenes { get; set; }

        public WeakReference<ContainerNode> Parent { get; set; }

        public InjectionState(Injection entity, IContentManager contentManager, IEnumerable<AbstractNode> scenes, ContainerNode parent, string sceneName)
        {
            Entity = entity;
            ContentManager = contentManager;
            Parent = new WeakReference<ContainerNode>(parent);
            SceneName = sceneName;
            Scenes = scenes.Select(s => new WeakReference<AbstractNode>(s)).ToArray();
        }
    }
}

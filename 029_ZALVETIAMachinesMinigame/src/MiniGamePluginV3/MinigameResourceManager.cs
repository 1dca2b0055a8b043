using System;
using System.Collections.Generic;
using Evtero;
using Evtero.Content;
using Evtero.Scene.V3;
using MinigameEngine.Infrastructure.Interface;

namespace ZALVETIA.Machines.Minigame.MiniGamePluginV3
{
    /// <summary>
    /// Loads the rounds' V3 scenes from the mini game's package. A scene file is read once; the
    /// node asked for by its id (the file's root by default) is handed to the round.
    /// </summary>
    public class MinigameResourceManager : IResourceManager, IDisposable
    {
        private const string RootId = "root";

        private readonly Game _game;
        private readonly IContentManager _contentManager;
        private readonly Dictionary<string, AbstractNode> _scenes = new Dictionary<string, AbstractNode>(StringComparer.OrdinalIgnoreCase);

        public MinigameResourceManager(Game game, IContentManager contentManager)
        {
            _game = game;
            _contentManager = contentManager;
        }

        public ContainerNode LoadScene(string sceneFile, string key = RootId)
        {
            AbstractNode scene;
            lock (_scenes)
            {
                if (!_scenes.TryGetValue(sceneFile, out scene))
                {
                    scene = _contentManager.Load<AbstractNode>(sceneFile);
                    _scenes[sceneFile] = scene;
                }
            }
            if (key == RootId || key == scene.Id)
            {
                return scene as ContainerNode;
            }
            return scene.FindById(key) as ContainerNode;
        }

        public void Dispose()
        {
            lock (_scenes)
            {
                _scenes.Clear();
            }
        }
    }
}

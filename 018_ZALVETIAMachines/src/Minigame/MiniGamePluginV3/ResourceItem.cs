/*
 * Loads one scene resource from a package through its own composite content manager, then builds
 * scene instances from it on demand. Each built instance is tracked until Remove drops it or
 * Dispose releases them all, and IsUsed reports whether any are still tracked. Dispose also
 * disposes the content manager, sets it to null and clears the resource's objects, so Build must
 * not be called afterwards.
 */
using System.Collections.Generic;

using ZALVETIA.Machines.Content;
using Evtero;
using Evtero.Components;
using Evtero.Content;
using Evtero.Resource.Scene.V2;
using Evtero.Utils;

using System;

namespace ZALVETIA.Machines.Minigame.MiniGamePluginV3
{
    public class ResourceItem : IResource, IDisposable
    {
        #region Fields

        private IContentManager _contentManager;
        private readonly SceneResource _resource;
        private readonly List<GameComponent> _scenes = new List<GameComponent>();

        #endregion

        #region Construction

        public ResourceItem(Game game, IContentManager manager, string packageName, string sceneFile)
        {
            // The built manager is owned by this item and is disposed in Dispose.
            _contentManager = CompositeContentManager.Build(game, manager, packageName, true);
            _resource = SceneHelper.LoadResource(_contentManager, sceneFile);
        }

        #endregion

        #region Interface IResource

        public bool IsUsed
        {
            // True while at least one scene returned by Build has not been removed.
            get { return _scenes.Count > 0; }
        }

        public GameComponent Build(Game game, string key)
        {
            var game1 = SceneHelper.BuildScene(_contentManager, game, _resource, key);
            // Tracking each built scene lets Remove and Dispose find it later; building the same
            // key twice adds two entries.
            _scenes.Add(game1);

            return game1;
        }

        public bool Remove(GameComponent sceneObject)
        {
            foreach (var scene in _scenes)
            {
                if (scene.Equals(sceneObject))
                {
                    scene.Dispose();
                    // Returning right after the removal ends the foreach before the modified list
                    // is enumerated again, so no collection-changed exception occurs; only the
                    // first equal entry is removed.
                    _scenes.Remove(scene);
                    return true;
                }
            }

            return false;
        }

        public void Dispose()
        {
            foreach (var scene in _scenes)
            {
                scene.Release();
            }
            _scenes.Clear();
            if (_contentManager != null)
            {
                _contentManager.Dispose();
                // Nulling the field makes a second Dispose skip the manager.
                _contentManager = null;
            }
            _resource.Objects.Clear();
        }
        #endregion
    }
}

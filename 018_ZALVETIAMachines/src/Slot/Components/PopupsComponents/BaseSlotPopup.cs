using System;
using System.Threading.Tasks;
using ContentSystem.Scenes;
using Evtero;
using Evtero.Components;
using Evtero.Scene.V2;
using Slots.Common.Machines;

namespace ZALVETIA.Machines.Slot.Components.PopupsComponents
{
    /// <summary>
    /// A slot popup over a scene (V2) of the machine's package: loaded on construction when its path is
    /// given, else by LoadSceneAsync; its completion source completes when the popup is done, and disposing
    /// it (once, however often it is called) disposes its scene.
    /// </summary>
    public abstract class BaseSlotPopup : ISlotPopup, IDisposable
    {
        private readonly IResourceFactory _resourceFactory;
        private bool _isDisposed;

        protected BaseSlotPopup(Game game, IResourceFactory resourceFactory, SceneVersion sceneVersion)
        {
            _resourceFactory = resourceFactory;
        }

        protected BaseSlotPopup(Game game, IResourceFactory resourceFactory, string scenePath, SceneVersion sceneVersion)
            : this(game, resourceFactory, sceneVersion)
        {
            SceneObject = resourceFactory.Load<SceneObject>(scenePath);
        }

        public SceneObject SceneObject { get; private set; }

        GameComponent ISlotPopup.SceneObject => SceneObject;

        public TaskCompletionSource<bool> ShowCompletionSource { get; } = new TaskCompletionSource<bool>();

        protected Task LoadSceneAsync(string scenePath)
        {
            SceneObject = _resourceFactory.Load<SceneObject>(scenePath);
            return Task.CompletedTask;
        }

        public void Dispose()
        {
            if (_isDisposed)
            {
                return;
            }

            _isDisposed = true;
            Dispose(true);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                SceneObject?.Dispose();
            }
        }
    }
}

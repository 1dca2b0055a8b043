using Evtero.Content;
using Evtero.Scene.V2;
using Slots.Common.Navigation;

namespace Slots.Common.Scene
{
    /// <summary>
    /// An item of the scene with its own content manager (from which its resources are loaded).
    /// </summary>
    public interface ISceneItem
    {
        IHierarchicContentManager ContentManager { get; }
    }

    /// <summary>
    /// Base of the V2 scene items: holds the game and the content manager the item loads from,
    /// and is disposed with its scene object.
    /// </summary>
    public abstract class SceneItem : ISceneItem, ISceneObjectHolder, System.IDisposable
    {
        protected readonly SlotsGame Game;

        protected SceneItem(SlotsGame game, IHierarchicContentManager contentManager)
        {
            Game = game;
            ContentManager = contentManager;
        }

        public IHierarchicContentManager ContentManager { get; }

        public abstract SceneObject SceneObject { get; }

        public bool IsDisposed { get; private set; }

        public void Dispose()
        {
            if (IsDisposed)
            {
                return;
            }
            IsDisposed = true;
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

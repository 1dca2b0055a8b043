/*
 * A node base class that owns an async loader component producing a TResult. The component is
 * received from the subclass constructor and disposed together with the node.
 */
using Evtero.Components;
using Evtero.Models;

namespace Evtero.Scene.V3
{
    public abstract class BaseAsyncLoaderNode<TResult> : AbstractNode
    {
        public readonly Evtero.Scene.Components.AsyncLoader.AsyncLoaderComponent<TResult> AsyncLoaderComponent;

        protected BaseAsyncLoaderNode(Game game, Evtero.Scene.Components.AsyncLoader.AsyncLoaderComponent<TResult> asyncLoaderComponent)
            : base(game)
        {
            AsyncLoaderComponent = asyncLoaderComponent;
        }

        /// <summary>
        /// The component is disposed only when disposing is true, and before the base node releases
        /// its own resources.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                AsyncLoaderComponent.Dispose();
            }

            base.Dispose(disposing);
        }
    }
}

/*
 * Base item that stores its node and the latest ownership token it received, and lets subclasses
 * release ownership. On dispose it detaches the node from a container parent and disposes it.
 */
using System.Threading.Tasks;
using Evtero.Scene.V3;
using SmartContent.Common.Ownership;

namespace SmartContent.Common.Items
{
    public abstract class SmartContentItemBase: ISmartContentItem
    {
        public AbstractNode Node { get; protected set; }
        public int Order { get; set; }

        protected OwnershipToken OwnershipToken { get; private set; }

        public void AddOwnershipToken(OwnershipToken ownershipToken)
        {
            this.OwnershipToken = ownershipToken;
            OnOwnershipAdded();
        }

        protected virtual void OnOwnershipAdded()
        {
        }

        protected Task RemoveOwnershipAsync()
        {
            // Disposing the token runs its subscriber, which for a holder-issued token removes
            // this item from that holder.
            return this.OwnershipToken != null ? this.OwnershipToken.DisposeAsync() : Task.CompletedTask;
        }

        public virtual void Dispose()
        {
            (Node?.Parent as ContainerNode)?.RemoveChild(Node);
            
            if (Node != null && !Node.IsDisposed)
                Node.Dispose();
        }
    }
}

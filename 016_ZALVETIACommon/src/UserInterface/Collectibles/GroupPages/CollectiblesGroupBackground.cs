/*
 * Abstract scene-node control for a collectibles group background, whose ShowAsync finishes at
 * once unless a subclass overrides it.
 */
using System.Threading.Tasks;
using Evtero.Scene.V3;
using Slots.Common.Screen;

namespace ZALVETIA.Common.UserInterface.Collectibles.GroupPages
{
    public abstract class CollectiblesGroupBackground : UiControl
    {
        protected CollectiblesGroupBackground(AbstractNode node) : base(node)
        {
        }

        public virtual Task ShowAsync()
        {
            return Task.CompletedTask;
        }
    }
}

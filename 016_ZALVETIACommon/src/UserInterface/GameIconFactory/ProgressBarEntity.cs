/*
 * Pairs a progress bar's container, whose children FinishDownloading disposes, with the bar node
 * whose X scale SetProgress sets.
 */
using ZALVETIA.Common.UserInterface.GameIconFactory.SceneItems;
using Evtero.Scene.V3;

namespace ZALVETIA.Common.UserInterface.GameIconFactory
{
    public class ProgressBarEntity
    {
        public ContainerNode Container { get; }
	    public AbstractNode Bar { get; }

	    public ProgressBarEntity(ContainerNode container, AbstractNode bar)
        {
            this.Container = container;
            this.Bar = bar;
        }
    }
}

using Evtero.Components;
using Evtero.Scene.V3;

namespace ZALVETIA.Machines.Shared.Slot.Anticipation.ReelAnticipator
{
    /// <summary>
    /// An anticipator's control put in its holder for one anticipation: it starts and ends as the control does, and once
    /// ended the control is taken out of the holder and disposed.
    /// </summary>
    public class DisposeReelAnticipator<T> : IReelAnticipator where T : AbstractNode, IReelAnticipator
    {
        private readonly ContainerNode _holder;
        private readonly T _control;

        public DisposeReelAnticipator(ContainerNode holder, T control)
        {
            _holder = holder;
            _control = control;
        }

        public void StartAnticipation()
        {
            _control.StartAnticipation();
        }

        public void EndAnticipation()
        {
            _control.EndAnticipation();
            _holder.RemoveChild(_control, ComponentRemoveMode.Dispose);
        }
    }
}

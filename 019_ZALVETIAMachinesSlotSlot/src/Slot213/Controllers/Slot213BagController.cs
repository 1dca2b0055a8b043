using System;
using ZALVETIA.Machines.Slot.Slot.Slot213.Models;
using Evtero.Ext;

namespace ZALVETIA.Machines.Slot.Slot.Slot213.Controllers
{
    /// <summary>
    /// The rocks' bag: it shows its size as its node's state "size_N" (an invented name),
    /// set at once where the size changes or is restored, and after the node's "collect" state (invented) where the
    /// removed rocks reach it; a missing node shows nothing.
    /// </summary>
    internal class Slot213BagController : IDisposable
    {
        private const string CollectState = "collect";

        private BagUiModel _bag;

        public void Initialize(BagUiModel bag)
        {
            _bag = bag;
            Show();
        }

        public void ChangeBagSize(int size)
        {
            if (_bag == null)
                return;

            _bag.Size = size;
            Show();
        }

        public void RecoveryBagState(int size)
        {
            ChangeBagSize(size);
        }

        public void RunCollectRockAnimation(int collectedRocks)
        {
            if (_bag?.Node == null)
                return;

            _bag.Node.PostStateMachineEvent(CollectState);
            ChangeBagSize(collectedRocks);
        }

        public void Dispose()
        {
            _bag = null;
        }

        private void Show()
        {
            _bag?.Node?.PostStateMachineEvent($"size_{_bag.Size}");
        }
    }
}

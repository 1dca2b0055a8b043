using System;
using System.Threading.Tasks;
using Evtero;
using Evtero.Ext;
using Evtero.Scene.V3;
using ZALVETIA.Common.UI.UserInterface.Popups;
using Slots.Common.Scene.Resources.Slot;

namespace ZALVETIA.Machines.Shared.Popups.ExtraWin
{
    /// <summary>
    /// An extra win's celebration popup: once opened it plays its scene's `show` state and closes when it has ended
    /// (the state's name is invented, as the re-spins' popups name theirs).
    /// </summary>
    public abstract class CustomExtraWinPopup : PopupV3Layout<Unit>
    {
        private readonly ContainerNode _node;

        protected CustomExtraWinPopup(ContainerNode node) : base(node)
        {
            _node = node;
            OnOpened += Celebrate;
        }

        private async void Celebrate()
        {
            try
            {
                await _node.PostStateMachineEventAsync("show", System.Threading.CancellationToken.None);
            }
            catch (OperationCanceledException)
            {
            }
            Close(Unit.Nothing);
        }
    }

    /// <summary>The big win's celebration (its scene's path invented).</summary>
    [SlotResource("slot/popups/custom_big_win/scene.object")]
    public class CustomBigWinPopup : CustomExtraWinPopup
    {
        public CustomBigWinPopup(ContainerNode node) : base(node)
        {
        }
    }

    /// <summary>The mega win's celebration (its scene's path invented).</summary>
    [SlotResource("slot/popups/custom_mega_win/scene.object")]
    public class CustomMegaWinPopup : CustomExtraWinPopup
    {
        public CustomMegaWinPopup(ContainerNode node) : base(node)
        {
        }
    }

    /// <summary>The super win's celebration (its scene's path invented).</summary>
    [SlotResource("slot/popups/custom_super_win/scene.object")]
    public class CustomSuperWinPopup : CustomExtraWinPopup
    {
        public CustomSuperWinPopup(ContainerNode node) : base(node)
        {
        }
    }
}

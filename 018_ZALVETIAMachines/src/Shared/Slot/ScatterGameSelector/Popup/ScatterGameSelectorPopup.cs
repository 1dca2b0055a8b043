using System.Threading.Tasks;
using ZALVETIA.Machines.Shared.Slot.ScatterGameSelector.Popup.Abstract.V3;
using ZALVETIA.Machines.Slot.ScatterGameSelector;
using Evtero.Ext;
using Evtero.Scene.V3;
using ReelsEngine.V2ToV3Migration;
using Slots.Common.Scene.Resources.Slot;

namespace ZALVETIA.Machines.Shared.Slot.ScatterGameSelector.Popup
{
    /// <summary>
    /// The pick popup on the V3 scene form: a picked button asks the server for its item and animates, the final
    /// animation reveals the prizes, and the start button (where it has one) hands the choice on through Finished. Its scene is the
    /// machine's scatter popup, as the V3 scatter popups of the other machines name it.
    /// </summary>
    [SlotResource("slot/popups/scatter/scene.object")]
    public class ScatterGameSelectorPopup : AbstractScatterPopup
    {
        public ScatterGameSelectorPopup(ContainerNode node) : base(node)
        {
        }

        /// <summary>The picked item read (none ends the popup at once), the picked button animates and the final animation runs.</summary>
        protected override async Task OnButtonSelected(int index)
        {
            await base.OnButtonSelected(index);
            if (GameSelected.SelectedInfo == null)
            {
                return;
            }
            await AnimateSelectedButton();
            ShowFinalAnimation(GameSelected);
        }

        /// <summary>The picked button's own animation.</summary>
        protected virtual Task AnimateSelectedButton()
        {
            return Buttons[SelectedButtonId].PostStateMachineEventAsync("win");
        }

        /// <summary>Shows the start button; machines reveal their prizes first. With no start button (83's and 93's popups
        /// name none) the choice is handed on at once.</summary>
        public virtual void ShowFinalAnimation(GameSelected gameSelected)
        {
            if (StartButton == null)
            {
                Finished(gameSelected);
                return;
            }
            StartButton.PostStateMachineEvent("show");
        }
    }
}

/*
 * Adds a single spin-count text node to the base free-spins trigger popup, which is loaded from
 * the scene resource named in its attribute.
 */
using ZALVETIA.Common.UI.UserInterface.Popups.FreeSpins.SeparatePopups.Base;
using Evtero.Scene.V3;
using Slots.Common.Scene.Resources.Slot;

namespace ZALVETIA.Machines.Slot.Slot.Slot421.FreeSpinsReTrigger
{
    [SlotResource("slot/popups/free_spins/re_trigger.object")]
    public class Slot421CustomReTriggerPopup : TriggerFreeSpinsPopupBase
    {
        private AbstractTextRendererNode _fsCountText;
        public Slot421CustomReTriggerPopup(ContainerNode node) : base(node)
        { }

        protected override void InitializeComponents()
        {
            // This lookup runs before the base initialisation; if it yields null,
            // SetFreeSpinsCountText leaves the popup text unchanged.
            _fsCountText = _sceneObject.FindById<AbstractTextRendererNode>("spin_count_text");
            base.InitializeComponents();
        }
        
        public void SetFreeSpinsCountText(string text)
        {
            if (_fsCountText == null)
                return;
            _fsCountText.TextRenderer.Text = text;
        }
    }
}

using Evtero.Components;
using Evtero.Ext;
using Evtero.Scene.V3;
using ReelsEngine.V2ToV3Migration;

namespace ZALVETIA.Machines.Slot.Slot.Slot214.Progress
{
    /// <summary>
    /// Machine 214's info panel (the node of its id in the slot's scene): it tells of one stage at a time, the re-spins',
    /// the free spins' or the bonus's, in the state of that name, or in its win state where the stage is shown with its
    /// animation (state names invented, as no file gives them).
    /// </summary>
    internal class Slot214InfoPanelController
    {
        private readonly AbstractNode _panel;

        public Slot214InfoPanelController(GameComponent scene, string panelId)
        {
            _panel = scene.FindById<AbstractNode>(panelId);
        }

        public void ShowRespinInfo(bool animate) => Show("respin", animate);

        public void ShowFreespinInfo(bool animate) => Show("freespin", animate);

        public void ShowBonusInfo(bool animate) => Show("bonus", animate);

        private void Show(string stage, bool animate)
        {
            _panel?.PostStateMachineEvent(animate ? stage + "_win" : stage);
        }
    }
}

/*
 * Doubloon jackpot popup: it loads its own scene, finds the doubloon_count text when initialized,
 * passes the total win to the base popup and shows the doubloon count.
 */
using ZALVETIA.Machines.Shared.Slot.Components.PopupsComponents.InnerJackpot;
using ZALVETIA.Machines.Slot.EnvironmentComponents;
using ZALVETIA.Machines.Slot.SlotCommon;
using Evtero.Scene.V2;
using ReelsEngine.V2ToV3Migration;

namespace ZALVETIA.Machines.Slot.Slot.Slot113
{
    internal class Slot113JackpotPopup : InnerJackpotPopupWithSkip
    {
        private BitmapTextSceneObject _doubloonsTxt;


        public Slot113JackpotPopup(MachineEnvironment machineEnvironment) : base(machineEnvironment, "slot/popups/doubloon_jackpot/scene.object")
        {
        }

        protected override void Initialize()
        {
            base.Initialize();

            _doubloonsTxt = SceneObject.BfSearch<BitmapTextSceneObject>("doubloon_count");
        }

        /// <summary>
        /// Writes to _doubloonsTxt, which is found in Initialize, so Initialize must run first.
        /// </summary>
        public void Init(int doubloonCount, long totalWin)
        {
            base.Init(totalWin);
            _doubloonsTxt.TextRenderer.Text = doubloonCount.ToString();
        }
    }
}

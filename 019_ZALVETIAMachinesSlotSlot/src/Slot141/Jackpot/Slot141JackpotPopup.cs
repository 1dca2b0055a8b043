using Evtero.Components;
using Evtero.Utils;
using ReelsEngine.V2ToV3Migration;
using ZALVETIA.Machines.Shared.Slot.Components.PopupsComponents.InnerJackpot;
using ZALVETIA.Machines.Slot.EnvironmentComponents;

namespace ZALVETIA.Machines.Slot.Slot.Slot141.Jackpot
{
    /// <summary>
    /// The jackpot panels' win popup (the jackpot scene the jackpot machines beside it show): the win and the count
    /// (of the jackpot icons, or the jackpot) its caller gives.
    /// </summary>
    internal class Slot141JackpotPopup : InnerJackpotPopupWithSkip
    {
        private GameComponent _countText;

        public Slot141JackpotPopup(MachineEnvironment machineEnvironment)
            : base(machineEnvironment, "slot/popups/doubloon_jackpot/scene.object")
        {
        }

        protected override void Initialize()
        {
            base.Initialize();
            _countText = SceneObject.BfSearch("doubloon_count");
        }

        public void Init(int count, long totalWin)
        {
            base.Init(totalWin);
            if (_countText != null)
            {
                _countText.GetFormattedTextLine().Text = count.ToString();
            }
        }
    }
}

/*
 * Adapts the jackpot tooltip for the "btn_jackpot" button. It shows on start only when the current
 * response has no free spins and is not a bonus, and it builds a Slot137 tooltip with the cheat
 * area and the value 10000. It also mirrors the footer's big-button enable state onto the button.
 */
using Evtero.Ext;
using ZALVETIA.Machines.Slot.Components.JackpotTooltip;
using ZALVETIA.Machines.Slot.Slot.Slot137.Jackpot;
using ReelsEngine.BaseGame;
using ReelsEngine.BaseGame.GameStateMachine.States;
using ReelsEngine.BaseGame.ReelNetAPI;
using ReelsEngine.V2ToV3Migration;

namespace ZALVETIA.Machines.Slot.Slot.Slot163
{
    internal class Slot163JackpotTooltipComponent : JackpotTooltipComponent
    {
        protected override bool ShowOnStartCondition
        {
            get { return GameStateMachine.Stop.CurrentResponse.FreeSpins.Count == 0 && !GameStateMachine.Stop.CurrentResponse.IsBonus; }
        }

        public Slot163JackpotTooltipComponent() : base("btn_jackpot")
        {
        }

        public override void Initialize()
        {
            base.Initialize();
            // Subscribed in Initialize rather than Subscribe; Unsubscribe checks Footer for null
            // before detaching.
            MachineEnvironment.Footer.OnBigButtonsEnableChanged += EnablePopupButton;
        }

        public override void Unsubscribe()
        {
            if (MachineEnvironment.Footer != null)
            {
                MachineEnvironment.Footer.OnBigButtonsEnableChanged -= EnablePopupButton;
            }
            base.Unsubscribe();
        }

        protected override JackpotTooltip CreateTooltip(Evtero.Components.GameComponent button, Evtero.Components.GameComponent tooltip)
        {
            return new Slot137JackpotTooltip(Game, button, tooltip, MachineEnvironment.CheatArea, 10000);
        }

        private void EnablePopupButton(bool enabled)
        {
            _button.SetIsTouchable(enabled);
            // Posts "up" when enabled and "dis" otherwise, so the button's look follows its
            // touchability.
            _button.PostStateMachineEvent(enabled ? "up" : "dis");
        }
    }
}

/*
 * Jackpot info tooltip whose button follows the footer's big-button enable state. Initialize
 * subscribes after base setup, and Unsubscribe detaches before base teardown, so the two calls
 * must be paired.
 */
using ZALVETIA.Machines.Core.BaseGame;
using ZALVETIA.Machines.Shared.Slot.CheatArea.AreaHolder;
using ZALVETIA.Machines.Shared.Slot.Components.InfoTooltip;
using ZALVETIA.Machines.Slot.Slot.Slot137.Jackpot;
using Evtero.Ext;
using Evtero.Scene.V3;
using Evtero.Scene.V3.Widgets;
using System.Threading.Tasks;
using ReelsEngine.BaseGame;

namespace ZALVETIA.Machines.Slot.Slot.Slot179
{
    class Slot179JackpotTooltipComponent : InfoTooltipComponent
    {
        /// <summary>
        /// Auto-show applies only when the current stop response has no free spins and is not a
        /// bonus.
        /// </summary>
        protected override bool ShowOnStartCondition => GameStateMachine.Stop.CurrentResponse.FreeSpins.Count == 0 && !GameStateMachine.Stop.CurrentResponse.IsBonus;

        public Slot179JackpotTooltipComponent(ITouchAreaProvider touchAreaProvider, string buttonId = "btn_jackpot") : base(touchAreaProvider, buttonId)
        {
        }

        public override void Initialize()
        {
            base.Initialize();
            MachineEnvironment.Footer.OnBigButtonsEnableChanged += EnablePopupButton;
        }

        public override void Unsubscribe()
        {
            // The footer may already be gone at teardown, so detaching is skipped when it is null.
            if (MachineEnvironment.Footer != null)
            {
                MachineEnvironment.Footer.OnBigButtonsEnableChanged -= EnablePopupButton;
            }
            base.Unsubscribe();
        }

        protected override Task<InfoTooltip> CreateTooltipAsync(AbstractButtonNode button, ControlNode tooltip)
        {
            // The tooltip is built synchronously, and Task.FromResult only satisfies the async
            // override.
            return
                Task.FromResult<InfoTooltip>(new Slot137InfoTooltip(((GameEnvironment)MachineEnvironment).Game, button, tooltip, TouchAreaProvider.TouchArea, 10000));
        }

        private void EnablePopupButton(bool enabled)
        {
            // For example, enabled false sets Disabled true and posts "dis", while true posts
            // "up".
            _button.Disabled = !enabled;
            _button.PostStateMachineEvent(enabled ? "up" : "dis");
        }
    }
}

namespace ZALVETIA.Machines.Slot.Slot.Slot162
{
    using ZALVETIA.Machines.Slot.Components.JackpotTooltip;
    using ZALVETIA.Machines.Slot.Slot.Slot137.Jackpot;
    using ZALVETIA.Machines.Slot.Slot.Slot141.Denomination;
    using ZALVETIA.Machines.Slot.SlotCommon.Slot162;
    using Evtero.Components;
    using Slots.Common;

    // On the older tooltip (the jackpot button's tooltip of the slot scene), with 141's start condition: 141's own
    // tooltip now stands on the newer info tooltip, which has no CreateTooltip to override.
    internal class Slot162JackpotTooltipComponent : JackpotTooltipComponent
    {
        private readonly Slot162CustomConfig _customConfig;

        public Slot162JackpotTooltipComponent(Slot162CustomConfig customConfig) : base("btn_jackpot")
        {
            _customConfig = customConfig;
        }

        protected override bool ShowOnStartCondition => GameStateMachine.Stop.CurrentResponse.FreeSpins.Count == 0;

        /// <summary>
        /// Uses a tooltip that hides after a delay taken from the custom config.
        /// </summary>
        protected override JackpotTooltip CreateTooltip(GameComponent button, GameComponent tooltip)
        {
            return new Slot137JackpotTooltip(MachineEnvironment.Game, button, tooltip, MachineEnvironment.CheatArea, _customConfig.TooltipHideTime);
        }
    }
}

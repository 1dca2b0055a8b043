namespace ZALVETIA.Machines.Slot.Slot.Slot162
{
    using ZALVETIA.Machines.Slot.Components.JackpotTooltip;
    using ZALVETIA.Machines.Slot.Slot.Slot137.Jackpot;
    using ZALVETIA.Machines.Slot.Slot.Slot141.Denomination;
    using ZALVETIA.Machines.Slot.SlotCommon.Slot162;
    using Evtero.Components;
    using Slots.Common;

    internal class Slot162JackpotTooltipComponent : Slot141TooltipComponent
    {
        private readonly Slot162CustomConfig _customConfig;

        public Slot162JackpotTooltipComponent(Slot162CustomConfig customConfig)
        {
            _customConfig = customConfig;
        }

        /// <summary>
        /// Uses a tooltip that hides after a delay taken from the custom config.
        /// </summary>
        protected override JackpotTooltip CreateTooltip(GameComponent button, GameComponent tooltip)
        {
            return new Slot137JackpotTooltip(MachineEnvironment.Game, button, tooltip, MachineEnvironment.CheatArea, _customConfig.TooltipHideTime);
        }
    }
}

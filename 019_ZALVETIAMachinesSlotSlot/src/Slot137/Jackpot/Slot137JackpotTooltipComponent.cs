using System.Threading.Tasks;
using Evtero.Ext;
using Evtero.Scene.V3;
using Evtero.Scene.V3.Widgets;
using Slots.Common.Utils;
using ZALVETIA.Machines.Shared.Slot.CheatArea.AreaHolder;
using ZALVETIA.Machines.Shared.Slot.Components.InfoTooltip;
using ZALVETIA.Machines.Slot.Common.Infra;

namespace ZALVETIA.Machines.Slot.Slot.Slot137.Jackpot
{
    /// <summary>
    /// The jackpot button's tooltip of machine 137 and the machines built on it (160, 167, 382): the tooltip shows the
    /// bet's denomination in its text node, and the button can be held disabled by several callers at once
    /// (<see cref="_enableAction"/>: machine 167 holds it while its slot is locked).
    /// </summary>
    public class Slot137JackpotTooltipComponent : InfoTooltipComponent
    {
        private readonly string _denominationId;
        protected readonly HoldAction _enableAction;

        /// <param name="denominationId">The tooltip's text node that shows the bet; null where the tooltip shows none.</param>
        public Slot137JackpotTooltipComponent(ITouchAreaProvider touchAreaProvider, string denominationId,
            string buttonId = "btn_jackpot")
            : base(touchAreaProvider, buttonId)
        {
            _denominationId = denominationId;
            _enableAction = new HoldAction(() => EnableButton(false), () => EnableButton(true));
        }

        protected override Task<InfoTooltip> CreateTooltipAsync(AbstractButtonNode button, ControlNode tooltip)
        {
            SetTooltipDenomination(tooltip);
            return base.CreateTooltipAsync(button, tooltip);
        }

        /// <summary>Writes the bet's total into the tooltip's denomination node.</summary>
        protected virtual void SetTooltipDenomination(AbstractNode tooltip)
        {
            var text = _denominationId == null ? null : tooltip?.FindById<BitmapTextNode>(_denominationId);
            if (text != null && MachineEnvironment.BetManager != null)
            {
                text.ChangeText(MachineEnvironment.BetManager.TotalFeatureValue.ToShortenedString(3));
            }
        }

        private void EnableButton(bool enabled)
        {
            if (_button == null)
            {
                return;
            }

            _button.Disabled = !enabled;
            _button.PostStateMachineEvent(enabled ? "up" : "dis");
        }
    }
}

/*
 * Scatter pay for this slot that adds nothing to ScatterPay; its constructor passes environment,
 * footer, game and scatter type straight to the base.
 */
using ZALVETIA.Machines.Slot.EnvironmentComponents;
using ZALVETIA.Machines.Slot.Footer;
using ZALVETIA.Machines.Slot.SlotCommon;
using Evtero;
using Evtero.Actions;
using Evtero.Actions.Interval;
using Evtero.Components;
using Evtero.Utils;

using static ZALVETIA.Machines.Slot.SlotCommon.ScatterPayProcessorBase;

namespace ZALVETIA.Machines.Slot.Slot.Slot68
{
    class Slot68ScatterPay : ScatterPay
    {
        public Slot68ScatterPay(MachineEnvironment env, FooterComponent footerComponent, Evtero.Game game, ScatterType scatterType)
            : base(env, footerComponent, game, scatterType)
        {
        }
    }
}

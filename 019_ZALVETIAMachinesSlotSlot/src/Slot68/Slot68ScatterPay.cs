using ZALVETIA.Machines.Slot.EnvironmentComponents;
using ZALVETIA.Machines.Slot.ErrorHandling;
using ZALVETIA.Machines.Slot.Footer;
using ZALVETIA.Machines.Slot.Report;
using ZALVETIA.Machines.Slot.SlotCommon;
using ZALVETIA.Machines.Slot.States.Progressives;
using ZALVETIA.Machines.Slot.Threads;
using Evtero;
using Evtero.Actions;
using Evtero.Actions.Interval;
using Evtero.Components;
using Evtero.Content.Resource;
using Evtero.Utils;

using static ZALVETIA.Machines.Slot.SlotCommon.ScatterPayProcessorBase;

namespace ZALVETIA.Machines.Slot.Slot.Slot68
{
    /// <summary>
    /// Adds nothing to ScatterPay. The constructor passes every argument straight through, so any
    /// change in behaviour belongs in the base class.
    /// </summary>
    class Slot68ScatterPay : ScatterPay
    {
        public Slot68ScatterPay(MachineEnvironment env, FooterComponent footerComponent, Evtero.Game game, ScatterType scatterType)
            : base(env, footerComponent, game, scatterType)
        {
        }
    }
}

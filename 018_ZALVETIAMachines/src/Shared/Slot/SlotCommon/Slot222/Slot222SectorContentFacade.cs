/*
 * Wheel sector facade whose win and jackpot animations post state machine events to the sector
 * node, and that does nothing when no sector node exists.
 */
namespace ZALVETIA.Machines.Shared.Slot.SlotCommon.Slot222
{
    using ZALVETIA.Machines.Slot.Wheel.SectorContent;
    using System;
    using System.Threading.Tasks;
    using Minigames.Common;
    using Evtero.Ext;
    using Evtero.Scene.V3;

    public class Slot222SectorContentFacade : SectorContentFacade, IWheelSectorContent
    {
        public Slot222SectorContentFacade(IWheelSectorContent content,
                                          ControlNode sectorObject,
                                          AbstractTextRendererNode sectorTextObject,
                                          Func<long, string> format,
                                          string contentTypeStateTemplate = "sector_{0}")
            : base(content, sectorObject, sectorTextObject, format, contentTypeStateTemplate)
        {
        }

        /// <summary>
        /// Re-listing IWheelSectorContent makes interface calls use these new methods, while calls
        /// through a SectorContentFacade reference still reach the base ones.
        /// </summary>
        public new Task TriggerWinAsync()
        {
            return SectorObject != null
                ? SectorObject.PostStateMachineEventAsync("anim")
                : Task.CompletedTask;
        }

        /// <summary>
        /// Posts "show_{state}" to both the jackpot background and text children and completes when
        /// both finish; for example, state 2 sends "show_2".
        /// </summary>
        public new Task SetJackpotWinStateAsync(int state)
        {
            return SectorObject == null
                ? Task.CompletedTask
                : Task.WhenAll(SectorObject.FindById<AbstractNode>("current_jackpot_bg")
                                           .PostStateMachineEventAsync($"show_{state}"),
                               SectorObject.FindById<AbstractNode>("current_jackpot_text")
                                           .PostStateMachineEventAsync($"show_{state}"));
        }
    }
}

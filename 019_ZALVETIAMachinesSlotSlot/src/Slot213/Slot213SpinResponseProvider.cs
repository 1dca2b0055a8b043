/*
 * Post-processes each converted Slot213 spin response by rewriting visible icons before it is
 * returned. When a transparent icon is on screen, just-added sticky positions get the rock icon.
 * When free spins are present, scatter-wild icons are shown as plain scatters.
 */
using System.Collections.Generic;
using ZALVETIA.Machines.Shared.Slot.SlotCommon.Slot213;
using ZALVETIA.Machines.Slot.Slot.Slot213;
using ZALVETIA.Machines.Slot.ReelNetAPI.Providers;
using ReelsEngine;
using ReelsEngine.BaseGame;
using ReelsEngine.BaseGame.ReelNetAPI;
using Slots.Common.API.Model.Machine;

namespace ZALVETIA.Machines.Slot.Slot.Slot213
{
    class Slot213SpinResponseProvider : SpinResponseProvider
    {
        private readonly Slot213Config _slotConfig;

        public Slot213SpinResponseProvider(Slot213Config slotConfig)
        {
            _slotConfig = slotConfig;
        }

        public override SpinResponse ConvertObject(SpinGameResponse obj)
        {
            var response = base.ConvertObject(obj);

            if (response.FindIcons(_slotConfig.Regular.TransparentIcon).Count > 0)
            {
                foreach (var sticky in response.GetStickyStatesFeature())
                {
                    if (sticky.RockState == "JUST_ADDED")
                    {
                        response.ViewReels[sticky.PositionId % _slotConfig.ReelsCount][sticky.PositionId / _slotConfig.ReelsCount] = _slotConfig.Regular.RockIcon;
                    }
                }
            }

            IList<IconIndex> scatterWilds = response.FindIcons(_slotConfig.Regular.ScatterWildIcon);
            // Both conditions are needed; without free spins the scatter-wild icons stay
            // unchanged.
            if (response.FreeSpins.Count > 0 && scatterWilds.Count > 0)
            {
                foreach (IconIndex item in scatterWilds)
                {
                    response.ViewReels[item.Reel][item.Line] = _slotConfig.Regular.ScatterIconId;
                }
            }

            return response;
        }
    }
}

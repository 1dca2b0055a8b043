/*
 * Converts spin responses through the base provider, then runs IconConverter.TransformReel on each
 * view reel. Lone or three-long runs of icon 12 at reel ends therefore show as icon 3. A null
 * ViewReels is left as is, and each reel needs four entries.
 */
using System.Collections.Generic;
using ZALVETIA.Machines.Slot.ReelNetAPI.Providers;
using ZALVETIA.Machines.Slot.SlotCommon;
using ReelsEngine.BaseGame.ReelNetAPI;
using Slots.Common.API.Model.Machine;


namespace ZALVETIA.Machines.Slot.Slot.Slot93
{
    public class Slot93SpinResponseProvider : SpinResponseProvider
    {
        public override SpinResponse ConvertObject(SpinGameResponse response)
        {
            SpinResponse result = base.ConvertObject(response);

            if (result.ViewReels != null)
            {
                List<List<int>> newReels = result.ViewReels;

                for (int i = 0; i < newReels.Count; ++i)
                {
                    IconConverter.TransformReel(newReels[i]);
                }
            }

            return result;
        }
    }
}

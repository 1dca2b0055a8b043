/*
 * Converts start game responses, then applies IconConverter to the spin response view reels and to
 * the initial reels. The initial reels are transposed, transformed list by list, then transposed
 * back. For example, 4 lists of 5 are handled as 5 lists of 4 and returned in their original
 * shape.
 */
using ZALVETIA.Machines.Slot.ReelNetAPI.Providers;
using ReelsEngine.BaseGame.ReelNetAPI;
using Slots.Common.API.Model.Machine;

namespace ZALVETIA.Machines.Slot.Slot.Slot93
{
    public class Slot93StartGameResponseProvider : StartGameResponseProvider
    {
        public override ReelsEngine.BaseGame.ReelNetAPI.StartGameResponse ConvertObject(Slots.Common.API.Model.Machine.StartGameResponse response)
        {
            ReelsEngine.BaseGame.ReelNetAPI.StartGameResponse result = base.ConvertObject(response);
                
            if (result.SpinResponse != null)
            {
                IconConverter.TransformReels(result.SpinResponse.ViewReels);
            }

            var reereels = IconConverter.FlipReels(result.InitialReels);

            IconConverter.TransformReels(reereels);

            result.InitialReels = IconConverter.FlipReels(reereels);

            return result;
        }
    }
}

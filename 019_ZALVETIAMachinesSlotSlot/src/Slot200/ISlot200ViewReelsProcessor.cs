/*
 * Declares operations on Slot200 spin responses: saving a response's original view reels, reading
 * them back as nested integer lists, and keeping only wilds that are new relative to a previous
 * response.
 */
using System.Collections.Generic;
using ReelsEngine.BaseGame.ReelNetAPI;

namespace ZALVETIA.Machines.Slot.Slot.Slot200
{
    public interface ISlot200ViewReelsProcessor
    {
        void LeaveOnlyNewWilds(SpinResponse response, SpinResponse previousResponse);
        void SaveOriginalViewReels(SpinResponse response);
        List<List<int>> GetOriginalViewReels();
    }
}

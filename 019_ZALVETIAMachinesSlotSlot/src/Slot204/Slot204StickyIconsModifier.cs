using ReelsEngine.BaseGame.ReelNetAPI;
using ZALVETIA.Machines.Shared.Slot.ReponseModifiers;

namespace ZALVETIA.Machines.Slot.Slot.Slot204
{
    /// <summary>
    /// Machine 204's answers as its game state machine's component takes them (its re-spins'
    /// detectors count the sticky cells): a re-spin's view keeps the icons of the cells the answer before it held
    /// sticky (an invented reading: no file tells what 204's modifier rewrites).
    /// </summary>
    internal class Slot204StickyIconsModifier : IResponseModifier<SpinResponse>
    {
        public void Modify(SpinResponse response, SpinResponse previousResponse)
        {
            // Only an answer after one with re-spins left is a re-spin.
            if (previousResponse == null || previousResponse.ReSpinCount <= 0 || response.ViewReels == null)
            {
                return;
            }

            foreach (var cell in previousResponse.FromStickyIndexes(previousResponse.ViewReels.Count))
            {
                response.ViewReels[cell.Reel][cell.Line] = cell.DrawableIndex;
            }
        }
    }
}

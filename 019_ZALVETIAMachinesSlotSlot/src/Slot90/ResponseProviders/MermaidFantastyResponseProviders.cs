/*
 * Post-processes server responses after the base conversion. The spin converter fixes zero cells
 * and shifts girl icons on the first three view reels. The start-game converter replaces scatters
 * and shifts girl icons in the first three entries of each initial and spun reel list. Girl icons
 * 3 to 5 become 23 to 25, which is still within MAX_ICON_INDEX, so the enumerator keeps them.
 */
using System.Collections.Generic;
using System.Linq;
using Slots.Common.API.Model.Machine;
using ReelsEngine.BaseGame.ReelNetAPI;
using ZALVETIA.Machines.Slot.ReelNetAPI.Providers;
using ZALVETIA.Machines.Slot.Slot.Slot90;

namespace ZALVETIA.Machines.Slot.Slot.Slot90.ResponseProviders
{
    public class MermaidFantastySpinResponseProvider : SpinResponseProvider
    {
        public override SpinResponse ConvertObject(SpinGameResponse response)
        {
            var spinResponse = base.ConvertObject(response);
            ChangeViewReels(spinResponse.ViewReels);
            return spinResponse;
        }

        private void ChangeViewReels(List<List<int>> viewReels)
        {
            if (viewReels == null)
                return;

            // SHORT_REELS.Length (3) bounds the reel loop, so only reels 0 to 2 change.
            for (int l = 0; l < MermaidFantasyConstats.SHORT_REELS.Length; l++)
            {
                for (int i = 0; i < viewReels[l].Count; i++)
                {
                    if (viewReels[l][i] == 0)
                    {
                        // A zero at row 3, followed by a scatter at row 4 but not at row 5,
                        // becomes a scatter; every other zero becomes a random ordinary icon. Row
                        // 5 must exist for this check.
                        if (i == MermaidFantasyConstats.SHORT_REELS.Length && viewReels[l][i + 1] == 1 && viewReels[l][i + 2] != 1)
                            viewReels[l][i] = MermaidFantasyConstats.SCATTER_INDEX;
                        else
                            viewReels[l][i] = MermaidFantasyUtils.GetRandomIndex();
                    }

                    // Runs after the zero replacement. Random icons 6 to 14 are never girl icons,
                    // so only girl icons from the server are shifted.
                    if (MermaidFantasyConstats.GIRL_INDEXES.Contains(viewReels[l][i]))
                        viewReels[l][i] += MermaidFantasyConstats.OFFSET_GIRL_ICON;
                }
            }

        }
    }
    class MermaidFantastyStartGameResponseProvider : StartGameResponseProvider
    {
        public override ReelsEngine.BaseGame.ReelNetAPI.StartGameResponse ConvertObject(Slots.Common.API.Model.Machine.StartGameResponse response)
        {
            var spinResponse = base.ConvertObject(response);

            // Scatters are replaced before the girl shift, and only InitialReels gets the scatter
            // replacement.
            ChangeIconsOnShortInitReels(spinResponse.InitialReels);
            ChangeIconsOnShortReels(spinResponse.InitialReels);
            ChangeIconsOnShortReels(spinResponse.SpinedReels);

            return spinResponse;
        }

        /// <summary>
        /// Replaces scatters in the first three entries of each inner list with random ordinary
        /// icons.
        /// </summary>
        private void ChangeIconsOnShortInitReels(List<List<int>> spinedReels)
        {
            if (spinedReels == null)
                return;

            foreach (var spinedReel in spinedReels)
            {
                for (int i = 0; i < MermaidFantasyConstats.SHORT_REELS.Length; i++)
                {
                    if (spinedReel[i] == MermaidFantasyConstats.SCATTER_INDEX)
                        spinedReel[i] = MermaidFantasyUtils.GetRandomIndex();
                }
            }
        }

        /// <summary>
        /// Adds 20 to girl icons in the first three entries of each inner list.
        /// </summary>
        private void ChangeIconsOnShortReels(List<List<int>> spinedReels)
        {
            if (spinedReels == null)
                return;

            for (int indexReel = 0; indexReel < spinedReels.Count; indexReel++)
            {
                for (int index = 0; index < MermaidFantasyConstats.SHORT_REELS.Length; index++)
                {
                    if (MermaidFantasyConstats.GIRL_INDEXES.Contains(spinedReels[indexReel][index]))
                        spinedReels[indexReel][index] += MermaidFantasyConstats.OFFSET_GIRL_ICON;
                }
            }
        }
    }
}

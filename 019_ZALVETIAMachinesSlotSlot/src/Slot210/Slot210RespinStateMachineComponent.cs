/*
 * Respin state machine that rewrites the icons of each view reel in the server response, in place,
 * before passing the response on. For every reel it applies at most one of three rules in order,
 * depending on whether the reel is in the short-reel set and where tall icons sit. The rules are
 * copying a tall icon into the top cell, inserting icon id 2, or filling the top cell of a short
 * reel with a random low icon.
 */
namespace ZALVETIA.Machines.Slot.Slot.Slot210
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading.Tasks;
    using ZALVETIA.Machines.Slot.RespinsSlot;
    using ReelsEngine.BaseGame.ReelNetAPI;

    internal class Slot210RespinStateMachineComponent : RespinStateMachineComponent
    {
        private readonly Random _rnd = new Random();

        public override async Task<SpinResponse> DoRequest()
        {
            var response = await base.DoRequest();
            // A null response is returned without any changes.
            if (response != null)
            {
                for (var reel = 0; reel < response.ViewReels.Count; reel++)
                {
                    this.UpdateReelIcons(reel, response.ViewReels[reel]);
                }
            }

            return response;
        }

        private void UpdateReelIcons(int reel, List<int> icons)
        {
            var isShortReel = Slot210Constants.ShortReels.Contains(reel);

            // Short reels need at least four icons here because index 3 is read. Other reels need
            // at least two.
            if (this.ShouldSubstituteEmptyWithTall(isShortReel, icons))
            {
                // For example, if 7 is in TallIconsIds, the short reel [5, 7, 7, 3] becomes [7, 7,
                // 7, 3].
                icons[0] = icons[1];
            }
            else if (this.IsOneCellFromTall(isShortReel, icons))
            {
                if (isShortReel)
                {
                    icons[1] = 2;
                    icons[0] = this.GenLowIcon();
                }
                else
                {
                    icons[0] = 2;
                }
            }
            else if (isShortReel)
            {
                icons[0] = this.GenLowIcon();
            }
        }

        private int GenLowIcon()
        {
            // Random.Next(n) yields an index in the range 0 to n-1, so each low icon is equally
            // likely.
            var iconIndex = this._rnd.Next(Slot210Constants.LowIconIds.Length);
            return Slot210Constants.LowIconIds[iconIndex];
        }

        private bool IsOneCellFromTall(bool isShortReel, List<int> reel)
        {
            // Short reels check from cell 1 and other reels from cell 0. The result is true when
            // that cell is tall and the cell below it is not.
            var offset = isShortReel ? 1 : 0;
            return Slot210Constants.TallIconsIds.Contains(reel[offset]) &&
                   !Slot210Constants.TallIconsIds.Contains(reel[offset + 1]);
        }

        private bool ShouldSubstituteEmptyWithTall(bool isShortReel, List<int> reel)
        {
            return isShortReel && reel[1] == reel[2] && reel[1] != reel[3] &&
                   Slot210Constants.TallIconsIds.Contains(reel[1]);
        }
    }
}

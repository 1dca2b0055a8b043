namespace ZALVETIA.Machines.Slot.Slot.Slot200
{
    using System.Collections.Generic;
    using System.Linq;
    using ReelsEngine.BaseGame.ReelNetAPI;

    public class Slot200ViewReelsProcessor : ISlot200ViewReelsProcessor
    {
        private List<List<int>> _originalReels;

        // The answer before's reels as the server told them: LeaveOnlyNewWilds blanks each answer in place.
        private List<List<int>> _previousOriginalReels;

        public void SaveOriginalViewReels(SpinResponse response)
        {
            // Each reel is copied, so later in-place edits of the response do not change the saved
            // grid.
            this._previousOriginalReels = this._originalReels;
            this._originalReels = response.ViewReels.Select(x => new List<int>(x.ToArray())).ToList();
        }

        public List<List<int>> GetOriginalViewReels()
        {
            return this._originalReels;
        }

        /// <summary>
        /// Edits response.ViewReels in place so that only wilds which were not at the same cell in
        /// previousResponse, as saved before it was edited, remain; every other cell becomes 20. The two
        /// responses must have the same reel and line sizes.
        /// </summary>
        public void LeaveOnlyNewWilds(SpinResponse response, SpinResponse previousResponse)
        {
            var reels = response.ViewReels;
            var previousReels = this._previousOriginalReels ?? previousResponse.ViewReels;

            for (int i = 0; i < reels.Count; i++)
            {
                for (int j = 0; j < reels[i].Count; j++)
                {
                    if (reels[i][j] != 2)
                    {
                        reels[i][j] = 20;
                    }
                    else if (previousReels[i][j] == 2)
                    {
                        reels[i][j] = 20;
                    }
                }
            }
        }
    }
}

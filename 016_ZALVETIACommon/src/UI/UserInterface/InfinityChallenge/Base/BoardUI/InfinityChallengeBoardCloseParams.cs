/*
 * Carries the result of closing a board: whether to close the feature as well, and which board
 * type it was.
 */
using ZALVETIA.Common.Model.Challenges.Infinity;

namespace ZALVETIA.Common.UI.UserInterface.InfinityChallenge.Base.BoardUI
{
    public class InfinityChallengeBoardCloseParams
    {
        public bool CloseFeature { get; set; }
        public InfinityChallengeBoardType BoardType { get; set; }
    }
}

using System.Collections.Generic;
using Slots.Common.API.Model.Challenges;

namespace ZALVETIA.Common.Model.Challenges
{
    /// <summary>
    /// What the challenge center shows besides the challenges: which tabs are locked.
    /// </summary>
    public class ChallengeCenterInfo
    {
        public List<ChallengeLockButtonInfo> LockButtonInfo { get; set; } = new List<ChallengeLockButtonInfo>();
    }

    /// <summary>
    /// A locked tab of the challenge center: its challenge type and the medals that open it.
    /// </summary>
    public class ChallengeLockButtonInfo
    {
        public ChallengeType Type { get; set; }

        public int MedalCount { get; set; }
    }
}

using Slots.Common.API.Model.Challenges;

namespace ZALVETIA.Common.UserInterface.Challenges
{
    /// <summary>
    /// A mission of a challenge group made progress (the mission by its rule id).
    /// </summary>
    public class UpdateIndicatorProgressEvent
    {
        public UpdateIndicatorProgressEvent(ChallengesGroup challengesGroup, int ruleId, double progressValue)
        {
            ChallengesGroup = challengesGroup;
            RuleId = ruleId;
            ProgressValue = progressValue;
        }

        public ChallengesGroup ChallengesGroup { get; }

        public int RuleId { get; }

        public double ProgressValue { get; }
    }
}

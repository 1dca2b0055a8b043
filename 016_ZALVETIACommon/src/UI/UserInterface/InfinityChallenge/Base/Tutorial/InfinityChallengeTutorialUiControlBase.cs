using ZALVETIA.Common.Model.Challenges;
using ZALVETIA.Common.Model.Challenges.Infinity;
using ZALVETIA.Common.UserInterface;
using Evtero.Scene.V3;
using Slots.Common.Scene;

namespace ZALVETIA.Common.UI.UserInterface.InfinityChallenge.Base.Tutorial
{
    /// <summary>
    /// Default tutorial page with no reward content and no data handling; derived pages override
    /// InitializeReward.
    /// </summary>
    public class InfinityChallengeTutorialUiControlBase : ScrollItemUiControl, IInfinityChallengeTutorialUiControl
    {
        public InfinityChallengeTutorialUiControlBase(ContainerNode node) : base(node)
        {
        }

        public virtual void InitializeReward(IChallengesImageManager imageManager, BoardReward reward)
        {
        }

        public void SetData(object model)
        {
        }
    }
}

using ZALVETIA.Common.Model.Challenges;
using ZALVETIA.Common.Model.Challenges.Infinity;
using ZALVETIA.Common.UserInterface;
using Evtero.Scene.V3;
using Slots.Common.Models;
using Slots.Common.Scene;
using Slots.Common.Scene.Resources;

namespace ZALVETIA.Common.UI.UserInterface.InfinityChallenge.Base.Tutorial
{
    /// <summary>
    /// Default tutorial page with no reward content and no data handling; derived pages override
    /// InitializeReward. Its scene is the infinity game's page of its number.
    /// </summary>
    [SceneResource("FourElementsInfinity/Tutorial/page{1}.object")]
    public class InfinityChallengeTutorialUiControlBase : ScrollItemUiControl, IInfinityChallengeTutorialUiControl, IDataView<object>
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

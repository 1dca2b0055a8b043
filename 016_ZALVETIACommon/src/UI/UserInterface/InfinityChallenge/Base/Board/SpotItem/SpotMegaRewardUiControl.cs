/*
 * Shows a mega reward spot that takes its whole appearance from its scene resource. Every spot
 * item method accepts its argument and does nothing, and InitializeAsync returns an already
 * completed task, so the board can treat the spot like any other.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using ZALVETIA.Common.Model.Challenges.Infinity;
using ZALVETIA.Common.UI.UserInterface.BenefitIcons.SpecialItems;
using ZALVETIA.Common.UI.UserInterface.BoardGames.Board.SpotItem;
using Evtero.Scene.V3;
using Slots.Common.Scene.Resources;
using Slots.Common.Screen;

namespace ZALVETIA.Common.UI.UserInterface.InfinityChallenge.Base.Board.SpotItem
{
    [DynamicSceneResource("{InfinityCommon}/BoardCommon/spotMegaReward.object")]
    [NotUniquePerMoment(2)]
    public class SpotMegaRewardUiControl : UiControl, IInfinityChallengeBoardSpotItem, IBoardGameSpotItem
    {
        public SpotMegaRewardUiControl(AbstractNode rootNode) : base(rootNode) { }
        /// <summary>
        /// The new modifier hides the inherited Node member and hands back this control as its
        /// container node.
        /// </summary>
        public new ContainerNode Node => this;

        #region Implementation of IBoardGameSpotItem

        public Task InitializeAsync(InternalSpotInfo spotInfo) => Task.CompletedTask;
        public void InitializeSpecialItemBadgeAsync(List<AlbumSpecialItemBadgeUiControl> itemBadgeUiControls) { }

        #endregion

        public void InitializeDynamicAssets(SpotItemDynamicAssets assets) { }

        protected override void InitializeComponents() {
            base.InitializeComponents();
        }
    }
}

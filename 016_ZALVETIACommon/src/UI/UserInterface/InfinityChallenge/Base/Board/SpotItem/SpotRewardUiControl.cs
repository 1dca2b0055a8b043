/*
 * Shows a reward spot by placing the reward spot image from the dynamic assets into its icon
 * holder. Spot info and special item badges are ignored. InitializeComponents finds the holder, so
 * it has to run before InitializeDynamicAssets.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using ZALVETIA.Common.Model.Challenges.Infinity;
using ZALVETIA.Common.UI.UserInterface.BenefitIcons.SpecialItems;
using ZALVETIA.Common.UI.UserInterface.BoardGames.Board.SpotItem;
using Evtero.Scene.V3;
using Slots.Common.Screen;
using Slots.Common.Scene.Resources;

namespace ZALVETIA.Common.UI.UserInterface.InfinityChallenge.Base.Board.SpotItem
{
    [DynamicSceneResource("{InfinityCommon}/BoardCommon/spotReward.object")]
    [NotUniquePerMoment(30)]
    public class SpotRewardUiControl : UiControl, IInfinityChallengeBoardSpotItem, IBoardGameSpotItem {
        #region Resources

        /// <summary>
        /// Receives the reward spot image. It stays null until InitializeComponents runs.
        /// </summary>
        protected ControlNode _rewardIconHolder;

        #endregion

        public SpotRewardUiControl(AbstractNode rootNode) : base(rootNode) { }
        public new ContainerNode Node => this;

        #region Implementation of IBoardGameSpotItem

        public Task InitializeAsync(InternalSpotInfo spotInfo) => Task.CompletedTask;
        public void InitializeSpecialItemBadgeAsync(List<AlbumSpecialItemBadgeUiControl> itemBadgeUiControls) { }

        #endregion

        public void InitializeDynamicAssets(SpotItemDynamicAssets assets) {
            // A null assets object skips the call. SetSingleChild receives the reward image
            // together with the holder meant to contain it.
            assets?.SetSingleChild(
                assets.RewardSpot,
                _rewardIconHolder
            );
        }

        protected override void InitializeComponents() {
            // The holder is looked up before the base initialization runs.
            _rewardIconHolder = _sceneObject.FindById<ControlNode>("rewardIconHolder");
            base.InitializeComponents();
        }
    }
}

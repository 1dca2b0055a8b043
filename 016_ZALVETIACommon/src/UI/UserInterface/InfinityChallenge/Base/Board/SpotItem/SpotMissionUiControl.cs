/*
 * Shows a mission spot by putting the mission spot image from the dynamic assets into its icon
 * holder. Spot info and special item badges are ignored. The holder is found in
 * InitializeComponents, so InitializeDynamicAssets has to be called after it.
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
    [DynamicSceneResource("{InfinityCommon}/BoardCommon/spotMission.object")]
    [NotUniquePerMoment(30)]
    public class SpotMissionUiControl : UiControl, IInfinityChallengeBoardSpotItem, IBoardGameSpotItem {
        #region Resources
        
        /// <summary>
        /// Receives the mission spot image. It stays null until InitializeComponents runs.
        /// </summary>
        protected ControlNode _missionIconHolder;
        
        #endregion

        public SpotMissionUiControl(AbstractNode rootNode) : base(rootNode) { }
        public new ContainerNode Node => this;

        #region Implementation of IBoardGameSpotItem

        public Task InitializeAsync(InternalSpotInfo spotInfo) => Task.CompletedTask;
        public void InitializeSpecialItemBadgeAsync(List<AlbumSpecialItemBadgeUiControl> itemBadgeUiControls) { }
        
        #endregion

        public void InitializeDynamicAssets(SpotItemDynamicAssets assets) {
            // A null assets object skips the call entirely. SetSingleChild receives the mission
            // image and the holder that is to contain it.
            assets?.SetSingleChild(
                assets.MissionSpot,
                _missionIconHolder
            );
        }

        protected override void InitializeComponents() {
            // The holder is looked up before the base initialization runs.
            _missionIconHolder = _sceneObject.FindById<ControlNode>("missionIconHolder");
            base.InitializeComponents();
        }
    }
}

/*
 * Shows a mega mission spot whose look comes entirely from its scene resource. Spot info, special
 * item badges and dynamic assets are all accepted and ignored, and InitializeAsync returns an
 * already completed task. The members exist so the board can place this spot like any other spot
 * item.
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
    [DynamicSceneResource("{InfinityCommon}/BoardCommon/spotMegaMission.object")]
    [NotUniquePerMoment(2)]
    public class SpotMegaMissionUiControl : UiControl, IInfinityChallengeBoardSpotItem, IBoardGameSpotItem
    {
        public SpotMegaMissionUiControl(AbstractNode rootNode)
            : base(rootNode) {}

        /// <summary>
        /// The new modifier hides the inherited Node member and returns this control itself as the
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

/*
 * Shows a chest benefit on a board spot and stacks special item badges in a layout group. If the
 * spot holds a chest benefit, it asks the benefit icon factory for a large chest icon of that
 * collectible type and attaches the icon. InitializeComponents has to run before InitializeAsync
 * or InitializeSpecialItemBadgeAsync, because both use the nodes it looks up by id. Dynamic assets
 * are accepted and ignored.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Slots.Common.API.Model.Collectibles;
using ZALVETIA.Common.Model.Challenges.Infinity;
using ZALVETIA.Common.Model.DynamicAssets;
using ZALVETIA.Common.UI.UserInterface.BenefitIcons.Factory;
using ZALVETIA.Common.UI.UserInterface.BenefitIcons.SpecialItems;
using ZALVETIA.Common.UI.UserInterface.BoardGames.Board.SpotItem;
using ZALVETIA.Common.UI.UserInterface.Collectibles;
using ZALVETIA.Common.UserInterface.Popups.Buy.Coins;
using Evtero;
using Evtero.Ext;
using Evtero.Scene.V3;
using Evtero.Scene.V3.Layout;
using Slots.Common.Models;
using Slots.Common.Scene.Resources;
using Slots.Common.Screen;

namespace ZALVETIA.Common.UI.UserInterface.InfinityChallenge.Base.Board.SpotItem
{
    [DynamicSceneResource("{InfinityCommon}/BoardCommon/spotCollectibleBenefit.object")]
    [NotUniquePerMoment(30)]
    public class SpotCollectibleBenefitUiControl : UiControl, IInfinityChallengeBoardSpotItem, IBoardGameSpotItem {
        #region Resources

        protected ControlNode _collectibleBenefit;
        protected LinearLayoutGroupNode _itemsHolder;

        #endregion

        private readonly IBenefitIconsUiControlFactory _benefitIconsUiControlFactory;

        public SpotCollectibleBenefitUiControl(
            AbstractNode rootNode,
            IBenefitIconsUiControlFactory benefitIconsUiControlFactory) : base(rootNode) {
            _benefitIconsUiControlFactory = benefitIconsUiControlFactory;
        }

        public void InitializeDynamicAssets(SpotItemDynamicAssets assets) { }

        public ContainerNode Node => this;

        public Task InitializeAsync(InternalSpotInfo spotInfo) {
            // A null spot info, a null benefit or any benefit that is not a ChestInfo takes the
            // default branch and completes at once with nothing added.
            switch (spotInfo?.BenefitInfo) {
                // The chest's TypeId is cast directly to CollectibleType, so its numeric value has
                // to match the enum.
                case ChestInfo chestInfo: return SetChestTypeAsync((CollectibleType)chestInfo.TypeId);
                default: return Task.CompletedTask;
            }
        }

        public void InitializeSpecialItemBadgeAsync(List<AlbumSpecialItemBadgeUiControl> itemBadgeUiControls) {
            // A null or empty list is accepted and leaves the holder untouched.
            if (itemBadgeUiControls.IsNullOrEmpty()) {
                return;
            }

            foreach (var item in itemBadgeUiControls) {
                // Badges are added in list order. The holder is not cleared first, so a second
                // call adds to the badges already there.
                _itemsHolder.AddLayoutElementAsChild(item);
            }
        }

        private async Task SetChestTypeAsync(CollectibleType chestType) {
            var icon = await _benefitIconsUiControlFactory.GetBenefitIconUiControl(
                BenefitIconType.Chest, 
                (int)chestType, 
                BenefitIconUiControlSize.Large);

            // Each call adds another icon, and nothing here removes an earlier one.
            _collectibleBenefit.AddChild(icon);
        }

        protected override void InitializeComponents() {
            // Both nodes are read from the loaded scene object before the base initialization
            // runs.
            _collectibleBenefit = _sceneObject.FindById<ControlNode>("collectibleBenefit");
            _itemsHolder = _sceneObject.FindById<LinearLayoutGroupNode>("itemsHolder");
            base.InitializeComponents();
        }
    }
}

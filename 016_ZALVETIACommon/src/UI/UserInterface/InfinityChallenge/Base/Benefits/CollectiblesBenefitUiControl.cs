using System.Collections.Generic;
using System.Threading.Tasks;
using Evtero.Ext;
using Evtero.Scene.V3;
using Evtero.Scene.V3.Layout;
using Slots.Common.API.Model.Collectibles;
using Slots.Common.Scene.Resources;
using Slots.Common.Screen;
using ZALVETIA.Common.UI.UserInterface.BenefitIcons.Factory;
using ZALVETIA.Common.UI.UserInterface.BenefitIcons.SpecialItems;
using ZALVETIA.Common.UI.UserInterface.Collectibles;
using ZALVETIA.Common.UserInterface.Popups.Buy.Coins;

namespace ZALVETIA.Common.UI.UserInterface.InfinityChallenge.Base.Benefits
{
    /// <summary>
    /// A board game popup's collectibles benefit: the chest's icon and the special items' badges
    /// laid out beside it, as the board's collectible spot shows them.
    /// </summary>
    [DynamicSceneResource("{InfinityCommon}/BoardCommon/collectibleBenefit.object")]
    public class CollectiblesBenefitUiControl : UiControl, IPopupBenefitUiControl
    {
        protected ControlNode _collectibleBenefit;
        protected LinearLayoutGroupNode _itemsHolder;

        private readonly IBenefitIconsUiControlFactory _benefitIconsUiControlFactory;

        public CollectiblesBenefitUiControl(AbstractNode rootNode, IBenefitIconsUiControlFactory benefitIconsUiControlFactory)
            : base(rootNode)
        {
            _benefitIconsUiControlFactory = benefitIconsUiControlFactory;
        }

        public AbstractNode Node => this;

        /// <summary>
        /// The chest's large icon is added once the icon factory has made it.
        /// </summary>
        public async Task InitializeAsync(ChestInfo chestInfo)
        {
            var icon = await _benefitIconsUiControlFactory.GetBenefitIconUiControl(
                BenefitIconType.Chest,
                (int)(CollectibleType)chestInfo.TypeId,
                BenefitIconUiControlSize.Large);

            _collectibleBenefit.AddChild(icon);
        }

        /// <summary>
        /// Each badge is appended to the items' layout in list order; no badges leave it empty.
        /// </summary>
        public void InitializeSpecialItemBadgeAsync(List<AlbumSpecialItemBadgeUiControl> itemBadgeUiControls)
        {
            if (itemBadgeUiControls.IsNullOrEmpty())
            {
                return;
            }

            foreach (var item in itemBadgeUiControls)
            {
                _itemsHolder.AddLayoutElementAsChild(item);
            }
        }

        protected override void InitializeComponents()
        {
            _collectibleBenefit = _sceneObject.FindById<ControlNode>("collectibleBenefit");
            _itemsHolder = _sceneObject.FindById<LinearLayoutGroupNode>("itemsHolder");
            base.InitializeComponents();
        }
    }
}

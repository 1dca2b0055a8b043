/*
 * Board tile that shows a chest reward with a row of badges beside or under it. The factory
 * creates and initializes it, then its chest helper calls AttachChestIcon once and AttachBadgeIcon
 * once per badge. Both attach methods use the two nodes that InitializeComponents looks up from
 * the scene, so they must only be called after initialization.
 */
using ZALVETIA.Common.UI.UserInterface.BenefitIcons.Factory;
using Evtero.Scene.V3;
using Evtero.Scene.V3.Layout;
using Slots.Common.Scene.Resources;
using Slots.Common.Screen;

namespace ZALVETIA.Common.UI.UserInterface.LornetraChallenge.Base.Board
{
    [DynamicSceneResource("{SetInStone}/BoardCommon/spotCollectibleBenefit.object")]
    [NotUniquePerMoment(28)]
    public class BoardChestTileUiControl : UiControl, ICollectibleLayoutHolder
    {
        #region Fields

        protected ControlNode _collectibleBenefit;
        protected LinearLayoutGroupNode _itemsGrandHolder;

        #endregion


        #region Ctor

        public BoardChestTileUiControl(ContainerNode rootNode) : base(rootNode)
        {
        }

        #endregion


        #region ICollectibleLayoutHolder Implementation

        public void AttachChestIcon(UiControl chestIcon)
        {
            _collectibleBenefit.AddChild(chestIcon);
        }
        
        public void AttachBadgeIcon(LayoutElementUiControl badgeIcon)
        {
            // Badges go through the layout group's own add method, unlike the chest icon, which is
            // added as a plain child of its node.
            _itemsGrandHolder.AddLayoutElementAsChild(badgeIcon);
        }

        #endregion


        #region UiControl Implementation

        protected override void InitializeComponents()
        {
            // Both IDs must exist in the scene object; the attach methods use these fields without
            // checking them.
            _collectibleBenefit = _sceneObject.FindById<ControlNode>("collectibleBenefit");
            _itemsGrandHolder = _sceneObject.FindById<LinearLayoutGroupNode>("itemsGrandHolder");

            base.InitializeComponents();
        }

        #endregion
    }

}

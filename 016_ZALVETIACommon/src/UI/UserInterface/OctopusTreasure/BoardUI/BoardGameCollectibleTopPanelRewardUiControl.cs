/*
 * Holds the collectible reward in a board top panel. InitializeComponents finds two attachment
 * points by id: a linear layout group that takes badge icons and a control node that takes the
 * chest icon. Both attach methods depend on that lookup having run first, because until then the
 * holder fields are null.
 */
namespace ZALVETIA.Common.UI.UserInterface.OctopusTreasure.BoardUI
{
    using ZALVETIA.Common.UI.UserInterface.LornetraChallenge.Base.Board;
    using Evtero.Scene.V3;
    using Evtero.Scene.V3.Layout;
    using Slots.Common.Screen;
    using Slots.Common.Scene.Resources;

    [NotUniquePerMoment(2)]
    [DynamicSceneResource("{SetInStone}/BoardCommon/collectibleBenefit.object", default(SceneAspect))]
    public class BoardGameCollectibleTopPanelRewardUiControl : LayoutElementUiControl, ICollectibleLayoutHolder
    {
        public BoardGameCollectibleTopPanelRewardUiControl(BoundsLayoutElementNode node)
            : base(node)      
        {
        }

        protected ControlNode _collectibleBenefitHolder;
        protected LinearLayoutGroupNode _itemsHolder;

        /// <summary>
        /// Badges go in through AddLayoutElementAsChild, so the linear layout group positions them,
        /// and each call adds one more child.
        /// </summary>
        public void AttachBadgeIcon(LayoutElementUiControl badgeIcon)
        {
            _itemsHolder.AddLayoutElementAsChild(badgeIcon);
        }

        /// <summary>
        /// The chest goes to a different node than the badges, through a plain AddChild rather than
        /// the layout call.
        /// </summary>
        public void AttachChestIcon(UiControl chestIcon)
        {
            _collectibleBenefitHolder.AddChild(chestIcon);
        }

        protected override void InitializeComponents()
        {
            _collectibleBenefitHolder = _sceneObject.FindById<ControlNode>("collectibleBenefitHolder");
            _itemsHolder = _sceneObject.FindById<LinearLayoutGroupNode>("itemsHolder");
            base.InitializeComponents();           
        }
    }
}

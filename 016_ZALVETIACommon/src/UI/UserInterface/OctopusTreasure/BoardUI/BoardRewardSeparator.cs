/*
 * A separator control whose scene object is plus.object. It has no nodes or setters of its own,
 * and its InitializeComponents only calls the base.
 */
namespace ZALVETIA.Common.UI.UserInterface.OctopusTreasure.BoardUI
{
    using Evtero.Scene.V3;
    using Evtero.Scene.V3.Layout;
    using Slots.Common.Screen;
    using Slots.Common.Scene.Resources;
    
    /// <summary>
    /// Unlike the reward controls, this one passes 6 rather than 2 and loads from the
    /// OctopusTreasure root.
    /// </summary>
    [NotUniquePerMoment(6)]
    [DynamicSceneResource("{OctopusTreasure}/BoardCommon/plus.object", default(SceneAspect))]
    public class BoardRewardSeparator : LayoutElementUiControl 
    {
        public BoardRewardSeparator(BoundsLayoutElementNode node)
            : base(node)
        {
        }

        protected override void InitializeComponents()
        {
            base.InitializeComponents();
        }
    }
}

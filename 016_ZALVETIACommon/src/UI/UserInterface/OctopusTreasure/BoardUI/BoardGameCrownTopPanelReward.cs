/*
 * Shows a crown reward as an icon plus a number. InitializeComponents finds the icon holder and
 * the value text by id, AttachIcon parents any node under that holder, and SetAmount writes the
 * integer as text.
 */
namespace ZALVETIA.Common.UI.UserInterface.OctopusTreasure.BoardUI
{
    using Evtero.Renderers;
    using Evtero.Scene.V3;
    using Evtero.Scene.V3.Layout;
    using Slots.Common.Screen;
    using Slots.Common.Scene.Resources;
    
    [NotUniquePerMoment(2)]
    [DynamicSceneResource("{SetInStone}/BoardCommon/crownItemHolder.object", default(SceneAspect))]
    public class BoardGameCrownTopPanelReward : LayoutElementUiControl 
    {
       public BoardGameCrownTopPanelReward(BoundsLayoutElementNode node)
            : base(node)
        {
        }

        protected ControlNode _crownItemHolder;
        protected BitmapTextNode _crownValueTxt;

        public void AttachIcon(AbstractNode icon)
        {
            _crownItemHolder.AddChild(icon);
        }

        /// <summary>
        /// int.ToString() uses the current culture's general format with no digit grouping, so 1500
        /// shows as 1500 and -3 keeps its minus sign.
        /// </summary>
        public void SetAmount(int amount)
        {
            _crownValueTxt.TextLineRenderer.Text = amount.ToString();
        }

        protected override void InitializeComponents()
        {
            _crownItemHolder = _sceneObject.FindById<ControlNode>("crownItemHolder");
            _crownValueTxt = _sceneObject.FindById<BitmapTextNode>("crownValueTxt");
            base.InitializeComponents();
        }
    }
}

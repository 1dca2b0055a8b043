/*
 * Layout text element that shows a chest reward string in its chestRewardValue node.
 */
using Evtero.Ext;
using Evtero.Scene.V3;
using Evtero.Scene.V3.Layout;
using Slots.Common.Scene.Resources;
using Slots.Common.Screen;

namespace ZALVETIA.Common.UI.UserInterface.Maze
{
    [DynamicSceneResource("{ColosseumEscape}/{MainScene}/chestRewardValue.object", SceneAspect.Landscape)]
    public class PrizeChestRewardTextUiControl : TextLayoutElementUiControl
    {
        protected BitmapTextNode _chestRewardValue;
        public PrizeChestRewardTextUiControl(TextLayoutElementNode rootNode)
               : base(rootNode)
        {
        }
        public void SetChestReward(string text)
        {
            // The text is shown exactly as passed, so any number formatting is up to the caller.
            // The node must have been found by InitializeComponents first.
            _chestRewardValue.TextRenderer.Text = text;
        }
        protected override void InitializeComponents()
        {
            _chestRewardValue = _sceneObject.FindById<BitmapTextNode>("chestRewardValue");
            base.InitializeComponents();
        }
    }
}

/*
 * Shows the first tutorial page with the total reward. InitializeComponents finds the text under
 * the RewardCTRL node, and SetReward writes the value through ToCommaSeparatedString. Components
 * must therefore be found before SetReward runs; the page factory calls it right after
 * CreateAndInitialize.
 */
using Evtero.Ext;
using Evtero.Scene.V3;
using Slots.Common.Scene.Resources;
using Evtero.Utils;

namespace ZALVETIA.Common.UI.Model.DragonRun.Tutorial 
{
    [SceneResource(ResourcePath, SceneAspect.Release)]
    public class DragonRunTutorialFirstPage : DragonRunTutorialPage 
    {
        private const string ResourcePath = "DragonRun/Tutorial/page0Item.object";
    
        protected ControlNode _rewardCTRL;
        protected BitmapTextNode _totalRewardTxt;

        public DragonRunTutorialFirstPage(ContainerNode root) : base(root)
        {
        }

        public void SetReward(long reward)
        {
            _totalRewardTxt.TextRenderer.Text = reward.ToCommaSeparatedString();
        }

        protected override void InitializeComponents()
        {
            _rewardCTRL = _sceneObject.FindById<ControlNode>("RewardCTRL");
            _totalRewardTxt = _rewardCTRL.FindById<BitmapTextNode>("totalRewardTxt");
        
            base.InitializeComponents();
        }
    }
}

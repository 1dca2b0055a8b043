/*
 * Shows the first page of the collectibles extension tutorial, built from the extension page0
 * scene object. A zero reward switches the coins text field to its prize-text state; any other
 * reward switches it to the coins-text state and writes the amount, comma-formatted, into the
 * album reward label. The fields are only set in InitializeComponents, so SetReward must follow
 * initialization, as the extension factory does.
 */
using Evtero.Scene.V3;
using Slots.Common.Scene.Resources;
using Evtero.Fsm;
using Evtero.Ext;
using Evtero.Utils;

namespace ZALVETIA.Common.UserInterface.Collectibles.TutorialExtension
{
    [SceneResource ("Collectibles/TutorialExtension/page0.object", SceneAspect.Portrait)]
    public class CollectiblesPage1ExtensionTutorialItem : CollectiblesPageExtensionTutorialItem
    {
        public static class States
        {
            public const string CoinsText = "coinsText";
            public const string PrizeText = "prizeText";
        }

        protected ControlNode _coinsTextField;

        protected BitmapTextNode _albumReward;

        public CollectiblesPage1ExtensionTutorialItem (ContainerNode node) : base (node)
        {
            
        }

        public void SetReward (long reward)
        {
            // Exactly zero is the only value that picks the prize text, and the label's old text
            // is left in place; negative amounts go through the coins branch.
            if (reward == 0L)
            {
                CoinsTextField_PrizeText ();
            }
            else
            {
                CoinsTextField_CoinsText ();

                _albumReward.TextRenderer.Text = reward.ToCommaSeparatedString ();
            }
        }

        public void CoinsTextField_CoinsText ()
        {
            _coinsTextField.StateMachine.SendEvent (States.CoinsText);
        }

        public void CoinsTextField_PrizeText ()
        {
            _coinsTextField.StateMachine.SendEvent (States.PrizeText);
        }

        protected override void InitializeComponents ()
        {
            _coinsTextField = _sceneObject.FindById<ControlNode> ("coinsTextField");
            // Looked up inside coinsTextField, so the label must sit under that node in the scene.
            _albumReward = _coinsTextField.FindById<BitmapTextNode> ("albumReward");

            base.InitializeComponents ();
        }
    }
}

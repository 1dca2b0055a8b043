/*
 * Drives the first collectibles tutorial page, built from the page0 scene object. A zero reward
 * puts the coins text field in its prize-text state; any other reward puts it in the coins-text
 * state and writes the comma-formatted amount into the album reward label. InitializeComponents
 * must run before SetReward, and the page factory calls SetReward right after CreateAndInitialize.
 */
using Evtero.Scene.V3;
using Slots.Common.Scene.Resources;
using Evtero.Fsm;
using Evtero.Ext;
using Evtero.Utils;

namespace ZALVETIA.Common.UserInterface.Collectibles.Tutorial
{
    [SceneResource ("Collectibles/Tutorial/page0.object", SceneAspect.Portrait)]
    public class CollectiblesPage1TutorialItem : CollectiblesPageTutorialItem
    {
        public static class States
        {
            public const string CoinsText = "coinsText";
            public const string PrizeText = "prizeText";
        }

        protected ControlNode _coinsTextField;

        protected BitmapTextNode _albumReward;

        public CollectiblesPage1TutorialItem (ContainerNode node) : base (node)
        {
            
        }

        public void SetReward (long reward)
        {
            // Only exactly zero selects the prize text, and on that branch the label keeps
            // whatever text it already had; negative values take the coins branch like positive
            // ones.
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
            // The label is searched under coinsTextField rather than the whole scene, so in the
            // scene it has to be a child of that node.
            _albumReward = _coinsTextField.FindById<BitmapTextNode> ("albumReward");

            base.InitializeComponents ();
        }
    }
}

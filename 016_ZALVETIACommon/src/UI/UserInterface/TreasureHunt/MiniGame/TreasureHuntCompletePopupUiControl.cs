/*
 * Shows the popup that appears when a treasure hunt mini-game is completed, built from the scene
 * resource named in the attribute. InitializeComponents looks up the nodes by id, working down
 * from scaleContainer to popup, then to bg, collectBtn and reward, and then to the nodes inside
 * reward. OnInitialize makes the collect button close the popup. PostInitialize then sets the
 * reward area to its no_benefit state, chooses one of six background boards from the monster type,
 * and writes the coin amount into the reward text. Every wrapper method sends a named event to one
 * node's state machine, so all of these steps need the node fields that InitializeComponents
 * fills.
 */
using Evtero;
using Evtero.Fsm;
using Evtero.Scene.V3;
using Evtero.Scene.V3.Layout;
using Evtero.Scene.V3.Widgets;
using Slots.Common.Scene.Resources;
using Evtero.Utils;

namespace ZALVETIA.Common.UI.UserInterface.TreasureHunt.MiniGame
{
    using ZALVETIA.Common.UI.UserInterface.Popups;
    using ZALVETIA.Common.UI.Model.MonsterMiniGame;
    using Evtero.Ext;

    [SceneResource("TreasureHunt/MiniGameCompletePopup/scene.object")]
    public class TreasureHuntCompletePopupUiControl : PopupV3Layout<Unit>
    {
        protected BoundsLayoutElementNode _scaleContainer;
        protected ControlNode _popup;
        protected ControlNode _bg;
        protected ButtonNode _collectBtn;
        protected ControlNode _reward;
        protected BitmapTextNode _rewardTxt;
        protected ContainerNode _benefitHolder;

        public TreasureHuntCompletePopupUiControl(ContainerNode node) : base(node) { }

        /// <summary>
        /// These constants hold the same strings that the wrapper methods below send as literals,
        /// so renaming a state in the scene means changing both places.
        /// </summary>
        public static class States
        {
            public const string Show = "show";
            public const string Hide = "hide";
            public const string Board1 = "board_1";
            public const string Board2 = "board_2";
            public const string Board3 = "board_3";
            public const string Board4 = "board_4";
            public const string Board5 = "board_5";
            public const string Board6 = "board_6";
            public const string Up = "up";
            public const string Dis = "dis";
            public const string Default = "default";
            public const string NoBenefit = "no_benefit";
        }

        protected override void OnInitialize()
        {
            base.OnInitialize();
            // Clicking Collect runs Close, which comes from the base popup layout, so no other
            // code is needed to dismiss the popup.
            _collectBtn.Clicked += Close;
        }

        public void PostInitialize(MonsterNameType monsterTypeName, double coinsAmount)
        {
            // The reward always starts in the no_benefit state here, because PostInitialize never
            // calls Reward_Default.
            Reward_NoBenefit();

            // A monster type other than the six listed leaves the background in whatever state it
            // already had.
            switch (monsterTypeName)
            {
                case MonsterNameType.Character1:
                    Bg_Board1();
                    break;
                case MonsterNameType.Character2:
                    Bg_Board2();
                    break;
                case MonsterNameType.Character3:
                    Bg_Board3();
                    break;
                case MonsterNameType.Character4:
                    Bg_Board4();
                    break;
                case MonsterNameType.Character5:
                    Bg_Board5();
                    break;
                case MonsterNameType.Character6:
                    Bg_Board6();
                    break;
            }
            // The amount is formatted by the ToCommaSeparatedString extension and written through
            // the label's text renderer.
            _rewardTxt.TextRenderer.Text = coinsAmount.ToCommaSeparatedString();
        }
        public void Popup_Show()
        {
            _popup.StateMachine.SendEvent("show");
        }

        public void Popup_Hide()
        {
            _popup.StateMachine.SendEvent("hide");
        }

        public void Bg_Board1()
        {
            _bg.StateMachine.SendEvent("board_1");
        }

        public void Bg_Board2()
        {
            _bg.StateMachine.SendEvent("board_2");
        }

        public void Bg_Board3()
        {
            _bg.StateMachine.SendEvent("board_3");
        }

        public void Bg_Board4()
        {
            _bg.StateMachine.SendEvent("board_4");
        }

        public void Bg_Board5()
        {
            _bg.StateMachine.SendEvent("board_5");
        }

        public void Bg_Board6()
        {
            _bg.StateMachine.SendEvent("board_6");
        }

        public void CollectBtn_Up()
        {
            _collectBtn.StateMachine.SendEvent("up");
        }

        public void CollectBtn_Dis()
        {
            _collectBtn.StateMachine.SendEvent("dis");
        }

        public void Reward_Default()
        {
            _reward.StateMachine.SendEvent("default");
        }

        public void Reward_NoBenefit()
        {
            _reward.StateMachine.SendEvent("no_benefit");
        }

        protected override void InitializeComponents()
        {
            // Each lookup searches inside a node found on an earlier line, so these lines must
            // stay in this order.
            _scaleContainer = _sceneObject.FindById<BoundsLayoutElementNode>("scaleContainer");
            _popup = _scaleContainer.FindById<ControlNode>("popup");
            _bg = _popup.FindById<ControlNode>("bg");
            _collectBtn = _popup.FindById<ButtonNode>("collectBtn");
            _reward = _popup.FindById<ControlNode>("reward");
            _rewardTxt = _reward.FindById<BitmapTextNode>("rewardTxt");
            _benefitHolder = _reward.FindById<ContainerNode>("benefitHolder");
            // The base initialization runs only after every field has been assigned.
            base.InitializeComponents();
        }
    }
}

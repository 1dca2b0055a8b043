/*
 * Shows a welcome popup for a monster mini game and sets its background and reward text from the
 * caller's data. InitializeComponents finds the nodes by walking down from the scale container to
 * the popup and its children. OnInitialize makes the OK button close the popup. Initialize sends
 * the background event for the chosen monster and writes the reward.
 */
using ZALVETIA.Common.UI.Model.MonsterMiniGame;
using ZALVETIA.Common.UI.UserInterface.Popups;
using Evtero;
using Evtero.Ext;
using Evtero.Fsm;
using Evtero.Scene.V3;
using Evtero.Scene.V3.Layout;
using Evtero.Scene.V3.Widgets;
using Slots.Common.Scene.Resources;
using Evtero.Utils;

namespace ZALVETIA.Common.UI.UserInterface.CollectiblesCommon.MiniGame
{
    [DynamicSceneResource("{LantavexJourney}/MiniGameWelcomePopup/scene.object", SceneAspect.Size1280_720)]
    public class MiniGameWelcomeUiControl : PopupV3Layout<Unit>
    {
        protected BoundsLayoutElementNode _scaleContainer;
        protected ControlNode _popup;
        protected ControlNode _bg;
        protected ButtonNode _okBtn;
        protected BitmapTextNode _rewardTxt;

        public MiniGameWelcomeUiControl(ContainerNode node)
            : base(node)
        {
        }

        protected override void OnInitialize()
        {
            base.OnInitialize();

            _okBtn.Clicked += Close;
        }

        /// <summary>
        /// Uses _bg and _rewardTxt, which InitializeComponents assigns.
        /// </summary>
        public void Initialize(MonsterNameType monsterNameType, double reward)
        {
            // Each of the five monster types maps to one background event; for example, Character3
            // sends fire. Any other value sends no event and leaves the background in its current
            // state.
            switch (monsterNameType)
            {
                case MonsterNameType.Character1:
                    Bg_Earth();
                    break;
                case MonsterNameType.Character2:
                    Bg_Air();
                    break;
                case MonsterNameType.Character3:
                    Bg_Fire();
                    break;
                case MonsterNameType.Character4:
                    Bg_Water();
                    break;
                case MonsterNameType.Character5:
                    Bg_Character5();
                    break;
            }

            // The reward is written whichever background was chosen, including when none was.
            _rewardTxt.TextRenderer.Text = reward.ToCommaSeparatedString();
        }

        /// <summary>
        /// These are the event names for the popup (show, hide), the background (earth to
        /// character5) and the OK button (up, dis). The methods below send the same strings as
        /// literals.
        /// </summary>
        public static class States
        {
            public const string Show = "show";
            public const string Hide = "hide";
            public const string Earth = "earth";
            public const string Air = "air";
            public const string Fire = "fire";
            public const string Water = "water";
            public const string Character5 = "character5";
            public const string Up = "up";
            public const string Dis = "dis";
        }

        protected override void InitializeComponents()
        {
            // The lookups are nested, so their order matters: popup is searched inside
            // scaleContainer, and bg, OkBtn and rewardTxt are searched inside popup.
            // base.InitializeComponents runs only after all fields are assigned.
            _scaleContainer = _sceneObject.FindById<BoundsLayoutElementNode>("scaleContainer");
            _popup = _scaleContainer.FindById<ControlNode>("popup");
            _bg = _popup.FindById<ControlNode>("bg");
            _okBtn = _popup.FindById<ButtonNode>("OkBtn");
            _rewardTxt = _popup.FindById<BitmapTextNode>("rewardTxt");

            base.InitializeComponents();
        }

        public void Popup_Show()
        {
            _popup.StateMachine.SendEvent("show");
        }

        public void Popup_Hide()
        {
            _popup.StateMachine.SendEvent("hide");
        }

        public void Bg_Earth()
        {
            _bg.StateMachine.SendEvent("earth");
        }

        public void Bg_Air()
        {
            _bg.StateMachine.SendEvent("air");
        }

        public void Bg_Fire()
        {
            _bg.StateMachine.SendEvent("fire");
        }

        public void Bg_Water()
        {
            _bg.StateMachine.SendEvent("water");
        }

        public void Bg_Character5()
        {
            _bg.StateMachine.SendEvent("character5");
        }

        public void OkBtn_Up()
        {
            _okBtn.StateMachine.SendEvent("up");
        }

        public void OkBtn_Dis()
        {
            _okBtn.StateMachine.SendEvent("dis");
        }
    }
}

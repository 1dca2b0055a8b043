/*
 * Backs the mini-game completion popup. It shows a per-character themed background, the prize
 * amount, and a crown feature area holding a ribbon percentage and an old prize with a crossout
 * line. Initialize picks the background state from the monster type and writes the reward. The
 * location text, ribbon, glow and guardian badge have their own per-character methods that
 * Initialize does not call, so callers must set those separately. InitializeComponents resolves
 * nodes top-down, OnInitialize wires the collect button to Close, and three crown-area nodes are
 * also exposed through properties.
 */
using ZALVETIA.Common.UI.Model.MonsterMiniGame;
using ZALVETIA.Common.UI.UserInterface.Popups;
using Evtero;
using Evtero.Content;
using Evtero.Scene;
using Evtero.Scene.V3;
using Evtero.Scene.V3.Widgets;
using Slots.Common.Scene.Resources;
using Evtero.Scene.V3.Layout;
using Evtero.Ext;
using Evtero.Fsm;
using Evtero.Utils;

namespace ZALVETIA.Common.UI.UserInterface.CollectiblesCommon.MiniGame
{
    [DynamicSceneResource("{LantavexJourney}/MiniGameCompletePopup/scene.object")]
    public class MiniGameCompleteUiControl : PopupV3Layout<Unit>
    {
        /// <summary>
        /// Event names for the popup's state machines. Earth, Air, Fire, Water and Character5 are
        /// reused for the bg, location text, ribbon, glow and guardian badge nodes, so one name can
        /// mean the same theme on five nodes.
        /// </summary>
        public static class States
        {
            public const string ShowPopup = "showPopup";
            public const string HidePopup = "hidePopup";

            public const string Earth = "earth";
            public const string Air = "air";
            public const string Fire = "fire";
            public const string Water = "water";
            public const string Character5 = "character5";

            public const string Up = "up";
            public const string Dis = "dis";

            public const string Disabled = "disabled";
            public const string Enabled = "enabled";

            public const string OffRibbonCrown = "offRibbonCrown";
            public const string ShowRibbonCrown = "showRibbonCrown";
        }

        protected BoundsLayoutElementNode _scaleContainer;
        protected ControlNode _popup;
        protected ControlNode _bg;
        protected ButtonNode _collectBtn;
        protected ControlNode _crownFeatureStates;
        protected ControlNode _locationText;
        protected ControlNode _ribbon;
        protected ControlNode _glow;
        protected ControlNode _guardianBadge;
        protected BitmapTextNode _actualPrize;
        protected ControlNode _crownRibbon;
        protected BitmapTextNode _oldPrize;
        protected NinePatchNode _cross_line;
        protected BitmapTextNode _txt_ribbon;

        /// <summary>
        /// These properties let callers work on the nodes directly; this class itself only sets
        /// text on the old prize and sends events to the crown feature node.
        /// </summary>
        public ControlNode CrownFeatureStates => _crownFeatureStates;
        public BitmapTextNode OldPrize => _oldPrize;
        public NinePatchNode CrossoutLine => _cross_line;

        public MiniGameCompleteUiControl(ContainerNode node) : base(node) {}

        protected override void OnInitialize()
        {
            base.OnInitialize();

            // Close is attached as a method group, so clicking collect does nothing besides
            // closing.
            _collectBtn.Clicked += Close;
        }

        /// <summary>
        /// Writes the plain integer into the ribbon text inside crownRibbon with no percent sign
        /// added; for example, 75 shows as "75".
        /// </summary>
        public void SetBarPercents(int percents)
        {
            _txt_ribbon.TextRenderer.Text = percents.ToString();
        }

        /// <summary>
        /// Sets only the old prize text; the crossout line is a separate node reachable through
        /// CrossoutLine.
        /// </summary>
        public void SetOldPrize(double prize)
        {
            _oldPrize.TextRenderer.Text = prize.ToCommaSeparatedString();
        }

        /// <summary>
        /// Character1 to Character4 map to the earth, air, fire and water backgrounds, and
        /// Character5 has its own state. Any other value sends no event and keeps the previous
        /// background, but the reward text is still written.
        /// </summary>
        public void Initialize(MonsterNameType monsterNameType, double reward)
        {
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

            // Uses ToCommaSeparatedString, the same formatting as SetOldPrize, so the actual and
            // old prize share one format.
            _actualPrize.TextRenderer.Text = reward.ToCommaSeparatedString();
        }

        public void Popup_ShowPopup()
        {
            _popup.StateMachine.SendEvent(States.ShowPopup);
        }

        public void Popup_HidePopup()
        {
            _popup.StateMachine.SendEvent(States.HidePopup);
        }

        public void Bg_Earth()
        {
            _bg.StateMachine.SendEvent(States.Earth);
        }

        public void Bg_Air()
        {
            _bg.StateMachine.SendEvent(States.Air);
        }

        public void Bg_Fire()
        {
            _bg.StateMachine.SendEvent(States.Fire);
        }

        public void Bg_Water()
        {
            _bg.StateMachine.SendEvent(States.Water);
        }

        public void Bg_Character5()
        {
            _bg.StateMachine.SendEvent(States.Character5);
        }

        public void CollectBtn_Up()
        {
            _collectBtn.StateMachine.SendEvent(States.Up);
        }

        public void CollectBtn_Dis()
        {
            _collectBtn.StateMachine.SendEvent(States.Dis);
        }

        /// <summary>
        /// These events go to crownFeatureStates, the parent node of the actual prize, old prize,
        /// crossout line and crown ribbon.
        /// </summary>
        public void CrownFeatureStates_Disabled()
        {
            _crownFeatureStates.StateMachine.SendEvent(States.Disabled);
        }

        public void CrownFeatureStates_Enabled()
        {
            _crownFeatureStates.StateMachine.SendEvent(States.Enabled);
        }

        /// <summary>
        /// The percentage written by SetBarPercents sits inside this crownRibbon node.
        /// </summary>
        public void CrownRibbon_OffRibbonCrown()
        {
            _crownRibbon.StateMachine.SendEvent(States.OffRibbonCrown);
        }

        public void CrownRibbon_ShowRibbonCrown()
        {
            _crownRibbon.StateMachine.SendEvent(States.ShowRibbonCrown);
        }

        /// <summary>
        /// The location text, ribbon, glow and guardian badge each take the same five element
        /// events as the background. To theme the popup fully, a caller sends the matching event to
        /// each of them as well as calling Initialize.
        /// </summary>
        public void LocationText_Earth()
        {
            _locationText.StateMachine.SendEvent(States.Earth);
        }

        public void LocationText_Air()
        {
            _locationText.StateMachine.SendEvent(States.Air);
        }

        public void LocationText_Fire()
        {
            _locationText.StateMachine.SendEvent(States.Fire);
        }

        public void LocationText_Water()
        {
            _locationText.StateMachine.SendEvent(States.Water);
        }

        public void LocationText_Character5()
        {
            _locationText.StateMachine.SendEvent(States.Character5);
        }

        public void Ribbon_Earth()
        {
            _ribbon.StateMachine.SendEvent(States.Earth);
        }

        public void Ribbon_Air()
        {
            _ribbon.StateMachine.SendEvent(States.Air);
        }

        public void Ribbon_Fire()
        {
            _ribbon.StateMachine.SendEvent(States.Fire);
        }

        public void Ribbon_Water()
        {
            _ribbon.StateMachine.SendEvent(States.Water);
        }

        public void Ribbon_Character5()
        {
            _ribbon.StateMachine.SendEvent(States.Character5);
        }

        public void Glow_Earth()
        {
            _glow.StateMachine.SendEvent(States.Earth);
        }

        public void Glow_Air()
        {
            _glow.StateMachine.SendEvent(States.Air);
        }

        public void Glow_Fire()
        {
            _glow.StateMachine.SendEvent(States.Fire);
        }

        public void Glow_Water()
        {
            _glow.StateMachine.SendEvent(States.Water);
        }

        public void Glow_Character5()
        {
            _glow.StateMachine.SendEvent(States.Character5);
        }

        public void GuardianBadge_Earth()
        {
            _guardianBadge.StateMachine.SendEvent(States.Earth);
        }

        public void GuardianBadge_Air()
        {
            _guardianBadge.StateMachine.SendEvent(States.Air);
        }

        public void GuardianBadge_Fire()
        {
            _guardianBadge.StateMachine.SendEvent(States.Fire);
        }

        public void GuardianBadge_Water()
        {
            _guardianBadge.StateMachine.SendEvent(States.Water);
        }

        public void GuardianBadge_Character5()
        {
            _guardianBadge.StateMachine.SendEvent(States.Character5);
        }

        protected override void InitializeComponents()
        {
            // Lookups run from scaleContainer to popup, then the popup's children, then the crown
            // area's children, and finally txt_ribbon under crownRibbon. Each parent must be
            // resolved before any child search that starts from it.
            _scaleContainer = _sceneObject.FindById<BoundsLayoutElementNode>("scaleContainer");
            _popup = _scaleContainer.FindById<ControlNode>("popup");
            _bg = _popup.FindById<ControlNode>("bg");
            _collectBtn = _popup.FindById<ButtonNode>("collectBtn");
            _crownFeatureStates = _popup.FindById<ControlNode>("crownFeatureStates");
            _locationText = _popup.FindById<ControlNode>("locationText");
            _ribbon = _popup.FindById<ControlNode>("ribbon");
            _glow = _popup.FindById<ControlNode>("glow");
            _guardianBadge = _popup.FindById<ControlNode>("guardianBadge");
            _actualPrize = _crownFeatureStates.FindById<BitmapTextNode>("actualPrize");
            _crownRibbon = _crownFeatureStates.FindById<ControlNode>("crownRibbon");
            _oldPrize = _crownFeatureStates.FindById<BitmapTextNode>("oldPrize");
            _cross_line = _crownFeatureStates.FindById<NinePatchNode>("cross_line");
            _txt_ribbon = _crownRibbon.FindById<BitmapTextNode>("txt_ribbon");

            base.InitializeComponents();
        }
    }
}

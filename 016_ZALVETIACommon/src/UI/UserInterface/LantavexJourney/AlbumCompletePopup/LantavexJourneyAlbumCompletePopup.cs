/*
 * Shows an album-complete reward popup whose child nodes are found by id in a scene object, and
 * which can present a bonus multiplier as a crossed-out old amount plus a percentage ribbon.
 * SetMultiplier reads the amount stored by SetReward, so SetReward has to be called first;
 * otherwise the old amount is computed from 0. OnInitialize subscribes the collect button and adds
 * an event filter, so that when the crown feature state machine raises the crossout event, a line
 * is animated over the old amount. Most of the remaining members are one-line wrappers that send a
 * constant from States to one child node's state machine.
 */
using System.Threading.Tasks;
using ZALVETIA.Common.UI.UserInterface.CollectiblesCommon.Helpers;
using Evtero.Events.Filters;
using Evtero.Ext;
using Evtero.Utils;
using Evtero.Scene.V3;
using Evtero.Scene.V3.Widgets;
using Slots.Common.Scene.Resources;
using static ZALVETIA.Common.UI.UserInterface.LantavexJourney.AlbumCompletePopup.LantavexJourneyAlbumCompletePopup.States;
using Evtero.Fsm;

namespace ZALVETIA.Common.UI.UserInterface.LantavexJourney.AlbumCompletePopup
{
    [SceneResource(
        "LantavexJourney/CompletedFeaturePopup/completePopup.object")]
    public class LantavexJourneyAlbumCompletePopup : CollectiblesCommon.AlbumCompletePopup.AlbumCompletePopupBase
    {
        /// <summary>
        /// Last value passed to SetReward. SetMultiplier divides it by the multiplier to get the
        /// pre-bonus amount, so it is 0 until SetReward runs.
        /// </summary>
        private double _actualReward;

        /// <summary>
        /// The event filter added in OnInitialize matches this name on the crown feature node and
        /// responds by drawing the crossout line over the old reward.
        /// </summary>
        private const string RunCrossoutAnimationEventName = "runCrossoutAnimation";
        /// <summary>
        /// Milliseconds handed to TextCrossoutHelper.DrawCrossoutLine as the length of the crossout
        /// animation.
        /// </summary>
        private const int DrawCrossoutAnimationDurationMs = 300;

        /// <summary>
        /// InitializeComponents assigns all of these from id lookups. The ! operator only silences
        /// the null warning, so a missing id leaves the field null, and the first member access on
        /// it throws.
        /// </summary>
        protected ControlNode _popupStates;
        protected SpriteNode _text_text;
        protected RenderStatesNode _collect_bttn;
        protected ControlNode _charactersStatesAnim;
        protected ControlNode _crownFeatureStates;
        protected ControlNode _coinsAnimContainer;
        protected ButtonNode _collectbtn;
        protected ControlNode _iconCharacters;
        protected BitmapTextNode _reward;
        protected ControlNode _ribbon;
        protected RenderStatesNode _txt_albom_;
        protected BitmapTextNode _txt_ribbon;
        protected BitmapTextNode _rewardOld;
        protected NinePatchNode _crossOutLine;

        public LantavexJourneyAlbumCompletePopup(ContainerNode node) : base(node)
        {
        }

        public override void SetReward(double reward)
        {
            // The reward is stored before its text is set so that a later SetMultiplier can work
            // back to the pre-bonus amount.
            _actualReward = reward;
            _reward.TextRenderer.Text = reward.ToCommaSeparatedString();
        }

        public override void SetMultiplier(double multiplier)
        {
            // The multiplier becomes a whole bonus percentage, e.g. 1.25 gives 25. The product is
            // rounded, so a multiplier of 1 or less, or one with under half a percent bonus, gives
            // 0 or less and takes the disabled branch.
            var asPercentage = (int) System.Math.Round((multiplier-1) * 100);
            if (asPercentage > 0)
            {
                // For example, a reward of 1250 with multiplier 1.25 shows 1000 as the old amount
                // and 25 on the ribbon.
                _rewardOld.TextRenderer.Text = (_actualReward / multiplier).ToCommaSeparatedString();
                _txt_ribbon.TextRenderer.Text = asPercentage.ToCommaSeparatedString();
                CrownFeatureStates_Enabled();
                return;
            }

            CrownFeatureStates_Disabled();
        }

        protected override void OnInitialize()
        {
            base.OnInitialize();

            // CollectButtonOnClicked is not declared in this class, so this subscription relies on
            // an inherited handler.
            _collectbtn.Clicked += CollectButtonOnClicked;
            // The async lambda awaits the helper, so the crossout animation runs each time the
            // crown feature node raises the matching event, such as after
            // CrownFeatureStates_Enabled.
            _crownFeatureStates.EventFilters.Add(new Slots.Common.EventFilterByEventName(RunCrossoutAnimationEventName,
                async () => await TextCrossoutHelper.DrawCrossoutLine(_rewardOld, _crossOutLine, DrawCrossoutAnimationDurationMs)));
        }

        protected override async Task ShowCoinsAnimationAsync()
        {
            // Awaits the asynchronous post of ShowCoinsAnim. CoinsAnimContainer_ShowCoinsAnim
            // sends the same event synchronously through SendEvent and returns without waiting.
            await _coinsAnimContainer.PostStateMachineEventAsync(ShowCoinsAnim);
        }

        /// <summary>
        /// Each wrapper sends one States constant to one node. Several names, such as Default and
        /// Idle, are sent to both the characters node and the icon node, and each node's own state
        /// machine interprets them.
        /// </summary>
        public void PopupStates_HidePopup()=>  _popupStates.StateMachine.SendEvent(
            HidePopup );

       	public void PopupStates_ShowPopup()=>  _popupStates.StateMachine.SendEvent(
            ShowPopup );

       	public void Collectbtn_Up()=>  _collectbtn.StateMachine.SendEvent(
            Up );

       	public void CharactersStatesAnim_Inner()=>  _charactersStatesAnim.StateMachine.SendEvent(
            Inner );

       	public void CharactersStatesAnim_IdleRepeat()=>  _charactersStatesAnim.StateMachine.SendEvent(
            IdleRepeat );

       	public void CharactersStatesAnim_InnerRepeat()=>  _charactersStatesAnim.StateMachine.SendEvent(
            InnerRepeat );

       	public void CharactersStatesAnim_Idle()=>  _charactersStatesAnim.StateMachine.SendEvent(
            Idle );

       	public void CharactersStatesAnim_Default()=>  _charactersStatesAnim.StateMachine.SendEvent(
            Default );

       	public void IconCharacters_Default()=>  _iconCharacters.StateMachine.SendEvent(
            Default );

       	public void IconCharacters_Idle()=>  _iconCharacters.StateMachine.SendEvent(
            Idle );

       	public void IconCharacters_Inner()=>  _iconCharacters.StateMachine.SendEvent(
            Inner );

       	public void IconCharacters_IdleRepeat()=>  _iconCharacters.StateMachine.SendEvent(
            IdleRepeat );

       	public void IconCharacters_InnerRepeat()=>  _iconCharacters.StateMachine.SendEvent(
            InnerRepeat );

       	public void CrownFeatureStates_Disabled()=>  _crownFeatureStates.StateMachine.SendEvent(
            Disabled );

       	public void CrownFeatureStates_Enabled()=>  _crownFeatureStates.StateMachine.SendEvent(
            Enabled );

       	public void Ribbon_DefaultRibbon()=>  _ribbon.StateMachine.SendEvent(
            DefaultRibbon );

       	public void Ribbon_ShowRibbon()=>  _ribbon.StateMachine.SendEvent(
            ShowRibbon );

       	public void CoinsAnimContainer_HideCoinsAnim()=>  _coinsAnimContainer.StateMachine.SendEvent(
            HideCoinsAnim );

       	public void CoinsAnimContainer_ShowCoinsAnim()=>  _coinsAnimContainer.StateMachine.SendEvent(
            ShowCoinsAnim );

        protected override void InitializeComponents()
        {
            // Lookups go from parent to child, so their order matters. For example, _collectbtn is
            // searched inside _collect_bttn, and _rewardOld inside _txt_albom_, so each parent has
            // to be assigned before its children are looked up.
            _popupStates = _sceneObject.FindById<ControlNode>("popupStates")!;
            _text_text = _popupStates.FindById<SpriteNode>("text_text")!;
            _collect_bttn = _popupStates.FindById<RenderStatesNode>("collect_bttn")!;
            _charactersStatesAnim = _popupStates.FindById<ControlNode>("charactersStatesAnim")!;
            _crownFeatureStates = _popupStates.FindById<ControlNode>("crownFeatureStates")!;
            _coinsAnimContainer = _popupStates.FindById<ControlNode>("coinsAnimContainer")!;
            _collectbtn = _collect_bttn.FindById<ButtonNode>("collectbtn")!;
            _iconCharacters = _charactersStatesAnim.FindById<ControlNode>("iconCharacters")!;
            _reward = _crownFeatureStates.FindById<BitmapTextNode>("reward")!;
            _ribbon = _crownFeatureStates.FindById<ControlNode>("ribbon")!;
            _txt_albom_ = _crownFeatureStates.FindById<RenderStatesNode>("txt_albom_")!;
            _txt_ribbon = _ribbon.FindById<BitmapTextNode>("txt_ribbon")!;
            _rewardOld = _txt_albom_.FindById<BitmapTextNode>("rewardOld")!;
            _crossOutLine = _txt_albom_.FindById<NinePatchNode>("crossOutLine")!;
            // base.InitializeComponents runs only after every field above has been assigned.
            base.InitializeComponents();
        }
        /// <summary>
        /// Event names imported by the using static directive, which lets the wrappers use them
        /// unqualified. Each string has to match a state event defined in the scene resource.
        /// </summary>
        public static class States
        {
            public const string HidePopup = "hidePopup";
            public const string ShowPopup = "showPopup";
            public const string Up = "up";
            public const string Inner = "inner";
            public const string IdleRepeat = "idle_repeat";
            public const string InnerRepeat = "inner_repeat";
            public const string Idle = "idle";
            public const string Default = "default";
            public const string Disabled = "disabled";
            public const string Enabled = "enabled";
            public const string DefaultRibbon = "defaultRibbon";
            public const string ShowRibbon = "showRibbon";
            public const string HideCoinsAnim = "hideCoinsAnim";
            public const string ShowCoinsAnim = "showCoinsAnim";
        }
    }
}

/*
 * Two UI controls make up the star converter screen. LantavexShowPointUiControl is a single pot
 * marker: an outer state node gives its active, inactive or animated look, a nested node shows the
 * chest kind chosen from an integer code, and a text node shows a star price.
 * LantavexShowStarConverterUiControl is the main panel: InitializeComponents resolves its node
 * tree by id, then OnInitialize gathers the five pot placeholders into ChestContainers and wires
 * the convert and tooltip buttons. Apart from text and the progress value, every visual change is
 * a SendEvent on a node's state machine, with the effect defined in the scene object.
 */
using System;
using Evtero.Fsm;
using Evtero.Scene.V3;
using Evtero.Scene.V3.Layout;
using Evtero.Scene.V3.Widgets;
using Slots.Common.Screen;
using Slots.Common.Scene.Resources;
using ZALVETIA.Common.UI.UserInterface.CollectiblesCommon.StarConverter;
using Evtero.Ext;
using Evtero.Utils;

namespace ZALVETIA.Common.UI.UserInterface.LantavexShow.StarConverter {

    #region Class LantavexShowPointUiControl
    /// <summary>
    /// Binds the pot marker to potsPoint.object; its three nodes are resolved in
    /// InitializeComponents.
    /// </summary>
    [SceneResource("LantavexShow/StarConverter/potsPoint.object", SceneAspect.UiHd)]
    [NotUniquePerMoment(5)]
    public class LantavexShowPointUiControl: UiControl, IPointUiControl {
        public LantavexShowPointUiControl(AbstractNode rootNode) : base(rootNode) {}

        #region StateNames Consts
        public static class States {
            public const string ActivePot = "activePot";
            public const string DisactivePot = "disactivePot";
            public const string AnimPot = "animPot";
            public const string Wooden = "wooden";
            public const string Nickel = "nickel";
            public const string Silver = "silver";
            public const string Gold = "gold";
            public const string Ruby = "ruby";
            public const string Emerald = "emerald";
            public const string Magical = "magical";
            public const string Grand = "grand";
            public const string Phoenix = "phoenix";
        }
        #endregion StateNames Consts

        /// <summary>
        /// Outer state node for the active, inactive and animated looks, and parent of
        /// _chestsTypes.
        /// </summary>
        protected ControlNode _chestsStates;
        /// <summary>
        /// Nested inside _chestsStates; selects which chest art is shown and contains the price
        /// text.
        /// </summary>
        protected ControlNode _chestsTypes;
        protected BitmapTextNode _starsPrice;



        #region Animations Handlers
        /// <summary>
        /// Anim and Disactive act only on the outer state node; the chest kind is set separately
        /// through SetPotType.
        /// </summary>
        public void Anim() {
            ChestsStates_AnimPot();
        }

        public void Disactive() {
            ChestsStates_DisactivePot();
        }

        /// <summary>
        /// Write-only; int.ToString gives no digit grouping, so 1500 shows as 1500, unlike
        /// ConvertPrice on the main panel, which uses ToCommaSeparatedString.
        /// </summary>
        public int PotPointPrice {
            set {
                _starsPrice.TextRenderer.Text = value.ToString();
            }
        }

        /// <summary>
        /// A code with no case of its own, for example 0, 6 or -1, falls to the default branch and
        /// shows the wooden chest, the same state as code 21. An unlisted code therefore looks the
        /// same on screen as 21.
        /// </summary>
        public void SetPotType(int potType) {
            switch (potType) {
                case 21:
                    ChestsTypes_Wooden();
                    break;
                case 22:
                    ChestsTypes_Nickel();
                    break;
                case 3:
                    ChestsTypes_Silver();
                    break;
                case 4:
                    ChestsTypes_Gold();
                    break;
                case 7:
                    ChestsTypes_Ruby();
                    break;
                case 5:
                    ChestsTypes_Emerald();
                    break;
                case 8:
                    ChestsTypes_Magical();
                    break;
                case 23:
                    ChestsTypes_Grand();
                    break;
                case 24:
                    ChestsTypes_Phoenix();
                    break;

                default:
                    ChestsTypes_Wooden();

                    break;
            }
        }

        /// <summary>
        /// Sends activePot to the outer node, the third of its three looks beside the animated and
        /// inactive ones.
        /// </summary>
        public void ChestsStates_ActivePot() {
            _chestsStates.StateMachine.SendEvent("activePot");
        }

        public void ChestsStates_DisactivePot() {
            _chestsStates.StateMachine.SendEvent("disactivePot");
        }

        public void ChestsStates_AnimPot() {
            _chestsStates.StateMachine.SendEvent("animPot");
        }

        /// <summary>
        /// Each ChestsTypes_ handler sends one event to the nested node, leaving the outer state
        /// node untouched.
        /// </summary>
        public void ChestsTypes_Wooden() {
            _chestsTypes.StateMachine.SendEvent("wooden");
        }

        public void ChestsTypes_Nickel() {
            _chestsTypes.StateMachine.SendEvent("nickel");
        }

        public void ChestsTypes_Silver() {
            _chestsTypes.StateMachine.SendEvent("silver");
        }

        public void ChestsTypes_Gold() {
            _chestsTypes.StateMachine.SendEvent("gold");
        }

        public void ChestsTypes_Ruby() {
            _chestsTypes.StateMachine.SendEvent("ruby");
        }

        public void ChestsTypes_Emerald(){
            _chestsTypes.StateMachine.SendEvent("emerald");
        }

        public void ChestsTypes_Magical() {
            _chestsTypes.StateMachine.SendEvent("magical");
        }
        
        public void ChestsTypes_Grand(){
            _chestsTypes.StateMachine.SendEvent("grand");
        }

        public void ChestsTypes_Phoenix() {
            _chestsTypes.StateMachine.SendEvent("phoenix");
        }
        #endregion Animation Statemachine Handlers

        #region Initialization
        /// <summary>
        /// Each lookup searches under the node found on the line before it, so the chain
        /// chestsStates, chestsTypes, starsPrice must match the nesting in potsPoint.object, and
        /// these lines cannot be reordered.
        /// </summary>
        protected override void InitializeComponents() {
            _chestsStates = _sceneObject.FindById<ControlNode>("chestsStates");
            _chestsTypes = _chestsStates.FindById<ControlNode>("chestsTypes");
            _starsPrice = _chestsTypes.FindById<BitmapTextNode>("starsPrice");

            base.InitializeComponents();
        }
        #endregion Initialization
    }
    
    /// <summary>
    /// Main star converter panel bound to scene.object; ConvertClicked is its only outward event.
    /// </summary>
    [SceneResource("LantavexShow/StarConverter/scene.object", SceneAspect.UiHd)]
    public class LantavexShowStarConverterUiControl: UiControl {
        public LantavexShowStarConverterUiControl(AbstractNode rootNode) : base(rootNode) { }

        #region Event Handlers
        /// <summary>
        /// Raised from the convert button's Clicked handler, which is attached in OnInitialize;
        /// with no subscribers a click does nothing.
        /// </summary>
        public event Action ConvertClicked;
        #endregion Event Handlers

        #region StateNames Consts
        public static class States {
            public const string Default = "default";
            public const string Anim = "anim";
            public const string Star1 = "star_1";
            public const string Star2 = "star_2";
            public const string Star3 = "star_3";
            public const string Star4 = "star_4";
            public const string Star5 = "star_5";
            public const string Up = "up";
            public const string Disable = "disable";
            public const string ClayTitle = "clayTitle";
            public const string CeramicTitle = "ceramicTitle";
            public const string ClassicTitle = "classicTitle";
            public const string RoyalTitle = "royalTitle";
            public const string DivineTitle = "divineTitle";
            public const string PegasusTitle = "pegasusTitle";
            public const string OlympianTitle = "olympianTitle";
            public const string Off = "off";
            public const string On = "on";
            public const string N3Pots = "3_pots";
            public const string N4Pots = "4_pots";
            public const string N5Pots = "5_pots";
            public const string ShowTooltip = "showTooltip";
            public const string HideTooltip = "hideTooltip";
            public const string SoundPlay = "sound_play";
            public const string SoundStop = "sound_stop";
        }
        #endregion StateNames Consts

        /// <summary>
        /// The fields from here to _soundBg are the root chain sceneStarConverter, starConverter,
        /// starConverterStates, starConverterContainer, plus the direct lookups made under that
        /// container.
        /// </summary>
        protected ProjectionBoundsNode _sceneStarConverter;
        protected BoundsLayoutElementNode _starConverter;
        protected ControlNode _starConverterStates;
        protected ControlNode _starConverterContainer;
        protected ColorCorrectionNode _potsPh;
        protected ColorCorrectionNode _lineTxt;
        protected ButtonNode _convertBtn;
        protected ContainerNode _titles;
        protected ControlNode _progressBar;
        protected ControlNode _progressBarFill;
        protected ControlNode _progressBarEmpty;
        protected ControlNode _pointsBox;
        protected ControlNode _minStarsTooltipStates;
        protected ControlNode _soundBg;

        /// <summary>
        /// Children of the nodes above, resolved after their parents in InitializeComponents.
        /// </summary>
        protected ControlNode _stars;
        protected BitmapTextNode _txt;
        protected BitmapTextNode _numUp;
        protected ControlNode _flag;
        protected ProgressBarNode _starsProgress;
        protected RenderStatesNode _pot_0;
        protected RenderStatesNode _pot_1;
        protected RenderStatesNode _pot_2;
        protected RenderStatesNode _pot_3;
        protected RenderStatesNode _pot_4;
        protected ButtonNode _fakeButton;
        protected BitmapTextNode _minStarsTxt;
        /// <summary>
        /// One placeholder per pot, listed in the same order that ChestContainers uses.
        /// </summary>
        protected ContainerNode _pot_0potPointPlaceholder;
        protected ContainerNode _pot_1potPointPlaceholder;
        protected ContainerNode _pot_2potPointPlaceholder;
        protected ContainerNode _pot_3potPointPlaceholder;
        protected ContainerNode _pot_4potPointPlaceholder;

        #region Animations Handlers

        /// <summary>
        /// Exposes _potsPh, a ColorCorrectionNode, through its ContainerNode type.
        /// </summary>
        public ContainerNode MainPotHolder {
            get {
                return _potsPh;
            }
        }

        /// <summary>
        /// Sends anim to the container node that is the parent of the buttons, texts, progress bar
        /// and pot box.
        /// </summary>
        public void StarConverterAnimation() {
            StarConverterContainer_Anim();
        }

        /// <summary>
        /// Set3Chests, Set4Chests and Set5Chests only switch the pointsBox state; ChestContainers
        /// still lists all five placeholders whichever of them is called.
        /// </summary>
        public void Set3Chests() {
            PointsBox_3Pots();
        }

        public void Set4Chests() {
            PointsBox_4Pots();
        }

        public void Set5Chests() {
            PointsBox_5Pots();
        }

        /// <summary>
        /// Sends disable to the convert button; ConvertBtn_Up sends up to the same state machine.
        /// </summary>
        public void DisableConvertButton() {
            ConvertBtn_Disable();
        }

        /// <summary>
        /// The tooltip is hidden again when _fakeButton is clicked, through the handler attached in
        /// OnInitialize.
        /// </summary>
        public void ShowMinStarsTooltip() {
            MinStarsTooltipStates_ShowTooltip();
        }

        /// <summary>
        /// When enabled, the fill track is switched on. When disabled, the fill track is
        /// switched off, and the empty track keeps its last state.
        /// </summary>
        public void SetProgressBarFillSound(bool isEnabled) {
            if(isEnabled){
                ProgressBarFill_On();
                return;
            }

            ProgressBarFill_Off();
        }

        /// <summary>
        /// true sends sound_play and false sends sound_stop; no state is kept here, so each
        /// repeated call sends its event again.
        /// </summary>
        public void UpdateSoundState(bool play) {
            if (play) {
                SoundBg_SoundPlay();
            } else {
                SoundBg_SoundStop();
            }
        }

        /// <summary>
        /// Written into the numUp text inside the convert button after formatting with the
        /// ToCommaSeparatedString extension.
        /// </summary>
        public int ConvertPrice {
            set {
                _numUp.TextRenderer.Text = value.ToCommaSeparatedString();
            }
        }

        /// <summary>
        /// Plain ToString, so 250 shows as 250; the text sits inside the tooltip state node.
        /// </summary>
        public int MinStarsAmount {
            set {
                _minStarsTxt.TextRenderer.Text = value.ToString();
            }
        }

        /// <summary>
        /// The text _txt holds at call time is the format template: {0} receives totalCount and {1}
        /// receives count, and the result replaces that text. A template that refers to {2} or
        /// higher makes string.Format throw FormatException. Rareness 2 to 5 picks star_2 to
        /// star_5, and any other value, such as 0, 1, 6 or -3, shows star_1.
        /// </summary>
        public void SetCurrentPotValues(int totalCount, int count, int rareness) {
            _txt.TextRenderer.Text = string.Format(_txt.TextRenderer.Text, totalCount, count);

            switch(rareness) {
                case 2: Stars_Star2(); break;
                case 3: Stars_Star3(); break;
                case 4: Stars_Star4(); break;
                case 5: Stars_Star5(); break;
                default: Stars_Star1(); break;
            }
        }

        /// <summary>
        /// Codes 11 to 16 select the ceramic through olympian titles in that order; every other
        /// code, for example 10 or 17, shows the clay title.
        /// </summary>
        public void SetChestType(int chestId) {
            switch(chestId){
                case 11: 
                    Flag_CeramicTitle();
                    break;
                case 12:
                    Flag_ClassicTitle();
                    break;
                case 13:
                    Flag_RoyalTitle();
                    break;
                case 14:
                    Flag_DivineTitle();
                    break;
                case 15:
                    Flag_PegasusTitle();
                    break;
                case 16:
                    Flag_OlympianTitle();
                    break;
                default:
                    Flag_ClayTitle();
                    break;
            }
        }

        /// <summary>
        /// Write-only; the value goes straight to the progress bar's Numeric.Value with no clamping
        /// or scaling here.
        /// </summary>
        public float Progress { 
            set {
                _starsProgress.Numeric.Value = value;
            }
        }

        /// <summary>
        /// Filled once in OnInitialize in pot order, so index 0 is pot_0's placeholder and index 4
        /// is pot_4's; the private setter means only this class assigns the property.
        /// </summary>
        public System.Collections.Generic.IList<ContainerNode> ChestContainers { get; private set; }
        #endregion

        /// <summary>
        /// Reads fields assigned in InitializeComponents, so it relies on that method having run
        /// first; it attaches the two button handlers before calling the base.
        /// </summary>
        protected override void OnInitialize() {
            ChestContainers = new System.Collections.Generic.List<ContainerNode>() {_pot_0potPointPlaceholder, _pot_1potPointPlaceholder, _pot_2potPointPlaceholder, _pot_3potPointPlaceholder, _pot_4potPointPlaceholder};

            // The lambda reads ConvertClicked at click time, so handlers subscribed after
            // initialization still receive clicks, and the null-conditional call skips the raise
            // when there are no subscribers.
            _convertBtn.Clicked += () => {
                ConvertClicked?.Invoke();
            };

            // A click on the fake button hides the minimum-stars tooltip opened by
            // ShowMinStarsTooltip.
            _fakeButton.Clicked += MinStarsTooltipStates_HideTooltip;

            base.OnInitialize();
        }

        #region Animation Statemachine Handlers
        /// <summary>
        /// Each handler below sends one event string to one node's state machine; the resulting
        /// transitions are defined in scene.object.
        /// </summary>
        public void StarConverterContainer_Default() {
            _starConverterContainer.StateMachine.SendEvent("default");
        }

        public void StarConverterContainer_Anim() {
            _starConverterContainer.StateMachine.SendEvent("anim");
        }

        public void Stars_Star1() {
            _stars.StateMachine.SendEvent("star_1");
        }

        public void Stars_Star2() {
            _stars.StateMachine.SendEvent("star_2");
        }

        public void Stars_Star3() {
            _stars.StateMachine.SendEvent("star_3");
        }

        public void Stars_Star4() {
            _stars.StateMachine.SendEvent("star_4");
        }

        public void Stars_Star5() {
            _stars.StateMachine.SendEvent("star_5");
        }

        public void ConvertBtn_Up() {
            _convertBtn.StateMachine.SendEvent("up");
        }

        public void ConvertBtn_Disable() {
            _convertBtn.StateMachine.SendEvent("disable");
        }

        public void Flag_ClayTitle() {
            _flag.StateMachine.SendEvent("clayTitle");
        }

        public void Flag_CeramicTitle() {
            _flag.StateMachine.SendEvent("ceramicTitle");
        }

        public void Flag_ClassicTitle() {
            _flag.StateMachine.SendEvent("classicTitle");
        }

        public void Flag_RoyalTitle() {
            _flag.StateMachine.SendEvent("royalTitle");
        }

        public void Flag_DivineTitle() {
            _flag.StateMachine.SendEvent("divineTitle");
        }

        public void Flag_PegasusTitle() {
            _flag.StateMachine.SendEvent("pegasusTitle");
        }

        public void Flag_OlympianTitle() {
            _flag.StateMachine.SendEvent("olympianTitle");
        }

        public void ProgressBarFill_Off() {
            _progressBarFill.StateMachine.SendEvent("off");
        }

        public void ProgressBarFill_On() {
            _progressBarFill.StateMachine.SendEvent("on");
        }

        /// <summary>
        /// The empty track is driven only through this pair of handlers, which callers invoke
        /// directly.
        /// </summary>
        public void ProgressBarEmpty_Off() {
            _progressBarEmpty.StateMachine.SendEvent("off");
        }

        public void ProgressBarEmpty_On() {
            _progressBarEmpty.StateMachine.SendEvent("on");
        }

        public void PointsBox_3Pots() {
            _pointsBox.StateMachine.SendEvent("3_pots");
        }

        public void PointsBox_4Pots() {
            _pointsBox.StateMachine.SendEvent("4_pots");
        }

        public void PointsBox_5Pots() {
            _pointsBox.StateMachine.SendEvent("5_pots");
        }

        /// <summary>
        /// Sends default, a third tooltip state beside show and hide.
        /// </summary>
        public void MinStarsTooltipStates_Default() {
            _minStarsTooltipStates.StateMachine.SendEvent("default");
        }

        public void MinStarsTooltipStates_ShowTooltip() {
            _minStarsTooltipStates.StateMachine.SendEvent("showTooltip");
        }

        public void MinStarsTooltipStates_HideTooltip() {
            _minStarsTooltipStates.StateMachine.SendEvent("hideTooltip");
        }

        public void FakeButton_Up() {
            _fakeButton.StateMachine.SendEvent("up");
        }

        public void SoundBg_SoundPlay() {
            _soundBg.StateMachine.SendEvent("sound_play");
        }

        public void SoundBg_SoundStop() {
            _soundBg.StateMachine.SendEvent("sound_stop");
        }
        #endregion Animation Statemachine Handlers

        #region Initialization
        /// <summary>
        /// Every FindById searches under a node found earlier, so the first four lines must run in
        /// order and each parent must stay above its children. The five placeholders share the id
        /// potPointPlaceholder and are told apart only by which pot node is searched.
        /// </summary>
        protected override void InitializeComponents() {
            _sceneStarConverter = _sceneObject.FindById<ProjectionBoundsNode>("sceneStarConverter");
            _starConverter = _sceneStarConverter.FindById<BoundsLayoutElementNode>("starConverter");
            _starConverterStates = _starConverter.FindById<ControlNode>("starConverterStates");
            _starConverterContainer = _starConverterStates.FindById<ControlNode>("starConverterContainer");
            _potsPh = _starConverterContainer.FindById<ColorCorrectionNode>("potsPh");
            _lineTxt = _starConverterContainer.FindById<ColorCorrectionNode>("lineTxt");
            _convertBtn = _starConverterContainer.FindById<ButtonNode>("convertBtn");
            _titles = _starConverterContainer.FindById<ContainerNode>("titles");
            _progressBar = _starConverterContainer.FindById<ControlNode>("progressBar");
            _progressBarFill = _starConverterContainer.FindById<ControlNode>("progressBarFill");
            _progressBarEmpty = _starConverterContainer.FindById<ControlNode>("progressBarEmpty");
            _pointsBox = _starConverterContainer.FindById<ControlNode>("pointsBox");
            _minStarsTooltipStates = _starConverterContainer.FindById<ControlNode>("minStarsTooltipStates");
            _soundBg = _starConverterContainer.FindById<ControlNode>("soundBg");

            // Second pass: children of the container-level nodes resolved above.
            _stars = _lineTxt.FindById<ControlNode>("stars");
            _txt = _lineTxt.FindById<BitmapTextNode>("txt");
            _numUp = _convertBtn.FindById<BitmapTextNode>("numUp");
            _flag = _titles.FindById<ControlNode>("flag");
            _starsProgress = _progressBar.FindById<ProgressBarNode>("starsProgress");
            _pot_0 = _pointsBox.FindById<RenderStatesNode>("pot_0");
            _pot_1 = _pointsBox.FindById<RenderStatesNode>("pot_1");
            _pot_2 = _pointsBox.FindById<RenderStatesNode>("pot_2");
            _pot_3 = _pointsBox.FindById<RenderStatesNode>("pot_3");
            _pot_4 = _pointsBox.FindById<RenderStatesNode>("pot_4");
            _fakeButton = _minStarsTooltipStates.FindById<ButtonNode>("fakeButton");
            _minStarsTxt = _minStarsTooltipStates.FindById<BitmapTextNode>("minStarsTxt");
            // Needs the matching pot node from the lines above, since the same id is searched
            // under each pot.
            _pot_0potPointPlaceholder = _pot_0.FindById<ContainerNode>("potPointPlaceholder");
            _pot_1potPointPlaceholder = _pot_1.FindById<ContainerNode>("potPointPlaceholder");
            _pot_2potPointPlaceholder = _pot_2.FindById<ContainerNode>("potPointPlaceholder");
            _pot_3potPointPlaceholder = _pot_3.FindById<ContainerNode>("potPointPlaceholder");
            _pot_4potPointPlaceholder = _pot_4.FindById<ContainerNode>("potPointPlaceholder");

            base.InitializeComponents();
        }
        #endregion Initialization
    }
    #endregion Class LantavexShowPointUiControl
}

/*
 * Drives one milestone widget by sending named events to the state machines of nodes found in its
 * scene object. InitializeComponents resolves the nodes as a chain, each looked up beneath an
 * earlier one. OnInitialize then builds position-keyed tables for the intro and outro animations
 * and forwards button clicks to the Click event. The public Set… methods turn conditions such as
 * checked, prime, visible, gift box or bar position into one or two events on those machines. The
 * outro call is the only asynchronous, cancellable step.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using ZALVETIA.Common.UI.UserInterface.BenefitIcons.SpecialItems;
using Evtero.Components;
using Evtero.Ext;
using Evtero.Fsm;
using Evtero.Scene.V3;
using Evtero.Scene.V3.Widgets;
using Evtero.Tools;
using Slots.Common.Screen;

namespace ZALVETIA.Common.UI.UserInterface.Challenges2 {
    [Slots.Common.Scene.Resources.SceneResource("DailyQuests/BingeBar/milestone.object")]
    [Slots.Common.Scene.Resources.NotUniquePerMoment]
    public class Challenges2MilestoneUiControl : UiControl {
        /// <summary>
        /// Maps positions 1 to 6 to the method that plays that position's intro; it is filled in
        /// OnInitialize, so it is null until then.
        /// </summary>
        private IDictionary<int, Action> _milestonesIntroStatesActions;
        /// <summary>
        /// Maps positions 1 to 6 to the outro event name posted asynchronously; positions outside
        /// the table fall back to "hide".
        /// </summary>
        private Dictionary<int, string> _milestonesOutroStatesActions;
        protected ControlNode _milestoneAnimationStates;
        protected ButtonNode _btn;
        protected ControlNode _milestoneMarkState;
        protected ControlNode _primeMilestoneMarkState;
        protected ControlNode _milestoneStates;
        protected ContainerNode _benefitHolder;
        protected ContainerNode _tooltip_placeholder;
        
        /// <summary>
        /// Returns the tooltip_placeholder node resolved under milestoneStates in
        /// InitializeComponents; it is null before that lookup.
        /// </summary>
        public ContainerNode TooltipOrigin {
            get {
                return _tooltip_placeholder;
            }
        }
        
        /// <summary>
        /// Returns the benefitHolder container resolved under milestoneStates.
        /// </summary>
        public ContainerNode BenefitHolder {
            get {
                return _benefitHolder;
            }
        }
        
        /// <summary>
        /// Layout group that receives badges in AttachBadges; its children are replaced wholesale
        /// on each call.
        /// </summary>
        protected Evtero.Scene.V3.Layout.LinearLayoutGroupNode _badgeHolder;
        
        public Challenges2MilestoneUiControl(AbstractNode rootNode) : base(rootNode) {
            
        }
        
        /// <summary>
        /// Raised each time the inner button reports Clicked; the subscription is wired once in
        /// OnInitialize.
        /// </summary>
        public event Action Click;
        
        /// <summary>
        /// Requires _btn to be resolved already, since the handler is attached to it here; running
        /// this twice would attach a second handler and raise Click twice per press.
        /// </summary>
        protected override void OnInitialize() {
            base.OnInitialize();
            this._milestonesIntroStatesActions = new Dictionary<int, Action>
            {{1, MilestoneAnimationStates_Intro1}, {2, MilestoneAnimationStates_Intro2}, {3, MilestoneAnimationStates_Intro3}, {4, MilestoneAnimationStates_Intro4}, {5, MilestoneAnimationStates_Intro5}, {6, MilestoneAnimationStates_Intro6}};
            this._milestonesOutroStatesActions = new Dictionary<int, string>
            {{1, "outro1"}, {2, "outro2"}, {3, "outro3"}, {4, "outro4"}, {5, "outro5"}, {6, "outro6"}};
            // The lambda reads Click on every press, so handlers added or removed later are
            // honoured.
            this._btn.Clicked += () => {                
                Click?.Invoke();
            };
        }
        
        /// <summary>
        /// Only moves the mark machine to checkReward; a later SetMilestoneState call resets it to
        /// uncheckReward.
        /// </summary>
        public void SetMilestoneChecked() {
            this.MilestoneMarkState_CheckReward();
        }
        
        /// <summary>
        /// There are three outcomes. When not lost, the result is claimedPrime whatever
        /// isBackwardsRewarding is. Lost with backwards rewarding gives lockedPrime, and lost
        /// without it gives unclaimedPrime.
        /// </summary>
        public void SetPrimeMilestoneChecked(bool isLost, bool isBackwardsRewarding) {
            if (isLost) {
                if (isBackwardsRewarding) {
                    this.PrimeMilestoneMarkState_LockedPrime();
                } else {
                    this.PrimeMilestoneMarkState_UnclaimedPrime();         
                }          
            } else {
                this.PrimeMilestoneMarkState_ClaimedPrime();
            }
        }
        
        /// <summary>
        /// Defaults to showing; visible means the static animation state, not an intro.
        /// </summary>
        public void SetMilestoneVisibility(bool isVisible = true) {
            if (isVisible) {
                this.MilestoneAnimationStates_Static();
            } else {
                this.MilestoneAnimationStates_Hide();
            }
        }
        
        /// <summary>
        /// Picks the holder look, then always clears the check mark, so calling this after
        /// SetMilestoneChecked undoes the check.
        /// </summary>
        public void SetMilestoneState(bool isGiftBox) {
            if (isGiftBox) {
                this.MilestoneStates_GiftBox();
            } else {
                this.MilestoneStates_EmptyHolder();
            }
            this.MilestoneMarkState_UncheckReward();
        }
        
        /// <summary>
        /// With the default false the prime mark goes to lockedPrime, the same event
        /// SetPrimeMilestoneChecked sends for a lost, backwards-rewarded milestone.
        /// </summary>
        public void SetMilestonePrimeState(bool isActive = false) {
            if (isActive) {
                this.PrimeMilestoneMarkState_Active();
            } else {
                this.PrimeMilestoneMarkState_LockedPrime();
            }
        }
        
        /// <summary>
        /// Position 3 runs MilestoneAnimationStates_Intro3 and sends intro3; 0, 7 or a negative
        /// position has no entry, and the milestone goes straight to static.
        /// </summary>
        public void SetMilestoneIntroAnimState(int position) {
            if (this._milestonesIntroStatesActions.ContainsKey(position)) {
                _milestonesIntroStatesActions[position]();
            } else {
                this.MilestoneAnimationStates_Static();
            }
        }

        /// <summary>
        /// Posts the outro through PostStateMachineEventAsync instead of SendEvent, so the caller
        /// gets a Task to await and can cancel through token; position 2 posts "outro2" and
        /// position 9 posts "hide".
        /// </summary>
        public Task SetMilestoneOutroAnimStateAsync(int position, CancellationToken token) {
            var outroMethodName = _milestonesOutroStatesActions.ContainsKey(position) ? _milestonesOutroStatesActions[position] : "hide";
            return this._milestoneAnimationStates.PostStateMachineEventAsync(outroMethodName, token);
        }
        
        public void StartMilestoneCompletedAnim() {
            this.MilestoneAnimationStates_UpgradeAnimation();
        }

        /// <summary>
        /// Clears the holder before adding, so the list fully replaces earlier badges; a null list
        /// only clears, and an empty one leaves the holder empty.
        /// </summary>
        public void AttachBadges(List<AlbumSpecialItemBadgeUiControl> badges) { 
            // Removal uses ComponentRemoveMode.NextFrame, while the new badges are added
            // immediately after.
            _badgeHolder.RemoveAllChildren(ComponentRemoveMode.NextFrame);
            badges?.ForEach(badge => _badgeHolder.AddLayoutElementAsChild(badge));
        }
        
        #region Mecanim method: MilestoneAnimationStates
        /// <summary>
        /// Thin wrappers, one per event of the milestoneAnimationStates machine; the Outro methods
        /// send the same names as _milestonesOutroStatesActions, but synchronously.
        /// </summary>
        public void MilestoneAnimationStates_Hide() { 
            _milestoneAnimationStates.StateMachine.SendEvent("hide");
        }
        
        public void MilestoneAnimationStates_Intro1() { 
            _milestoneAnimationStates.StateMachine.SendEvent("intro1");
        }
        
        public void MilestoneAnimationStates_Intro2() { 
            _milestoneAnimationStates.StateMachine.SendEvent("intro2");
        }
        
        public void MilestoneAnimationStates_Intro3() { 
            _milestoneAnimationStates.StateMachine.SendEvent("intro3");
        }
        
        public void MilestoneAnimationStates_Intro4() { 
            _milestoneAnimationStates.StateMachine.SendEvent("intro4");
        }
        
        public void MilestoneAnimationStates_Intro5() { 
            _milestoneAnimationStates.StateMachine.SendEvent("intro5");
        }
        
        public void MilestoneAnimationStates_Intro6() { 
            _milestoneAnimationStates.StateMachine.SendEvent("intro6");
        }
        
        public void MilestoneAnimationStates_UpgradeAnimation() { 
            _milestoneAnimationStates.StateMachine.SendEvent("upgradeAnimation");
        }
        
        public void MilestoneAnimationStates_Static() { 
            _milestoneAnimationStates.StateMachine.SendEvent("static");
        }
        
        public void MilestoneAnimationStates_Outro1() { 
            _milestoneAnimationStates.StateMachine.SendEvent("outro1");
        }
        
        public void MilestoneAnimationStates_Outro2() { 
            _milestoneAnimationStates.StateMachine.SendEvent("outro2");
        }
        
        public void MilestoneAnimationStates_Outro3() { 
            _milestoneAnimationStates.StateMachine.SendEvent("outro3");
        }
        
        public void MilestoneAnimationStates_Outro4() { 
            _milestoneAnimationStates.StateMachine.SendEvent("outro4");
        }
        
        public void MilestoneAnimationStates_Outro5() { 
            _milestoneAnimationStates.StateMachine.SendEvent("outro5");
        }
        
        public void MilestoneAnimationStates_Outro6() { 
            _milestoneAnimationStates.StateMachine.SendEvent("outro6");
        }
        #endregion
        
        #region Mecanim method: MilestoneMarkState
        /// <summary>
        /// Mark-state wrappers; uncheckReward is also sent by every SetMilestoneState call.
        /// </summary>
        public void MilestoneMarkState_UncheckReward() { 
            _milestoneMarkState.StateMachine.SendEvent("uncheckReward");
        }
        
        public void MilestoneMarkState_CheckReward() { 
            _milestoneMarkState.StateMachine.SendEvent("checkReward");
        }
        #endregion
        
        #region Mecanim method: MilestoneStates
        public void MilestoneStates_EmptyHolder() { 
            _milestoneStates.StateMachine.SendEvent("emptyHolder");
        }
        
        public void MilestoneStates_GiftBox() { 
            _milestoneStates.StateMachine.SendEvent("giftBox");
        }
        #endregion
        
        #region Mecanim method: PrimeMilestoneMarkState
        /// <summary>
        /// Prime-mark wrappers; empty is sent by none of the Set… methods in this class.
        /// </summary>
        public void PrimeMilestoneMarkState_Empty() { 
            _primeMilestoneMarkState.StateMachine.SendEvent("empty");
        }
        
        public void PrimeMilestoneMarkState_Active() { 
            _primeMilestoneMarkState.StateMachine.SendEvent("active");
        }
        
        public void PrimeMilestoneMarkState_ClaimedPrime() { 
            _primeMilestoneMarkState.StateMachine.SendEvent("claimedPrime");
        }
        
        public void PrimeMilestoneMarkState_UnclaimedPrime() { 
            _primeMilestoneMarkState.StateMachine.SendEvent("unclaimedPrime");
        }
        
        public void PrimeMilestoneMarkState_LockedPrime() { 
            _primeMilestoneMarkState.StateMachine.SendEvent("lockedPrime");
        }
        #endregion
        
        #region Mecanim method: Btn
        /// <summary>
        /// Sends up to the button's own state machine, not to the animation machine.
        /// </summary>
        public void Btn_Up() { 
            _btn.StateMachine.SendEvent("up");
        }
        #endregion
        
        /// <summary>
        /// Order matters: each FindById below searches under a node resolved on an earlier line, so
        /// reordering would search a null parent. Note that milestoneStates is looked up under
        /// milestoneMarkState, not under the animation node.
        /// </summary>
        protected override void InitializeComponents() {
            this._milestoneAnimationStates = _sceneObject.FindById<ControlNode>("milestoneAnimationStates");
            this._btn = _sceneObject.FindById<ButtonNode>("btn");
            this._milestoneMarkState = _milestoneAnimationStates.FindById<ControlNode>("milestoneMarkState");
            this._primeMilestoneMarkState = _milestoneAnimationStates.FindById<ControlNode>("primeMilestoneMarkState");
            this._milestoneStates = _milestoneMarkState.FindById<ControlNode>("milestoneStates");
            this._benefitHolder = _milestoneStates.FindById<ContainerNode>("benefitHolder");
            this._badgeHolder = _milestoneStates.FindById<Evtero.Scene.V3.Layout.LinearLayoutGroupNode>("badgeHolder");
            this._tooltip_placeholder = _milestoneStates.FindById<ContainerNode>("tooltip_placeholder");
            // Base initialization runs only after every field here has been resolved.
            base.InitializeComponents();
        }
        
        /// <summary>
        /// String names of the state machine events used above; the wrapper methods pass literals
        /// instead, so edits must keep both in step.
        /// </summary>
        public static class States {
            public const string Hide = "hide";
            public const string Intro1 = "intro1";
            public const string Intro2 = "intro2";
            public const string Intro3 = "intro3";
            public const string Intro4 = "intro4";
            public const string Intro5 = "intro5";
            public const string Intro6 = "intro6";
            public const string UpgradeAnimation = "upgradeAnimation";
            public const string Static = "static";
            public const string Outro1 = "outro1";
            public const string Outro2 = "outro2";
            public const string Outro3 = "outro3";
            public const string Outro4 = "outro4";
            public const string Outro5 = "outro5";
            public const string Outro6 = "outro6";
            public const string UncheckReward = "uncheckReward";
            public const string CheckReward = "checkReward";
            public const string EmptyHolder = "emptyHolder";
            public const string GiftBox = "giftBox";
            public const string Empty = "empty";
            public const string Active = "active";
            public const string ClaimedPrime = "claimedPrime";
            public const string UnclaimedPrime = "unclaimedPrime";
            public const string LockedPrime = "lockedPrime";
            public const string Up = "up";
        }
    }
}

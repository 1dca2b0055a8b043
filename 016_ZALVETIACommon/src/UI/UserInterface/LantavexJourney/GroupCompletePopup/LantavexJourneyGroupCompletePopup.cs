/*
 * Drives the popup shown when an album group is completed. It binds named scene nodes, fills in
 * the reward, old prize, bonus percent and group name, and steers each node's animation state
 * machine by sending string events. InitializeComponents looks the nodes up, and OnInitialize then
 * hooks the collect button and a crossout animation on the crown feature node.
 * InitializeInitialAnimationStates builds a map from 13 consecutive album set ids to content
 * states, and SetInitialAnimation reads that map, so the map has to be built first. Collecting
 * plays the coin blast and then closes the popup.
 */
using System.Collections.Generic;
using ZALVETIA.Common.UI.UserInterface.CollectiblesCommon.GroupCompletePopup;
using ZALVETIA.Common.UI.UserInterface.CollectiblesCommon.Helpers;
using Evtero.Ext;
using Evtero.Fsm;
using Evtero.Scene.V3;
using Evtero.Scene.V3.Layout;
using Evtero.Scene.V3.Widgets;
using Slots.Common;
using Slots.Common.Scene.Resources;
using Evtero.Utils;

namespace ZALVETIA.Common.UI.UserInterface.LantavexJourney.GroupCompletePopup
{
    /// <summary>
    /// The node ids searched in InitializeComponents must exist in the scene at this path for the
    /// desktop aspect.
    /// </summary>
    [DynamicSceneResource("{LantavexJourney}/CompletedGroupPopup/scene.object", SceneAspect.Desktop)]
    public class LantavexJourneyGroupCompletePopup : BaseAlbumGroupCompletePopup
    {
        /// <summary>
        /// The crown feature node's filter, added in OnInitialize, reacts to this event name by
        /// drawing the crossout line. The name must match the event raised in the scene.
        /// </summary>
        private const string RunCrossoutAnimationEventName = "runCrossoutAnimation";
        /// <summary>
        /// Length of the crossout line animation in milliseconds, passed to
        /// TextCrossoutHelper.DrawCrossoutLine.
        /// </summary>
        private const int DrawCrossoutAnimationDurationMs = 300;

        /// <summary>
        /// Event names sent to the nodes' state machines; each string has to match an event defined
        /// in the scene. Several nodes share the same names, such as ShowGroup0 to ShowGroup12 for
        /// the content, char and badge nodes.
        /// </summary>
        public static class States
        {
            public const string Hide = "hide";
            public const string ShowGroup0 = "show_group_0";
            public const string ShowGroup1 = "show_group_1";
            public const string ShowGroup2 = "show_group_2";
            public const string ShowGroup3 = "show_group_3";
            public const string ShowGroup4 = "show_group_4";
            public const string ShowGroup5 = "show_group_5";
            public const string ShowGroup6 = "show_group_6";
            public const string ShowGroup7 = "show_group_7";
            public const string ShowGroup8 = "show_group_8";
            public const string ShowGroup9 = "show_group_9";
            public const string ShowGroup10 = "show_group_10";
            public const string ShowGroup11 = "show_group_11";
            public const string ShowGroup12 = "show_group_12";
            public const string Disabled = "disabled";
            public const string Enabled = "enabled";
            public const string OffRibbon = "offRibbon";
            public const string ShowRibbon = "showRibbon";
            public const string NoSoundHover = "noSoundHover";
            public const string YesSoundHover = "yesSoundHover";
            public const string Up = "up";
            public const string Default = "default";
            public const string Anim = "anim";
        }

        /// <summary>
        /// Node references filled in by InitializeComponents. They stay null until it runs, so
        /// every method that touches them depends on that call.
        /// </summary>
        protected ControlNode _content;
            protected ControlNode _particlesState;
            protected RenderStatesNode _title;
            protected ControlNode _char;
            protected ControlNode _badge;
            protected LinearLayoutGroupNode _nameOfGodContainer;
            protected ControlNode _crownFeatureStates;
            protected ButtonNode _collectPrizeBtn;
            protected ControlNode _coinBlast;
            protected BitmapTextNode _nameOfGod;
            protected BitmapTextNode _prize;
            protected ControlNode _crownRibbon;
            protected BitmapTextNode _oldPrize;
            protected NinePatchNode _cross_line;
            protected BitmapTextNode _txt_ribbon;

        public LantavexJourneyGroupCompletePopup(ContainerNode node) : base(node)
        {
        }

        protected override void OnInitialize()
        {
            _collectPrizeBtn.Clicked += CollectPrizeBtnOnClicked;

            // The filter runs when the crown feature node raises the crossout event. It strikes
            // through the pre-multiplier prize in _oldPrize with the _cross_line node over 300 ms.
            _crownFeatureStates.EventFilters.Add(new EventFilterByEventName(RunCrossoutAnimationEventName, async () =>
            {
                await TextCrossoutHelper.DrawCrossoutLine(_oldPrize, _cross_line, DrawCrossoutAnimationDurationMs);
            }));
            
            base.OnInitialize();
        }

        /// <summary>
        /// Close is called only after the awaited coin blast event post completes, unlike
        /// CoinBlast_Anim, which sends the same event without waiting.
        /// </summary>
        protected override async void CollectPrizeBtnOnClicked()
        {
            await _coinBlast.PostStateMachineEventAsync(States.Anim);

            Close();
        }

        /// <summary>
        /// Maps album set ids to content state actions by offset: with firstAlbumSetId 40, ids 40
        /// through 52 select ShowGroup0 through ShowGroup12. Each call replaces the previous map,
        /// and ids outside that range of 13 get no entry.
        /// </summary>
        public override void InitializeInitialAnimationStates(int firstAlbumSetId)
        {
            _groupIconStates = new Dictionary<int, System.Action>
            {
                {firstAlbumSetId, Content_ShowGroup0},
                {firstAlbumSetId+1, Content_ShowGroup1},
                {firstAlbumSetId+2, Content_ShowGroup2},
                {firstAlbumSetId+3, Content_ShowGroup3},
                {firstAlbumSetId+4, Content_ShowGroup4},
                {firstAlbumSetId+5, Content_ShowGroup5},
                {firstAlbumSetId+6, Content_ShowGroup6},
                {firstAlbumSetId+7, Content_ShowGroup7},
                {firstAlbumSetId+8, Content_ShowGroup8},
                {firstAlbumSetId+9, Content_ShowGroup9},
                {firstAlbumSetId+10, Content_ShowGroup10},
                {firstAlbumSetId+11, Content_ShowGroup11},
                {firstAlbumSetId+12, Content_ShowGroup12},
            };
        }

        /// <summary>
        /// Shows the final reward and, as the old prize, the reward divided by the multiplier. For
        /// example, reward 1500 with multiplier 1.5 shows 1500 and 1000, the ribbon reads 50, and
        /// the crown feature is enabled.
        /// </summary>
        public override void SetGroupReward(double reward, double multiplier)
        {
            _prize.TextRenderer.Text = reward.ToCommaSeparatedString();
            _oldPrize.TextRenderer.Text = (reward / multiplier).ToCommaSeparatedString();
            
            // Rounded to the nearest whole percent, so a bonus under half a percent gives 0 and the
            // crown feature stays disabled; multipliers below 1 give zero or a negative percent and
            // also disable it.
            var multiplierPercent = (int) System.Math.Round((multiplier - 1) * 100) ;
            // The ribbon text is set even when the crown feature ends up disabled.
            _txt_ribbon.TextRenderer.Text = multiplierPercent.ToCommaSeparatedString();
            
            if (multiplierPercent > 0)
            {
                CrownFeatureStates_Enabled();
                return;
            }
            
            CrownFeatureStates_Disabled();
        }

        public override void SetGroupName(string groupName)
        {
            // ToUpper uses the current culture's casing rules, and a null groupName throws before
            // any text is set.
            _nameOfGod.TextRenderer.Text = groupName.ToUpper();
        }

        /// <summary>
        /// These three overrides and SetStatueState leave the popup unchanged and ignore the values
        /// passed to them.
        /// </summary>
        public override void SetCountOfRemainingGroups(int count)
        {
        }

        public override void SetActsToGoTextVisibility(bool isVisible)
        {
        }

        public override void SetInitialAnimation(int groupId)
        {
            // groupId must be a key added by InitializeInitialAnimationStates; an id outside its
            // 13 entries makes the dictionary indexer throw KeyNotFoundException.
            _groupIconStates[groupId].Invoke();
        }

        public override void SetStatueState(int state)
        {
        }

        /// <summary>
        /// Each Content_ method sends one event to the content node's state machine.
        /// Content_ShowGroup0 to Content_ShowGroup12 are the actions stored in the group map.
        /// </summary>
        public void Content_Hide()
        {
            _content.StateMachine.SendEvent(States.Hide);
        }
        
        public void Content_ShowGroup0()
        {
            _content.StateMachine.SendEvent(States.ShowGroup0);
        }
        
        public void Content_ShowGroup1()
        {
            _content.StateMachine.SendEvent(States.ShowGroup1);
        }
        
        public void Content_ShowGroup2()
        {
            _content.StateMachine.SendEvent(States.ShowGroup2);
        }
        
        public void Content_ShowGroup3()
        {
            _content.StateMachine.SendEvent(States.ShowGroup3);
        }
        
        public void Content_ShowGroup4()
        {
            _content.StateMachine.SendEvent(States.ShowGroup4);
        }
        
        public void Content_ShowGroup5()
        {
            _content.StateMachine.SendEvent(States.ShowGroup5);
        }
        
        public void Content_ShowGroup6()
        {
            _content.StateMachine.SendEvent(States.ShowGroup6);
        }
        
        public void Content_ShowGroup7()
        {
            _content.StateMachine.SendEvent(States.ShowGroup7);
        }
        
        public void Content_ShowGroup8()
        {
            _content.StateMachine.SendEvent(States.ShowGroup8);
        }
        
        public void Content_ShowGroup9()
        {
            _content.StateMachine.SendEvent(States.ShowGroup9);
        }
        
        public void Content_ShowGroup10()
        {
            _content.StateMachine.SendEvent(States.ShowGroup10);
        }
        
        public void Content_ShowGroup11()
        {
            _content.StateMachine.SendEvent(States.ShowGroup11);
        }
        
        public void Content_ShowGroup12()
        {
            _content.StateMachine.SendEvent(States.ShowGroup12);
        }

        /// <summary>
        /// The Char_ and Badge_ methods send the same ShowGroup events to the char and badge nodes
        /// instead of the content node.
        /// </summary>
        public void Char_ShowGroup0()
        {
            _char.StateMachine.SendEvent(States.ShowGroup0);
        }
        
        public void Char_ShowGroup1()
        {
            _char.StateMachine.SendEvent(States.ShowGroup1);
        }
        
        public void Char_ShowGroup2()
        {
            _char.StateMachine.SendEvent(States.ShowGroup2);
        }
        
        public void Char_ShowGroup3()
        {
            _char.StateMachine.SendEvent(States.ShowGroup3);
        }
        
        public void Char_ShowGroup4()
        {
            _char.StateMachine.SendEvent(States.ShowGroup4);
        }
        
        public void Char_ShowGroup5()
        {
            _char.StateMachine.SendEvent(States.ShowGroup5);
        }
        
        public void Char_ShowGroup6()
        {
            _char.StateMachine.SendEvent(States.ShowGroup6);
        }
        
        public void Char_ShowGroup7()
        {
            _char.StateMachine.SendEvent(States.ShowGroup7);
        }
        
        public void Char_ShowGroup8()
        {
            _char.StateMachine.SendEvent(States.ShowGroup8);
        }
        
        public void Char_ShowGroup9()
        {
            _char.StateMachine.SendEvent(States.ShowGroup9);
        }
        
        public void Char_ShowGroup10()
        {
            _char.StateMachine.SendEvent(States.ShowGroup10);
        }
        
        public void Char_ShowGroup11()
        {
            _char.StateMachine.SendEvent(States.ShowGroup11);
        }
        
        public void Char_ShowGroup12()
        {
            _char.StateMachine.SendEvent(States.ShowGroup12);
        }
        
        public void Badge_ShowGroup0()
        {
            _badge.StateMachine.SendEvent(States.ShowGroup0);
        }
        
        public void Badge_ShowGroup1()
        {
            _badge.StateMachine.SendEvent(States.ShowGroup1);
        }
        
        public void Badge_ShowGroup2()
        {
            _badge.StateMachine.SendEvent(States.ShowGroup2);
        }
        
        public void Badge_ShowGroup3()
        {
            _badge.StateMachine.SendEvent(States.ShowGroup3);
        }
        
        public void Badge_ShowGroup4()
        {
            _badge.StateMachine.SendEvent(States.ShowGroup4);
        }
        
        public void Badge_ShowGroup5()
        {
            _badge.StateMachine.SendEvent(States.ShowGroup5);
        }
        
        public void Badge_ShowGroup6()
        {
            _badge.StateMachine.SendEvent(States.ShowGroup6);
        }
        
        public void Badge_ShowGroup7()
        {
            _badge.StateMachine.SendEvent(States.ShowGroup7);
        }
        
        public void Badge_ShowGroup8()
        {
            _badge.StateMachine.SendEvent(States.ShowGroup8);
        }
        
        public void Badge_ShowGroup9()
        {
            _badge.StateMachine.SendEvent(States.ShowGroup9);
        }
        
        public void Badge_ShowGroup10()
        {
            _badge.StateMachine.SendEvent(States.ShowGroup10);
        }
        
        public void Badge_ShowGroup11()
        {
            _badge.StateMachine.SendEvent(States.ShowGroup11);
        }
        
        public void Badge_ShowGroup12()
        {
            _badge.StateMachine.SendEvent(States.ShowGroup12);
        }
                
        /// <summary>
        /// SetGroupReward chooses between these two from the rounded bonus percent: enabled above
        /// 0, disabled otherwise.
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
        /// Switch the ribbon inside the crown feature node; the ribbon is the parent of the percent
        /// text.
        /// </summary>
        public void CrownRibbon_OffRibbon()
        {
            _crownRibbon.StateMachine.SendEvent(States.OffRibbon);
        }

        public void CrownRibbon_ShowRibbon()
        {
            _crownRibbon.StateMachine.SendEvent(States.ShowRibbon);
        }
        
        /// <summary>
        /// Send hover and up events straight to the collect button's state machine.
        /// </summary>
        public void CollectPrizeBtn_NoSoundHover()
        {
            _collectPrizeBtn.StateMachine.SendEvent(States.NoSoundHover);
        }
        
        public void CollectPrizeBtn_YesSoundHover()
        {
            _collectPrizeBtn.StateMachine.SendEvent(States.YesSoundHover);
        }
        
        public void CollectPrizeBtn_Up()
        {
            _collectPrizeBtn.StateMachine.SendEvent(States.Up);
        }

        public void CoinBlast_Default()
        {
            _coinBlast.StateMachine.SendEvent(States.Default);
        }

        /// <summary>
        /// Sends the same event as the click handler, but synchronously through SendEvent rather
        /// than awaiting PostStateMachineEventAsync.
        /// </summary>
        public void CoinBlast_Anim()
        {
            _coinBlast.StateMachine.SendEvent(States.Anim);
        }

        #region initialize components
        /// <summary>
        /// Each node is looked up by id under a parent that was already found, so the order
        /// matters. _crownFeatureStates and _crownRibbon must be set before their children _prize,
        /// _oldPrize, _cross_line and _txt_ribbon are searched. Base initialization runs last,
        /// after every field is assigned.
        /// </summary>
        protected override void InitializeComponents()
        {
            _content = _sceneObject.FindById<ControlNode>("content");
            _particlesState = _content.FindById<ControlNode>("particlesState");
            _title = _content.FindById<RenderStatesNode>("title");
            _char = _content.FindById<ControlNode>("char");
            _badge = _content.FindById<ControlNode>("badge");
            _nameOfGodContainer = _content.FindById<LinearLayoutGroupNode>("nameOfGodContainer");
            _crownFeatureStates = _content.FindById<ControlNode>("crownFeatureStates");
            _prize = _crownFeatureStates.FindById<BitmapTextNode>("prize");
            _collectPrizeBtn = _content.FindById<ButtonNode>("collectPrizeBtn");
            _coinBlast = _content.FindById<ControlNode>("coinBlast");
            _nameOfGod = _nameOfGodContainer.FindById<BitmapTextNode>("nameOfGod");
            _crownRibbon = _crownFeatureStates.FindById<ControlNode>("crownRibbon");
            _txt_ribbon = _crownRibbon.FindById<BitmapTextNode>("txt_ribbon");
            _oldPrize = _crownFeatureStates.FindById<BitmapTextNode>("oldPrize");
            _cross_line = _crownFeatureStates.FindById<NinePatchNode>("cross_line");
            base.InitializeComponents();
        }
        #endregion
    }
}

/*
 * Builds the scene-backed popup variant whose statue node sits inside a character node.
 * InitializeComponents resolves the nodes by id, and the Set methods then write text or trigger
 * state-machine events. OnInitialize builds a fourteen-entry statue list, and
 * InitializeInitialAnimationStates builds a thirteen-entry table keyed by set id. These two tables
 * back SetStatueState and SetInitialAnimation respectively, so both setters need their table built
 * first. The collect button awaits the coin-blast event before closing.
 */
using System.Collections.Generic;
using ZALVETIA.Common.UI.UserInterface.Popups;
using ZALVETIA.Common.UserInterface.Popups;
using Evtero.Ext;
using Evtero.Scene.V3;
using Evtero.Scene.V3.Layout;
using Evtero.Scene.V3.Widgets;
using Slots.Common.Scene.Resources;
using Evtero.Fsm;
using Evtero.Utils;

namespace ZALVETIA.Common.UI.UserInterface.CollectiblesCommon.GroupCompletePopup
{
    /// <summary>
    /// Offers statue states 0 to 13 and group offsets 0 to 12, one more of each than the other
    /// variant.
    /// </summary>
    [DynamicSceneResource("{FourKingdoms}/CompletedGroupPopup/scene.object")]
    public class FourKingdomsGroupCompletePopup : BaseAlbumGroupCompletePopup
    {
        #region stateMachines
        /// <summary>
        /// Assigned only in InitializeComponents and null before it. _char and _nameOfGodContainer
        /// also act as the parents searched for statueStates and nameOfGod.
        /// </summary>
        protected ControlNode _content;
        protected ControlNode _actsToGoText;
        protected RenderStatesNode _title;
        protected ControlNode _char;
        protected LinearLayoutGroupNode _nameOfGodContainer;
        protected BitmapTextNode _prize;
        protected ButtonNode _collectPrizeBtn;
        protected ControlNode _coinBlast;
        protected MultilineBitmapTextNode _actsValue;
        protected ControlNode _statueStates;
        protected BitmapTextNode _nameOfGod;
        #endregion stateMachines

        public FourKingdomsGroupCompletePopup(ContainerNode node) : base(node)
        {
        }

        /// <summary>
        /// Needs _collectPrizeBtn from InitializeComponents, or the subscription throws
        /// NullReferenceException. Running this again adds a second subscription, so one click
        /// would then run the handler twice.
        /// </summary>
        protected override void OnInitialize()
        {
            _collectPrizeBtn.Clicked += CollectPrizeBtnOnClicked;

            #region stateActions
            // The list index is the statue number, from index 0 ("statue0") to index 13
            // ("statue13"). Positions come from this list, not from where each method is declared,
            // so StatueStates_Statue0 is index 0 even though it is declared last.
            _statueState = new List<System.Action>()
            {
                                   StatueStates_Statue0,
                                   StatueStates_Statue1,
                                   StatueStates_Statue2,
                                   StatueStates_Statue3,
                                   StatueStates_Statue4,
                                   StatueStates_Statue5,
                                   StatueStates_Statue6,
                                   StatueStates_Statue7,
                                   StatueStates_Statue8,
                                   StatueStates_Statue9,
                                   StatueStates_Statue10,
                                   StatueStates_Statue11,
                                   StatueStates_Statue12,
                                   StatueStates_Statue13,
            };
            #endregion stateActions

            // The base initialization runs after the handler and the statue list exist.
            base.OnInitialize();
        }

        /// <summary>
        /// The button's Clicked event starts this without awaiting it. Control returns at the
        /// await, and Close runs once the posted event's task completes.
        /// </summary>
        protected override async void CollectPrizeBtnOnClicked()
        {
            // A faulted task throws here and skips Close. The literal matches States.Anim.
            await _coinBlast.PostStateMachineEventAsync("anim");
            Close();
        }

        /// <summary>
        /// Maps firstAlbumSetId + n to Content_ShowGroupn for n from 0 to 12. For example,
        /// firstAlbumSetId = 1 gives keys 1 to 13, and key 13 sends "show_group_12". Each call
        /// replaces the earlier table.
        /// </summary>
        public override void InitializeInitialAnimationStates(int firstAlbumSetId)
        {
            #region stateCollections
            // Thirteen distinct offsets, so no duplicate key can arise within the initializer.
            _groupIconStates = new Dictionary<int, System.Action>()
            {

                {firstAlbumSetId,Content_ShowGroup0},
                {firstAlbumSetId+1,Content_ShowGroup1},
                {firstAlbumSetId+2,Content_ShowGroup2},
                {firstAlbumSetId+3,Content_ShowGroup3},
                {firstAlbumSetId+4,Content_ShowGroup4},
                {firstAlbumSetId+5,Content_ShowGroup5},
                {firstAlbumSetId+6,Content_ShowGroup6},
                {firstAlbumSetId+7,Content_ShowGroup7},
                {firstAlbumSetId+8,Content_ShowGroup8},
                {firstAlbumSetId+9,Content_ShowGroup9},
                {firstAlbumSetId+10,Content_ShowGroup10},
                {firstAlbumSetId+11,Content_ShowGroup11},
                {firstAlbumSetId+12,Content_ShowGroup12},

            };
            #endregion stateCollections
        }


        public override void SetGroupReward(double reward, double multiplier)
        {
            // The prize text is the output of the ToCommaSeparatedString extension applied to
            // reward.
            _prize.TextRenderer.Text = reward.ToCommaSeparatedString();
        }

        public override void SetGroupName(string groupName)
        {
            // Uppercases with the current culture before display, and a null groupName throws
            // NullReferenceException.
            _nameOfGod.TextRenderer.Text = groupName.ToUpper();
        }

        public override void SetCountOfRemainingGroups(int count)
        {
            // Shown as int.ToString() in the current culture with no range check applied.
            _actsValue.TextRenderer.Text = count.ToString();
        }

        /// <summary>
        /// Exactly one of "shown" or "hidden" is sent, chosen by isVisible.
        /// </summary>
        public override void SetActsToGoTextVisibility(bool isVisible)
        {
            if (isVisible)
            {
                ActsToGoText_Shown();
                return;
            }
            ActsToGoText_Hidden();
        }

        public override void SetInitialAnimation(int groupId)
        {
            // Throws NullReferenceException if InitializeInitialAnimationStates has not run, and
            // KeyNotFoundException for an id outside firstAlbumSetId to firstAlbumSetId + 12.
            _groupIconStates[groupId]();
        }

        public override void SetStatueState(int state)
        {
            // Valid states are 0 to 13. For example, 13 sends "statue13", while 14 or a negative
            // value throws ArgumentOutOfRangeException.
            _statueState[state]();
        }

        #region States

        /// <summary>
        /// String constants handed to SendEvent by the wrappers below. Declaration order inside
        /// this class has no effect on the statue list.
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

            public const string Hidden = "hidden";
            public const string Shown = "shown";

            public const string Statue1 = "statue1";
            public const string Statue2 = "statue2";
            public const string Statue3 = "statue3";
            public const string Statue4 = "statue4";
            public const string Statue5 = "statue5";
            public const string Statue6 = "statue6";
            public const string Statue7 = "statue7";
            public const string Statue8 = "statue8";
            public const string Statue9 = "statue9";
            public const string Statue10 = "statue10";
            public const string Statue11 = "statue11";
            public const string Statue12 = "statue12";
            public const string Statue13 = "statue13";
            public const string Statue0 = "statue0";

            public const string NoSoundHover = "noSoundHover";
            public const string YesSoundHover = "yesSoundHover";
            public const string Up = "up";

            public const string Default = "default";
            public const string Anim = "anim";
        }
        #endregion States

        #region Content

        /// <summary>
        /// Content wrappers each send one fixed event to the content node. Content_ShowGroup0 to
        /// Content_ShowGroup12 are the targets of the group-id table.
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
        #endregion Content

        #region ActsToGoText

        public void ActsToGoText_Hidden()
        {
            _actsToGoText.StateMachine.SendEvent(States.Hidden);
        }
        public void ActsToGoText_Shown()
        {
            _actsToGoText.StateMachine.SendEvent(States.Shown);
        }
        #endregion ActsToGoText

        #region Char

        /// <summary>
        /// These send the same show_group events to the char node, the parent of statueStates,
        /// independently of the content node.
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
        #endregion Char

        #region StatueStates

        /// <summary>
        /// Each sends its statue event to statueStates, which InitializeComponents finds inside
        /// char rather than directly inside content.
        /// </summary>
        public void StatueStates_Statue1()
        {
            _statueStates.StateMachine.SendEvent(States.Statue1);
        }
        public void StatueStates_Statue2()
        {
            _statueStates.StateMachine.SendEvent(States.Statue2);
        }
        public void StatueStates_Statue3()
        {
            _statueStates.StateMachine.SendEvent(States.Statue3);
        }
        public void StatueStates_Statue4()
        {
            _statueStates.StateMachine.SendEvent(States.Statue4);
        }
        public void StatueStates_Statue5()
        {
            _statueStates.StateMachine.SendEvent(States.Statue5);
        }
        public void StatueStates_Statue6()
        {
            _statueStates.StateMachine.SendEvent(States.Statue6);
        }
        public void StatueStates_Statue7()
        {
            _statueStates.StateMachine.SendEvent(States.Statue7);
        }
        public void StatueStates_Statue8()
        {
            _statueStates.StateMachine.SendEvent(States.Statue8);
        }
        public void StatueStates_Statue9()
        {
            _statueStates.StateMachine.SendEvent(States.Statue9);
        }
        public void StatueStates_Statue10()
        {
            _statueStates.StateMachine.SendEvent(States.Statue10);
        }
        public void StatueStates_Statue11()
        {
            _statueStates.StateMachine.SendEvent(States.Statue11);
        }
        public void StatueStates_Statue12()
        {
            _statueStates.StateMachine.SendEvent(States.Statue12);
        }
        public void StatueStates_Statue13()
        {
            _statueStates.StateMachine.SendEvent(States.Statue13);
        }
        public void StatueStates_Statue0()
        {
            _statueStates.StateMachine.SendEvent(States.Statue0);
        }
        #endregion StatueStates

        #region CollectPrizeBtn

        /// <summary>
        /// Events sent straight to the collect button's own state machine.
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
        #endregion CollectPrizeBtn

        #region CoinBlast

        /// <summary>
        /// A synchronous SendEvent wrapper. The click handler instead awaits
        /// PostStateMachineEventAsync with the same "anim" event.
        /// </summary>
        public void CoinBlast_Default()
        {
            _coinBlast.StateMachine.SendEvent(States.Default);
        }
        public void CoinBlast_Anim()
        {
            _coinBlast.StateMachine.SendEvent(States.Anim);
        }
        #endregion CoinBlast

        /// <summary>
        /// Parents come before children: content is found first, then actsValue inside
        /// actsToGoText, statueStates inside char, and nameOfGod inside the layout-group container.
        /// Moving a child lookup above its parent's assignment dereferences null.
        /// </summary>
        protected override void InitializeComponents()
        {
            _content = _sceneObject.FindById<ControlNode>("content");
            _actsToGoText = _content.FindById<ControlNode>("actsToGoText");
            _title = _content.FindById<RenderStatesNode>("title");
            _char = _content.FindById<ControlNode>("char");
            _nameOfGodContainer = _content.FindById<LinearLayoutGroupNode>("nameOfGodContainer");
            _prize = _content.FindById<BitmapTextNode>("prize");
            _collectPrizeBtn = _content.FindById<ButtonNode>("collectPrizeBtn");
            _coinBlast = _content.FindById<ControlNode>("coinBlast");
            _actsValue = _actsToGoText.FindById<MultilineBitmapTextNode>("actsValue");
            _statueStates = _char.FindById<ControlNode>("statueStates");
            _nameOfGod = _nameOfGodContainer.FindById<BitmapTextNode>("nameOfGod");
            // Called only after every node field here has been resolved.
            base.InitializeComponents();
        }
    }
}

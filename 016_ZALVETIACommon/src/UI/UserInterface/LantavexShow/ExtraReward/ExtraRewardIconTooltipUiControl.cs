/*
 * Shows and hides the extra-reward tooltip frame, which has one layout for one icon and another
 * for two. OnInitialize builds an ordered list of the two content holders and a list of layout
 * actions ordered by icon count. ShowTooltip picks a layout from the benefit count, and
 * HideTooltip sends the hide event. Both methods use IsVisible as a shared guard, so a repeated
 * show or hide sends no second event.
 */
using ZALVETIA.Common.UI.UserInterface.BenefitIcons;
using Slots.Common.Scene.Resources;
using Slots.Common.Screen;
using Evtero.Scene.V3;
using Evtero.Scene.V3.Widgets;
using Evtero.Scene.V3.Layout;
using System.Collections.Generic;
using System;

namespace ZALVETIA.Common.UI.UserInterface.LantavexShow.ExtraReward
{
    [SceneResource("LantavexShow/TopPanel/extraRewardIndicatorTooltip.object")]
    public class ExtraRewardIconTooltipUiControl : UiControl, IBenefitTooltipUiControl
    {
        public static class States
        {
            public const System.String HideIconsTooltip = @"hideIconsTooltip";
            public const System.String N2IconsTooltip = @"2IconsTooltip";
            public const System.String N1IconsTooltip = @"1IconsTooltip";
            public const System.String Up = @"up";
        }

        /// <summary>
        /// Index 0 shows the one-icon layout and index 1 the two-icon layout, so the position in
        /// this list encodes the icon count minus one.
        /// </summary>
        private IList<Action> _showTooltipActions;

        // Nodes.

        protected ControlNode _extraRewardIndicatorTooltipStates;
        protected ButtonNode _fakeBtn;
        protected ContainerNode _contentHolder2;
        protected ContainerNode _contentHolder1;

        /// <summary>
        /// Assigned in OnInitialize and null until then; index 0 is contentHolder1 and index 1 is
        /// contentHolder2.
        /// </summary>
        public IList<ContainerNode> TooltipHolders { get; private set; }

        public bool IsVisible { get; private set; }

        // Outputs.

        public event Action HideTriggered;

        public ExtraRewardIconTooltipUiControl(AbstractNode rootNode)
            : base(rootNode)
        {
        }

        protected override void OnInitialize()
        {
            base.OnInitialize();
            // The list takes whatever the node fields hold at this moment, so those fields must
            // already have been found by InitializeComponents.
            TooltipHolders = new List<ContainerNode> { _contentHolder1, _contentHolder2 };
            _showTooltipActions = new List<Action>
            {
                ExtraRewardIndicatorTooltipStates_1IconsTooltip,
                ExtraRewardIndicatorTooltipStates_2IconsTooltip
            };
        }

        /// <summary>
        /// The count is clamped to the last layout. For example, 1 gives index 0 (one icon), while
        /// 2 or 5 give index 1 (two icons). benefitsCount must be at least 1, because 0 gives index
        /// -1 and the list indexer throws.
        /// </summary>
        public void ShowTooltip(int benefitsCount)
        {
            var showTooltipAction =
                _showTooltipActions[Math.Min(benefitsCount - 1, _showTooltipActions.Count - 1)];
            // The index is computed before this check, so even a call made while already visible
            // needs a valid count.
            if (IsVisible)
            {
                return;
            }
            showTooltipAction?.Invoke();
            IsVisible = true;
        }

        /// <summary>
        /// IsVisible changes only through ShowTooltip and HideTooltip, so calling the state methods
        /// directly leaves it out of step with what the scene shows.
        /// </summary>
        public void HideTooltip()
        {
            if (!IsVisible)
            {
                return;
            }
            // The frame is hidden with a single event whichever layout was shown.
            ExtraRewardIndicatorTooltipStates_HideIconsTooltip();
            IsVisible = false;
        }

        public void ExtraRewardIndicatorTooltipStates_HideIconsTooltip()
        {
            Evtero.Fsm.BaseStateExtension.SendEvent(_extraRewardIndicatorTooltipStates.StateMachine, States.HideIconsTooltip);
        }

        public void ExtraRewardIndicatorTooltipStates_2IconsTooltip()
        {
            Evtero.Fsm.BaseStateExtension.SendEvent(_extraRewardIndicatorTooltipStates.StateMachine, States.N2IconsTooltip);
        }

        public void ExtraRewardIndicatorTooltipStates_1IconsTooltip()
        {
            Evtero.Fsm.BaseStateExtension.SendEvent(_extraRewardIndicatorTooltipStates.StateMachine, States.N1IconsTooltip);
        }

        public void FakeBtn_Up()
        {
            Evtero.Fsm.BaseStateExtension.SendEvent(_fakeBtn.StateMachine, States.Up);
        }

        protected override void InitializeComponents()
        {
            _extraRewardIndicatorTooltipStates =
                _sceneObject.FindById<ControlNode>("extraRewardIndicatorTooltipStates");
            _fakeBtn = _extraRewardIndicatorTooltipStates.FindById<ButtonNode>("fakeBtn");
            _contentHolder2 = _extraRewardIndicatorTooltipStates.FindById<ContainerNode>("contentHolder2");
            _contentHolder1 = _extraRewardIndicatorTooltipStates.FindById<ContainerNode>("contentHolder1");
            base.InitializeComponents();
        }
    }
}

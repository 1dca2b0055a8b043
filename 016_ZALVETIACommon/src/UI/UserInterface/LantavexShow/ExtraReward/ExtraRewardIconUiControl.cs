/*
 * Wraps the extra-reward indicator button and the node that a tooltip is attached under.
 * InitializeComponents finds both nodes, and OnInitialize forwards every button click to
 * InfoButtonClicked.
 */
using Slots.Common.Scene.Resources;
using Slots.Common.Screen;
using Evtero.Scene.V3;
using Evtero.Scene.V3.Widgets;
using Evtero.Scene.V3.Layout;
using System;

namespace ZALVETIA.Common.UI.UserInterface.LantavexShow.ExtraReward
{
    [SceneResource("LantavexShow/TopPanel/extraRewardIndicator.object")]
    public class ExtraRewardIconUiControl : UiControl
    {
        public static class States
        {
            public const System.String Up = @"up";
        }

        // Nodes.

        protected ButtonNode _extraRewardIndicatorButton;
        protected ControlNode _extraRewardTooltipHolder;

        /// <summary>
        /// Exposes the holder node typed as a ContainerNode, so callers can place a tooltip under
        /// it without reaching into the scene.
        /// </summary>
        public ContainerNode TooltipHolder => _extraRewardTooltipHolder;

        // Outputs.

        public event Action InfoButtonClicked;

        public ExtraRewardIconUiControl(AbstractNode rootNode)
            : base(rootNode)
        {
        }

        protected override void OnInitialize()
        {
            // The lambda reads InfoButtonClicked at click time, so handlers added after
            // initialization still receive clicks, and a click with no subscribers does nothing.
            _extraRewardIndicatorButton.Clicked += () => InfoButtonClicked?.Invoke();
        }

        public void ExtraRewardIndicatorButton_Up()
        {
            // Sends the button's up event directly, without raising InfoButtonClicked.
            Evtero.Fsm.BaseStateExtension.SendEvent(_extraRewardIndicatorButton.StateMachine, States.Up);
        }

        protected override void InitializeComponents()
        {
            _extraRewardIndicatorButton = _sceneObject.FindById<ButtonNode>("extraRewardIndicatorButton");
            _extraRewardTooltipHolder = _sceneObject.FindById<ControlNode>("extraRewardTooltipHolder");
            base.InitializeComponents();
        }
    }
}

/*
 * Hosts the benefits tooltip, with a fill holder and a respin holder that each receive one line
 * control built by a caller-supplied async creator. InitializeComponents resolves the tooltip node
 * and the holders, container and button beneath it. OnInitialize then hooks the button's Clicked
 * so that clicks are forwarded through MoreInfoClicked. Showing and hiding the tooltip and the
 * more-info area is done by sending fixed events from States to their state machines.
 */
using System;
using System.Threading.Tasks;
using Evtero.Fsm;
using Evtero.Scene.V3;
using Evtero.Scene.V3.Widgets;
using Slots.Common.Scene.Resources;
using Slots.Common.Screen;

namespace ZALVETIA.Common.UI.UserInterface.TimeTravelBonus.BenefitTooltip
{
    [NotUniquePerMoment(1)]
    [SceneResource("TimeTravelBonus/TtbBenefitsTooltip/benefitsTooltip.object")]
    public class TtbBenefitTooltipUiControl : UiControl
    {
        #region Protected Fields

        /// <summary>
        /// Root of the tooltip; every other node is looked up beneath it, and its state machine
        /// takes the show and hide tooltip events.
        /// </summary>
        protected ControlNode _benefitsTooltip;

        protected ContainerNode _fillIconHolder;

        protected ContainerNode _respinIconHolder;

        protected ControlNode _moreInfoContainer;

        protected ButtonNode _moreInfoBtn;
        #endregion

        #region Public Properties

        /// <summary>
        /// Set by AddRespinLineAsync; null until that completes and replaced if it is called again.
        /// </summary>
        public TtbBenefitTooltipLineUiControl RespinLine { get; private set; }

        /// <summary>
        /// Set by AddFillLineAsync, with the same null-until-set and replace-on-repeat behaviour as
        /// RespinLine.
        /// </summary>
        public TtbBenefitTooltipLineUiControl FillLine { get; private set; }

        #endregion
        #region Public Events

        /// <summary>
        /// Plain public delegate field, so callers assign or combine handlers on it directly.
        /// </summary>
        public Action MoreInfoClicked;

        #endregion
        #region Constructors

        public TtbBenefitTooltipUiControl(AbstractNode rootNode) : base(rootNode)
        {
        }
        #endregion
        #region Protected Methods

        /// <summary>
        /// Subscribing needs _moreInfoBtn to be set already by InitializeComponents, since
        /// subscribing through a null field throws.
        /// </summary>
        protected override void OnInitialize()
        {
            base.OnInitialize();
            _moreInfoBtn.Clicked += OnMoreInfoClicked;
        }

        /// <summary>
        /// The null-conditional call makes a click with no handler assigned do nothing.
        /// </summary>
        private void OnMoreInfoClicked()
        {
            MoreInfoClicked?.Invoke();
        }
        #endregion
        #region Public Methods
        /// <summary>
        /// The creator receives the respin holder as the parent for the new line. If its task
        /// faults, the exception propagates before the assignment, so RespinLine keeps its previous
        /// value.
        /// </summary>
        public async Task AddRespinLineAsync(Func<ContainerNode, Task<TtbBenefitTooltipLineUiControl>> lineCreator)
        {
            RespinLine = await lineCreator.Invoke(_respinIconHolder);
        }

        /// <summary>
        /// Same flow as AddRespinLineAsync, but with the fill holder and FillLine.
        /// </summary>
        public async Task AddFillLineAsync(Func<ContainerNode, Task<TtbBenefitTooltipLineUiControl>> lineCreator)
        {
            FillLine = await lineCreator.Invoke(_fillIconHolder);
        }
        #endregion
        #region Private Methods
        #region StatesMethods

        #region _benefitsTooltip
        /// <summary>
        /// The tooltip as a whole is shown or hidden through its root node's state machine,
        /// separately from the more-info container.
        /// </summary>
        public void BenefitsTooltip_HideBenefitsTooltip()
        {
            _benefitsTooltip.StateMachine.SendEvent(States.HideBenefitsTooltip);
        }

        public void BenefitsTooltip_ShowBenefitsTooltip()
        {
            _benefitsTooltip.StateMachine.SendEvent(States.ShowBenefitsTooltip);
        }
        #endregion _benefitsTooltip

        #region _moreInfoContainer
        /// <summary>
        /// Hides or shows only the more-info area. The tooltip's own show state is not changed by
        /// these calls.
        /// </summary>
        public void MoreInfoContainer_Hide()
        {
            _moreInfoContainer.StateMachine.SendEvent(States.Hide);
        }

        public void MoreInfoContainer_Show()
        {
            _moreInfoContainer.StateMachine.SendEvent(States.Show);
        }
        #endregion _moreInfoContainer

        #region _moreInfoBtn
        public void MoreInfoBtn_Up()
        {
            _moreInfoBtn.StateMachine.SendEvent(States.Up);
        }
        #endregion _moreInfoBtn

        #endregion StatesMethods

        #endregion Private Methods
        #region Protected Methods

        /// <summary>
        /// Each parent is assigned before the children searched under it: the holders and container
        /// sit under benefitsTooltip, and the button under moreInfoContainer.
        /// </summary>
        protected override void InitializeComponents()
        {
            _benefitsTooltip = _sceneObject.FindById<ControlNode>("benefitsTooltip");
            _fillIconHolder = _benefitsTooltip.FindById<ContainerNode>("fillIconHolder");
            _respinIconHolder = _benefitsTooltip.FindById<ContainerNode>("respinIconHolder");
            _moreInfoContainer = _benefitsTooltip.FindById<ControlNode>("moreInfoContainer");
            _moreInfoBtn = _moreInfoContainer.FindById<ButtonNode>("moreInfoBtn");
            base.InitializeComponents();
        }

        #endregion
        #region Public Nested Types

        public static class States
        {
            public const string HideBenefitsTooltip = "hideBenefitsTooltip";
            public const string ShowBenefitsTooltip = "showBenefitsTooltip";
            public const string Hide = "hide";
            public const string Show = "show";
            public const string Up = "up";
        }
        #endregion
    }
}

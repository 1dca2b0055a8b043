/*
 * Builds a landscape popup from a benefit scene object by resolving a tree of nodes under
 * popupsStates: a button state machine with three buttons, and a card mask that holds a linear
 * layout group exposed as ItemPlaceholder. Visual changes are made by sending string events either
 * to the buttonsStates machine or to a single button's own machine. Clicks on any of the three
 * buttons are funnelled into the one ActivateButtonClicked event, wired in OnInitialize.
 */
using System;
using System.Collections.Generic;
using ZALVETIA.Common.UI.UserInterface.Popups;
using ZALVETIA.Common.UserInterface.Popups;
using Evtero;
using Evtero.Fsm;
using Evtero.Scene.V3;
using Evtero.Scene.V3.Widgets;
using Slots.Common.Scene.Resources;

namespace ZALVETIA.Common.UI.UserInterface.CollectiblesCommon.BenefitPopup
{
    [DynamicSceneResource("{LantavexShow}/BenefitPopup/BenefitPopup.object")]
    public class AlbumBenefitPopup : PopupV3Layout<Unit>
    {
        /// <summary>
        /// Active, Collect and CollectAndActivate are sent to the buttonsStates machine; Up is sent
        /// to one button's own machine.
        /// </summary>
        public static class States
        {
            public const string Active = "active";
            public const string Collect = "collect";
            public const string CollectAndActivate = "collectAndActivate";
            public const string Up = "up";
        }

        protected ControlNode _popupsStates;
        protected ControlNode _buttonsStates;
        protected ContainerNode _cardMask;

        /// <summary>
        /// Every node with id chest under popupsStates, gathered with FindAllById rather than a
        /// single lookup.
        /// </summary>
        protected IReadOnlyCollection<ContainerNode> _popupsStateschest;
        protected ButtonNode _activeBtn;
        protected ButtonNode _collectBtn;
        protected ButtonNode _collectAndActivateBtn;
        protected Evtero.Scene.V3.Layout.LinearLayoutGroupNode _itemPlaceholder;

        public override OrientationInPortrait OrientationInPortrait =>
            OrientationInPortrait.Landscape;

        public Evtero.Scene.V3.Layout.LinearLayoutGroupNode ItemPlaceholder => _itemPlaceholder;

        /// <summary>
        /// Raised by all three buttons alike, so a handler cannot tell from the event alone which
        /// button was clicked.
        /// </summary>
        public event Action ActivateButtonClicked;

        public AlbumBenefitPopup(ContainerNode node) : base(node)
        {
        }

        protected override void OnInitialize()
        {
            base.OnInitialize();

            // The null-conditional invoke turns a click into a no-op while nothing is subscribed.
            _activeBtn.Clicked += () => ActivateButtonClicked?.Invoke();
            _collectBtn.Clicked += () => ActivateButtonClicked?.Invoke();
            _collectAndActivateBtn.Clicked += () => ActivateButtonClicked?.Invoke();
        }


        public void ButtonsStates_Active()
        {
            _buttonsStates.StateMachine.SendEvent(States.Active);
        }

        public void ButtonsStates_Collect()
        {
            _buttonsStates.StateMachine.SendEvent(States.Collect);
        }

        public void ButtonsStates_CollectAndActivate()
        {
            _buttonsStates.StateMachine.SendEvent(States.CollectAndActivate);
        }

        public void ActiveBtn_Up()
        {
            _activeBtn.StateMachine.SendEvent(States.Up);
        }

        public void CollectBtn_Up()
        {
            _collectBtn.StateMachine.SendEvent(States.Up);
        }

        public void CollectAndActivateBtn_Up()
        {
            _collectAndActivateBtn.StateMachine.SendEvent(States.Up);
        }

        protected override void InitializeComponents()
        {
            // Lookups are nested: buttonsStates and cardMask are searched under popupsStates, the
            // buttons under buttonsStates and the placeholder under cardMask, so each parent must
            // be found before its children.
            _popupsStates = _sceneObject.FindById<ControlNode>("popupsStates");
            _buttonsStates = _popupsStates.FindById<ControlNode>("buttonsStates");
            _cardMask = _popupsStates.FindById<ContainerNode>("cardMask");

            _popupsStateschest = _popupsStates.FindAllById<ContainerNode>("chest");
            _activeBtn = _buttonsStates.FindById<ButtonNode>("activeBtn");
            _collectBtn = _buttonsStates.FindById<ButtonNode>("collectBtn");
            _collectAndActivateBtn = _buttonsStates.FindById<ButtonNode>("collectAndActivateBtn");
            _itemPlaceholder = _cardMask.FindById<Evtero.Scene.V3.Layout.LinearLayoutGroupNode>("itemPlaceholder");

            base.InitializeComponents();
        }
    }
}

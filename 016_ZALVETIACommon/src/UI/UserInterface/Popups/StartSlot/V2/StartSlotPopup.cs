/*
 * Shows a slot start popup that waits for a named animation state and closes with true when that
 * state's entry finishes. Showing raises OnOpened, and back navigation is allowed only when Init
 * was given isPossibleClose.
 */
using System;
using ZALVETIA.Common.UserInterface.Popups;
using ReelsEngine.BaseGame.ReelNetAPI;
using Evtero.Fsm;
using Evtero.Models;
using Evtero.Scene.V2;
using Autofac;
using Slots.Common.Machines;
using XLog;
using IResourceFactory = Slots.Common.Machines.IResourceFactory;

namespace ZALVETIA.Common.UI.UserInterface.Popups.StartSlot.V2
{
    public class StartSlotPopup : InnerPopup<bool>, IStartSlotPopup
    {
        public TransformModel TransformModel => SceneObject.TransformModel;
        public event Action OnOpened = () => { };
        private AbstractState _animState;

        private bool _isPossibleClose;

        public StartSlotPopup(IResourceFactory resourceFactory, string scenePath) : base(
            resourceFactory, scenePath)
        {
        }

        /// <summary>
        /// Only subscribes to the state's enter action and does not send the event that enters it.
        /// Each further call adds another close handler.
        /// </summary>
        public void Init(SpinResponse spinResponse, string animName, bool isPossibleClose)
        {
            _isPossibleClose = isPossibleClose;
            _animState = _sceneObject.StateMachine.FindStateById<AbstractState>(animName);

            _animState.EnterAction.Done += () => { DoClose(true); };
        }


        public override void OnShow()
        {
            OnOpened();
        }

        public override bool OnNavigateBack()
        {
            // When closing is not allowed, this returns false without calling the base handler.
            return _isPossibleClose && base.OnNavigateBack();
        }
    }
}

/*
 * Starts the popup by driving its scene state machine straight into the "show" state when
 * initialization runs, and closes it with a false result once that state's enter action finishes.
 * Showing only raises the Show event.
 */
using System;
using Autofac;
using ZALVETIA.Common.UserInterface.Popups;
using Evtero.Ext;
using Slots.Common.Machines;
using XLog;
using IResourceFactory = Slots.Common.Machines.IResourceFactory;

namespace ZALVETIA.Common.UI.UserInterface.Popups.ReSpin.Start.V2
{
    public class EmptyStartRespinPopup : InnerPopup<bool>
    {
        public event Action Show = () => { };
        private const string ShowState = "show";

        public EmptyStartRespinPopup(IResourceFactory resourceFactory, string sceneName) :
            base(resourceFactory, sceneName)
        {
        }

        protected override void OnInitialized()
        {
            base.OnInitialized();
            var showState = _sceneObject.StateMachine.FindStateById<Evtero.Fsm.AbstractState>(ShowState);
            // Subscribing before posting the state event means the close handler is in place
            // whenever the enter action completes.
            showState.EnterAction.Done += () => { DoClose(false); };
            _sceneObject.PostStateMachineEvent(showState.Id);
        }

        public override void OnShow()
        {
            Show?.Invoke();
        }
    }
}

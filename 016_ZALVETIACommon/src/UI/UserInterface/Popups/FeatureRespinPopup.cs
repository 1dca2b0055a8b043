/*
 * Plays the animation state that matches a respin feature id, then closes the popup with false
 * when that state's enter action reports done. An unknown id closes the popup immediately. The
 * "states" node has to be resolved in OnInitialized before Init can look up states in it.
 */
using System;
using System.Collections.Generic;
using Evtero.Ext;
using Evtero.Scene.V2;
using Slots.Common.Machines;
using ZALVETIA.Common.UserInterface.Popups;

namespace ZALVETIA.Common.UI.UserInterface.Popups
{
    public class FeatureRespinPopup : InnerPopup<bool>
    {
        /// <summary>
        /// Maps a feature id to the id of a state in the "states" node's state machine. Ids without
        /// an entry cause Init to close the popup at once.
        /// </summary>
        private readonly Dictionary<int, string> _statesDictionary;
        private SceneObject _statesHolder;
        public event Action Show = delegate {  };

        public FeatureRespinPopup(IResourceFactory resourceFactory, string sceneName) : base(resourceFactory, sceneName)
        {
            _statesDictionary = new Dictionary<int, string>
            {
                { 19, "wheel" },
                { 16, "plus_line" },
                { 17, "upgrade" }
            };
        }

        protected override void OnInitialized()
        {
            base.OnInitialized();
            // Init uses this node, so Init must run after OnInitialized.
            _statesHolder = _sceneObject.FindById<SceneObject>("states")!;
        }

        public void Init(int featureId)
        {
            if (!_statesDictionary.ContainsKey(featureId))
            {
                // An unknown id closes the popup with the same false result as a completed
                // animation.
                DoClose(false);
                return;
            }

            var stateId = _statesDictionary[featureId];
            var state = _statesHolder.StateMachine.FindStateById<Evtero.Fsm.AbstractState>(stateId);    
            // The handler is attached before the event is posted, so completion of the enter
            // action is not missed. Each call to Init adds another handler.
            state.EnterAction.Done += () => DoClose(false);
            _statesHolder.PostStateMachineEvent(state.Id);
        }

        public override void OnShow()
        {
            // Show starts as an empty delegate, so it holds at least that delegate unless a caller
            // assigns it elsewhere.
            Show?.Invoke();
        }
    }
}

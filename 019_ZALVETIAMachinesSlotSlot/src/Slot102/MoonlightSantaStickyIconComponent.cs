/*
 * Connects the sticky icons to the game-state machine. When the initial game state exits with free
 * spins still pending, the restored icons are recreated without animation. After each free spin,
 * the restored gold Santa icons get the animated sticky effect. When the end-of-free-spins state
 * exits, all sticky icons are removed. Load must run before the handlers fire, because they use
 * the load context and the animation's access to the engine.
 */
using System.Collections.Generic;
using ZALVETIA.Machines.Slot.EnvironmentComponents;
using ZALVETIA.Machines.Slot.SlotCommon;
using Evtero.Actions;
using ReelsEngine.V2ToV3Migration;

namespace ZALVETIA.Machines.Slot.Slot.Slot102
{
    internal class MoonlightSantaStickyIconComponent : StickyIconComponent
    {
        private readonly MoonlightSantaStickyIconAnimation _animation;
        private readonly List<int> _goldSantaIcons;
        private LoadContext _loadContext;
        private ActionActivator _animationActivator;
        
        public MoonlightSantaStickyIconComponent(List<int> goldSantaIcons, MoonlightSantaStickyIconAnimation animation)
        {
            _animation = animation;
            _goldSantaIcons = goldSantaIcons;
        }
        
        public override void Load(LoadContext context)
        {
            this._loadContext = context;
            _animation.Load(context);
        }

        public override void Subscribe()
        {
            GameStateMachine.InitGame.Exited += InitGameOnExited;
            GameStateMachine.FreeSpin.Exited += FreeSpinOnExited;
            // Hooked to the Exited event, so the sticky icons are removed when the
            // end-of-free-spins state is left.
            GameStateMachine.EndOfFreeSpins.Exited += EndOfFreeSpinsOnEntered;
        }

        private void InitGameOnExited()
        {
            if (GameStateMachine.InitGame.CurrentResponse.FreeSpins.Count > 0)
            {
                var icons = SpinResult.FindRestoredIcons();
                if (icons != null && icons.Count > 0)
                {
                    // Only creates the entities, so the sticky icons are shown when the game
                    // starts while free spins remain, with no animation or sound.
                    _animation.CreateStickyIcons(icons);
                }
            }
        }

        private void FreeSpinOnExited()
        {
            var icons = SpinResult.FindRestoredIcons(_goldSantaIcons);
            if (icons != null && icons.Count > 0)
            {
                var animAction = _animation.StartStickyIcons(icons);
                // The activator is kept in a field while its action runs, and ActionOnDone
                // detaches the handler and clears the field once the action is done.
                _animationActivator = new ActionActivator(_loadContext.Scene.GetFramePulse(), animAction);
                _animationActivator.Action.Done += ActionOnDone;
                _animationActivator.Start();
            }
        }

        private void ActionOnDone()
        {
            _animationActivator.Action.Done -= ActionOnDone;
            _animationActivator = null;
        }

        private void EndOfFreeSpinsOnEntered()
        {
            _animation.RemoveStickyIcons();
        }

        public override void Unsubscribe()
        {
            // Returns early when Unsubscribe runs before a state machine has been assigned.
            if (GameStateMachine == null)
            {
                return;
            }
            GameStateMachine.InitGame.Exited -= InitGameOnExited;
            GameStateMachine.FreeSpin.Exited -= FreeSpinOnExited;
            GameStateMachine.EndOfFreeSpins.Exited -= EndOfFreeSpinsOnEntered;
        }
    }
}

/*
 * Wires the banana peel feature into the game state machine. Load keeps the scene, the resource
 * factory and an animation builder; ProcessEnvironment creates the wild activator; Initialize
 * subscribes to state events and wraps four stop-spin transitions in a lazily built animation.
 * When the footer is in free spins and the response's free-spin mode is the banana peel mode, the
 * wrapped transition sends PopupIsOpened, plays the feature animation and then the transition's
 * own action. Expanded wilds are hidden when a request starts and when free spins end, and the
 * video scene is unloaded when free spins end.
 */
using ZALVETIA.Machines.Slot.Components;
using ZALVETIA.Machines.Slot.EnvironmentComponents;
using ZALVETIA.Machines.Slot.Footer;
using ZALVETIA.Machines.Slot.SlotCommon;
using Evtero; 
using Evtero.Actions;
using Evtero.Actions.Interval;
using ReelsEngine;
using ReelsEngine.BaseGame.GameStateMachine.Transitions.Infra;
using ReelsEngine.BaseGame.ReelNetAPI;
using Slots.Common.Machines;
using System.Collections.Generic;
using static ZALVETIA.Machines.Slot.Events.SlotEvents;

// ReSharper disable once CheckNamespace
namespace ZALVETIA.Machines.Slot.Slot.Slot80
{
    internal class WildMonkeysBananaPeelSpinsAnimationComponent : CommonWildActivatorComponent
    {
        private readonly FooterComponent _footerComponent;

        IReelAnimationActivator _wildActivator;
        WildMonkeysBananaPeelSpinsAnimation _animation;
        IResourceFactory _resourceFactory;

        public WildMonkeysBananaPeelSpinsAnimationComponent(FooterComponent footerComponent, int slotColumns,
            IEnumerable<IconDescr> wildIndexes, int maxWildsPerReel = 1)
        : base(slotColumns, wildIndexes, maxWildsPerReel)
        {
            _footerComponent = footerComponent;
        }

        public override void Load(LoadContext context)
        {
            _scene = context.Scene;
            _resourceFactory = context.ResourceFactory;
            _animation = new WildMonkeysBananaPeelSpinsAnimation(context);
            // The fields are filled before base.Load runs.
            base.Load(context);
        }

        public override void ProcessEnvironment()
        {
            // Uses _scene and _resourceFactory from Load, so this must run after Load.
            _wildActivator = CreateWildActivator(_scene, _resourceFactory, MachineEnvironment);
            _wildActivator.Engine = MachineEnvironment.ReelEngine;
        }

        public override void Initialize()
        {
            base.Initialize();
            SetGameEnvironment(MachineEnvironment);
            GameStateMachine.EndOfFreeSpins.Entered += HideExpandedWilds;
            GameStateMachine.EndOfFreeSpins.Entered += UnloadAnimationResources;
            GameStateMachine.MakeRequest.Entering += HideExpandedWilds;
            AddAnimationOnTransition(GameStateMachine.MakeRequestToStopRegularSpin);
            AddAnimationOnTransition(GameStateMachine.MakeRequestToStopBeginFreeSpin);
            AddAnimationOnTransition(GameStateMachine.MakeRequestToStopFreeSpin);
            AddAnimationOnTransition(GameStateMachine.MakeRequestToStopScatter);
        }

        public override void Unsubscribe()
        {
            // Returns early when the state machine or either state is null; removing a handler
            // that was never added does nothing in C#, so an extra call is harmless.
            if(GameStateMachine == null || GameStateMachine.EndOfFreeSpins == null || GameStateMachine.MakeRequest == null)
                return;
            GameStateMachine.EndOfFreeSpins.Entered -= HideExpandedWilds;
            GameStateMachine.EndOfFreeSpins.Entered -= UnloadAnimationResources;
            GameStateMachine.MakeRequest.Entering -= HideExpandedWilds;
        }


        /// <summary>
        /// Stops the banana peel wild at row 0 on every column; the null-conditional makes this a
        /// no-op before ProcessEnvironment has created the activator.
        /// </summary>
        private void HideExpandedWilds()
        {
            for (var i = 0; i < _slotColumns; i++)
            {
                _wildActivator?.Stop(i, 0, WildMonkeysConstants.BANANA_PEEL_WILD_INDEX, 0);
            }
        }

        private void AddAnimationOnTransition(ResponseTransition<SpinResponse> transition)
        {
            // The original action is captured once, when the transition is wrapped, and is reused
            // by every animation the factory builds.
            var currentAnimation = transition.Action;
            transition.SetLazyAnimation(() =>
            {
                // The footer and CurrentResponse are read when the factory runs, not when
                // Initialize wires it.
                if (_footerComponent.Footer.IsFreeSpins && CurrentResponse.freeSpinModeId == WildMonkeysConstants.BANANA_PEEL_FREESPINS_ID)
                {
                    return new SequenceInterval(
                        new FuncIntervalAction(() =>
                        {
                            MachineEnvironment.EventAggregator.SendMessageAsync<PopupIsOpened>();
                        }),
                        new SequenceInterval(_animation.GetStartAnimationActions(CurrentResponse, _wildActivator)),
                        currentAnimation);
                }
                return currentAnimation;
            });
        }

        private void UnloadAnimationResources()
        {
            _animation.UnLoadVideoScene();
        }

        public override void Dispose()
        {
            // _animation is null if Load never ran.
            _animation?.Dispose();
            base.Dispose();
        }
    }
}

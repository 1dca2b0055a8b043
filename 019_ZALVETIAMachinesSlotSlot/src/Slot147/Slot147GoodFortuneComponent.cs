using System;
using Evtero.Actions;
using Evtero.Actions.Interval;
using Evtero.Components;
using ReelsEngine.BaseGame.GameStateMachine.Transitions.Infra;
using ReelsEngine.BaseGame.ReelNetAPI;
using ReelsEngine.V2ToV3Migration;
using ZALVETIA.Machines.Slot.Components;
using ZALVETIA.Machines.Slot.Events;
using ReelsEvents = ZALVETIA.Machines.Slot.Events.ReelsEvents;

namespace ZALVETIA.Machines.Slot.Slot.Slot147
{
    /// <summary>
    /// Machine 147's good fortune: before a spin's stop, a spin that wins at least the minimal multiple of the total
    /// bet draws its chance (the probability in percent); drawn, the slot scene's `good_fortune` (an invented name)
    /// shows, the controls held as a popup's, with the good fortune's start and end told around it (as 184's, which
    /// tells 147's events), then the stop plays.
    /// </summary>
    internal class Slot147GoodFortuneComponent : SlotComponent
    {
        private const string GoodFortuneId = "good_fortune";

        private readonly int _probability;
        private readonly int _minimalWinMultiplier;
        private readonly Random _random = new Random();
        private GameComponent _goodFortune;

        public Slot147GoodFortuneComponent(int probability, int minimalWinMultiplier)
        {
            _probability = probability;
            _minimalWinMultiplier = minimalWinMultiplier;
        }

        public override void Initialize()
        {
            base.Initialize();
            _goodFortune = MachineEnvironment.SlotScene?.BfSearch<GameComponent>(GoodFortuneId);

            AddAnimationOnTransition(GameStateMachine.MakeRequestToStopRegularSpin);
            AddAnimationOnTransition(GameStateMachine.MakeRequestToStopBeginFreeSpin);
            AddAnimationOnTransition(GameStateMachine.MakeRequestToStopBonus);
            AddAnimationOnTransition(GameStateMachine.MakeRequestToStopFreeSpin);
            AddAnimationOnTransition(GameStateMachine.MakeRequestToStopScatter);
        }

        private void AddAnimationOnTransition(ResponseTransition<SpinResponse> transition)
        {
            var baseAnimation = transition.Action;
            transition.SetLazyAnimation(response => IsGoodFortune(response)
                ? new SequenceInterval(
                    new FuncIntervalAction(OnGoodFortuneStart, true),
                    _goodFortune.GetAnimation("show"),
                    new FuncIntervalAction(OnGoodFortuneEnd, true),
                    baseAnimation ?? new EmptyIntervalAction(0))
                : baseAnimation ?? new EmptyIntervalAction(0));
        }

        private bool IsGoodFortune(SpinResponse response)
        {
            return _goodFortune != null && response != null
                && response.WinAmount >= (double)_minimalWinMultiplier * MachineEnvironment.BetManager.TotalFeatureValue
                && _random.Next(0, 100) < _probability;
        }

        private void OnGoodFortuneStart()
        {
            MachineEnvironment.EventAggregator.SendMessage<SlotEvents.PopupIsOpened>(null);
            MachineEnvironment.EventAggregator.SendMessageAsync<Slot147Events.GoodFortuneStart>(null);
        }

        private void OnGoodFortuneEnd()
        {
            MachineEnvironment.EventAggregator.SendMessage<ReelsEvents.Decelerate>(null);
            MachineEnvironment.EventAggregator.SendMessageAsync<Slot147Events.GoodFortuneEnd>(null);
        }
    }
}

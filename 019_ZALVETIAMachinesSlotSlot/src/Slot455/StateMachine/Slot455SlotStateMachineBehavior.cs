/*
 * Adds the Slot455 bonus-game flow and special free-spin and re-spin endings to the shared slot
 * state machine, which needs the common slot and BonusGame2 behaviors. Entering Scatter or either
 * bonus response state sends a response event. RegularSpin enters the bonus game and InitGame
 * enters its restore; both bonus states lead back to Idle. EndOfRespins and EndOfFreeSpins are
 * rerouted for the case where a re-spin round ends on the last free spin.
 */
using System.Collections.Generic;
using ZALVETIA.Machines.Core.BaseGame.GameStateMachine.Transitions;
using ZALVETIA.Machines.Core.BaseGame.GameStateMachine.Transitions.Infra;
using ZALVETIA.Machines.Core.BaseGame.GenericStateMachine;
using ZALVETIA.Machines.Core.Conditions;
using ZALVETIA.Machines.Core.ReelNetAPI;
using ZALVETIA.Machines.Slot.Slot.Slot455.BonusGame;
using Evtero.Fsm;
using ZALVETIA.Machines.Slot.RespinsSlot.Transitions;
using GameStateMachine = ZALVETIA.Machines.Core.BaseGame.GameStateMachine;

namespace ZALVETIA.Machines.Slot.Slot.Slot455.StateMachine
{

	public class Slot455SlotStateMachineBehavior<TResponse> : StateMachineBehaviorBase<TResponse> where TResponse : SpinResponse
	{
		public override StateMachineBehavior BehaviorType => StateMachineBehavior.Slot455SlotBehavior;

		private readonly IConditionProvider _conditionProvider;

		public Slot455SlotStateMachineBehavior(
			GameStateMachine.ResponseHolder<TResponse> responseHolder,
			IConditionProvider conditionProvider
		) : base(responseHolder)
		{
			_conditionProvider = conditionProvider;
		}

		protected override IEnumerable<StateMachineBehavior> GetRequiredBehavior()
		{
			yield return StateMachineBehavior.CommonSlotBehavior;
			yield return StateMachineBehavior.BonusGame2;
		}

		protected override void ConfigureStates(IStateMachineBehaviorBuilder builder, ExclusiveState stm)
		{
			builder.OnState("Scatter").SubscribeOnEntered(() => SendResponseEvent(stm));

			builder.AddResponseState(Slot455Constants.PlayBonusGame).SubscribeOnEntered(() => SendResponseEvent(stm));
			builder.AddResponseState(Slot455Constants.RestoreBonusGame).SubscribeOnEntered(() => SendResponseEvent(stm));
		
		}


		protected override void ConfigureTransitions(IStateMachineBehaviorBuilder builder)
		{
			var isBonusGame = _conditionProvider.GetCondition<ICondition>("IsBonusGame");
			var isBonusGameRestore = _conditionProvider.GetCondition<ICondition>("IsBonusGameRecovery");
			var isBaseGame = _conditionProvider.GetCondition<ICondition>("IsRegularSpins");
			var alwaysTrueCondition = new ValueCondition<TResponse, TResponse>(true);

			// Example that returns true: the previous response has ReSpinCount 1, TotalReSpins 3
			// and empty FreeSpins; the current response has ReSpinCount 0, empty FreeSpins and
			// TotalFreeSpins 10. So the re-spins have just run out, no free spins remain in either
			// response, and the round was a free-spin one. A null previous response always gives
			// false.
			var conditionForRespinInLastFreeSpinSpin = new ResponseFuncCondition<TResponse>(
				(c, p) =>
				{
					return p is not null && p.ReSpinCount > 0 && c.ReSpinCount == 0 && p.TotalReSpins > 0 && p.FreeSpins.Count == 0 && c.FreeSpins.Count == 0 && c.TotalFreeSpins > 0;
				});

			// When that condition holds, EndOfFreeSpins can move on to ExtraWin, judged against
			// the current and previous responses in the response holder.
			builder.From("EndOfFreeSpins").MakeTransitionTo<ConditionalResponseTransition<TResponse>>("ExtraWin", t => new ConditionalResponseTransition<TResponse>(t,
				ResponseHolder, conditionForRespinInLastFreeSpinSpin));

			// At game start a recovered bonus game goes to RestoreBonusGame, and that state goes
			// to Idle once the IsRegularSpins condition holds.
			builder.From("InitGame").MakeTransitionTo<ConditionalTransition>(Slot455Constants.RestoreBonusGame, t => new(t, isBonusGameRestore));
			builder.From("RegularSpin").MakeTransitionTo<ConditionalTransition>(Slot455Constants.PlayBonusGame, t => new(t, isBonusGame));

			builder.From(Slot455Constants.RestoreBonusGame).MakeTransitionTo<ConditionalTransition>("Idle", t => new(t, isBaseGame));

			// Leaving a played bonus game uses RegularSpinToIdle, built on the response holder,
			// instead of a plain condition.
			builder.From(Slot455Constants.PlayBonusGame).MakeTransitionTo<RegularSpinToIdle<TResponse>>("Idle", t => new(t, ResponseHolder));

			// The constant-true condition means that from EndOfRespins, BeginFreeSpins can be
			// taken for every response.
			builder.From("EndOfRespins").MakeTransitionTo<ConditionalResponseTransition<TResponse>>("BeginFreeSpins", t => new(t, ResponseHolder, alwaysTrueCondition));
			// Re-spins won in the last free spin end the free spins (their extra win read there).
			builder.From("EndOfRespins").RemoveTransitionTo<EndRespinsToEndFreeSpin<TResponse>>("EndOfFreeSpins")
				.MakeTransitionTo("EndOfFreeSpins", t => new EndRespinsToEndFreeSpin<TResponse>(t, ResponseHolder, conditionForRespinInLastFreeSpinSpin));
		}
	}
	
}

/*
 * Builds a fixed graph of 18 child states and 42 transitions under one root state when
 * constructed. It then exposes each state and transition so a game can attach actions and handlers
 * before any event is posted. Every transition fires on a string parameter that defaults to its
 * target's id, so posting a state's id moves the machine there from any state that has a
 * transition to it. PostEvent serialises events through a queue, and Update is what advances the
 * actions attached to states and transitions.
 */
using System.Collections.Generic;
using Evtero;
using Evtero.Actions.Interval;
using Evtero.Events;
using Evtero.Fsm;
using Evtero.Rules;

namespace ReelsEngine.BaseGame
{
	/// <summary>
	/// The state machine of a reels game. Its states carry the ids of ReelsStates and change on a
	/// string event naming the state to go to; the game attaches the animations to the states and
	/// transitions and its logic to their events. Events posted while one is handled wait for it
	/// to finish; the actions run on the frames given to Update.
	/// </summary>
	public class BaseGameLogic
	{
		/// <summary>
		/// Owned here and given only to the root state, so actions advance only when Update pulses
		/// it.
		/// </summary>
		private readonly ManualFramePulse _pulse = new ManualFramePulse();
		/// <summary>
		/// PostEvent appends every event here first, even when it then sends it at once, so events
		/// are always sent in the order they were posted.
		/// </summary>
		private readonly Queue<Event> _events = new Queue<Event>();
		/// <summary>
		/// True while the loop in PostEvent is draining the queue; a nested PostEvent sees it and
		/// only enqueues.
		/// </summary>
		private bool _dispatching;

		/// <summary>
		/// Root of the graph: each other state is created as its child and only it holds the frame
		/// pulse.
		/// </summary>
		public ExclusiveState StateMachine { get; }

		public ExclusiveState Idle { get; }
		public ExclusiveState MakeRequest { get; }
		public ExclusiveState Stopping { get; }
		public ExclusiveState Stop { get; }
		public ExclusiveState NextProcess { get; }
		public ExclusiveState RegularSpin { get; }
		public ExclusiveState AutoSpin { get; }
		public ExclusiveState FreeSpin { get; }
		public ExclusiveState FreeSpinRecovery { get; }
		public ExclusiveState StartFreeSpin { get; }
		public ExclusiveState EndFreeSpin { get; }
		public ExclusiveState Scatter { get; }
		public ExclusiveState Bonus { get; }
		public ExclusiveState ReSpin { get; }
		public ExclusiveState ReSpinRecovery { get; }
		public ExclusiveState StartReSpin { get; }
		public ExclusiveState EndReSpin { get; }
		public ExclusiveState LastReSpin { get; }

		public RuleTransition IdleToMakeRequest { get; }
		public RuleTransition IdleToBonus { get; }
		public RuleTransition IdleToScatter { get; }
		public RuleTransition IdleToFreeSpinRecovery { get; }
		public RuleTransition IdleToStartReSpin { get; }
		public RuleTransition IdleToLastReSpin { get; }
		public RuleTransition IdleToReSpinRecovery { get; }
		public RuleTransition MakeRequestToStoppingNextProcess { get; }
		public RuleTransition StoppingToStop { get; }
		public RuleTransition StoppingToNextProcess { get; }
		public RuleTransition StopToNextProcess { get; }
		public RuleTransition NextProcessToBonus { get; }
		public RuleTransition NextProcessToScatter { get; }
		public RuleTransition NextProcessToReSpin { get; }
		public RuleTransition NextProcessToStartReSpin { get; }
		public RuleTransition NextProcessToLastReSpin { get; }
		public RuleTransition NextProcessToEndReSpin { get; }
		public RuleTransition NextProcessToStartFreeSpin { get; }
		public RuleTransition NextProcessToFreeSpin { get; }
		public RuleTransition NextProcessToRegularSpin { get; }
		public RuleTransition RegularSpinToIdle { get; }
		public RuleTransition RegularSpinToEndFreeSpin { get; }
		public RuleTransition RegularSpinsToAutoSpins { get; }
		public RuleTransition AutoSpinsToMakeRequest { get; }
		public RuleTransition AutoSpinToIdle { get; }
		public RuleTransition StartFreeSpinToFreeSpin { get; }
		public RuleTransition FreeSpinToMakeRequest { get; }
		public RuleTransition EndFreeSpinToRegularSpin { get; }
		public RuleTransition EndFreeSpinToIdle { get; }
		public RuleTransition FreeSpinRecoveryToMakeRequest { get; }
		public RuleTransition FreeSpinRecoveryToStartReSpin { get; }
		public RuleTransition FreeSpinRecoveryToLastReSpin { get; }
		public RuleTransition FreeSpinRecoveryToReSpinRecovery { get; }
		public RuleTransition StartReSpinToReSpin { get; }
		public RuleTransition ReSpinToMakeRequest { get; }
		public RuleTransition LastReSpinToMakeRequest { get; }
		public RuleTransition ReSpinRecoveryToMakeRequest { get; }
		public RuleTransition EndReSpinToFreeSpin { get; }
		public RuleTransition EndReSpinToRegularSpin { get; }
		public RuleTransition EndReSpinToIdle { get; }
		public RuleTransition ScatterToNextProcess { get; }
		public RuleTransition BonusToNextProcess { get; }

		public BaseGameLogic()
		{
			StateMachine = new ExclusiveState { FramePulse = _pulse, Id = "GameLogic" };

			// A state's Id is its ReelsStates constant, and CreateTransition reuses it for
			// transition ids and as the default event, so changing one changes the event that
			// enters that state.
			Idle = CreateState(ReelsStates.Idle);
			MakeRequest = CreateState(ReelsStates.MakeRequest);
			Stopping = CreateState(ReelsStates.Stopping);
			Stop = CreateState(ReelsStates.Stop);
			NextProcess = CreateState(ReelsStates.NextProcess);
			RegularSpin = CreateState(ReelsStates.RegularSpin);
			AutoSpin = CreateState(ReelsStates.AutoSpin);
			FreeSpin = CreateState(ReelsStates.FreeSpin);
			FreeSpinRecovery = CreateState(ReelsStates.FreeSpinRecovery);
			StartFreeSpin = CreateState(ReelsStates.StartFreeSpin);
			EndFreeSpin = CreateState(ReelsStates.EndFreeSpin);
			Scatter = CreateState(ReelsStates.Scatter);
			Bonus = CreateState(ReelsStates.Bonus);
			ReSpin = CreateState(ReelsStates.ReSpin);
			ReSpinRecovery = CreateState(ReelsStates.ReSpinRecovery);
			StartReSpin = CreateState(ReelsStates.StartReSpin);
			EndReSpin = CreateState(ReelsStates.EndReSpin);
			LastReSpin = CreateState(ReelsStates.LastReSpin);
			// AbstractReelsGame.CreateGame sets Idle.EnterAction to null when it made this logic
			// itself and the environment has a game state machine, so an enter action set here in
			// advance would be lost.
			StateMachine.InitialState = Idle;

			// Idle leads to a new request or straight into the bonus, scatter, re-spin and
			// recovery states, chosen by the id posted.
			IdleToMakeRequest = CreateTransition(Idle, MakeRequest);
			IdleToBonus = CreateTransition(Idle, Bonus);
			IdleToScatter = CreateTransition(Idle, Scatter);
			IdleToFreeSpinRecovery = CreateTransition(Idle, FreeSpinRecovery);
			IdleToStartReSpin = CreateTransition(Idle, StartReSpin);
			IdleToLastReSpin = CreateTransition(Idle, LastReSpin);
			IdleToReSpinRecovery = CreateTransition(Idle, ReSpinRecovery);

			// The response posts NextProcess: the reels first stop, then the same event carries
			// the game on once they have.
			MakeRequestToStoppingNextProcess = CreateTransition(MakeRequest, Stopping, ReelsStates.NextProcess);
			// With Stop, the reels pass through Stop before NextProcess; a second NextProcess
			// skips it. Example: from Idle, posting MakeRequest, NextProcess and NextProcess lands
			// in NextProcess.
			StoppingToStop = CreateTransition(Stopping, Stop);
			StoppingToNextProcess = CreateTransition(Stopping, NextProcess);
			StopToNextProcess = CreateTransition(Stop, NextProcess);

			// NextProcess has a transition to each outcome of a response, and the id posted here
			// picks the branch.
			NextProcessToBonus = CreateTransition(NextProcess, Bonus);
			NextProcessToScatter = CreateTransition(NextProcess, Scatter);
			NextProcessToReSpin = CreateTransition(NextProcess, ReSpin);
			NextProcessToStartReSpin = CreateTransition(NextProcess, StartReSpin);
			NextProcessToLastReSpin = CreateTransition(NextProcess, LastReSpin);
			NextProcessToEndReSpin = CreateTransition(NextProcess, EndReSpin);
			NextProcessToStartFreeSpin = CreateTransition(NextProcess, StartFreeSpin);
			NextProcessToFreeSpin = CreateTransition(NextProcess, FreeSpin);
			NextProcessToRegularSpin = CreateTransition(NextProcess, RegularSpin);

			// An auto spin goes on with MakeRequest, which from RegularSpin leads through AutoSpin.
			RegularSpinToIdle = CreateTransition(RegularSpin, Idle);
			RegularSpinToEndFreeSpin = CreateTransition(RegularSpin, EndFreeSpin);
			RegularSpinsToAutoSpins = CreateTransition(RegularSpin, AutoSpin, ReelsStates.MakeRequest);
			AutoSpinsToMakeRequest = CreateTransition(AutoSpin, MakeRequest);
			AutoSpinToIdle = CreateTransition(AutoSpin, Idle);

			// The free-spin loop is FreeSpin to MakeRequest, then through Stopping and NextProcess
			// back to FreeSpin until RegularSpin leads to EndFreeSpin.
			StartFreeSpinToFreeSpin = CreateTransition(StartFreeSpin, FreeSpin);
			FreeSpinToMakeRequest = CreateTransition(FreeSpin, MakeRequest);
			EndFreeSpinToRegularSpin = CreateTransition(EndFreeSpin, RegularSpin);
			EndFreeSpinToIdle = CreateTransition(EndFreeSpin, Idle);
			// CreateGame in AbstractReelsGame sets SourceState to null on this transition and on
			// ReSpinRecoveryToMakeRequest, LastReSpinToMakeRequest and ReSpinToMakeRequest under
			// the same condition as Idle's enter action.
			FreeSpinRecoveryToMakeRequest = CreateTransition(FreeSpinRecovery, MakeRequest);
			FreeSpinRecoveryToStartReSpin = CreateTransition(FreeSpinRecovery, StartReSpin);
			FreeSpinRecoveryToLastReSpin = CreateTransition(FreeSpinRecovery, LastReSpin);
			FreeSpinRecoveryToReSpinRecovery = CreateTransition(FreeSpinRecovery, ReSpinRecovery);

			StartReSpinToReSpin = CreateTransition(StartReSpin, ReSpin);
			ReSpinToMakeRequest = CreateTransition(ReSpin, MakeRequest);
			LastReSpinToMakeRequest = CreateTransition(LastReSpin, MakeRequest);
			ReSpinRecoveryToMakeRequest = CreateTransition(ReSpinRecovery, MakeRequest);
			EndReSpinToFreeSpin = CreateTransition(EndReSpin, FreeSpin);
			EndReSpinToRegularSpin = CreateTransition(EndReSpin, RegularSpin);
			EndReSpinToIdle = CreateTransition(EndReSpin, Idle);

			// A finished scatter or bonus game hands back to NextProcess, which looks at the
			// response again.
			ScatterToNextProcess = CreateTransition(Scatter, NextProcess);
			BonusToNextProcess = CreateTransition(Bonus, NextProcess);
		}

		/// <summary>
		/// Each state is registered with the root through its constructor, so it is created after
		/// StateMachine.
		/// </summary>
		private ExclusiveState CreateState(string id)
		{
			return new ExclusiveState(StateMachine) { Id = id };
		}

		/// <summary>
		/// A transition taken on the string event naming its target, or the given event.
		/// </summary>
		private RuleTransition CreateTransition(ExclusiveState source, ExclusiveState target, string eventId = null)
		{
			// The target comes first in the RuleTransition constructor; the id joins the two state
			// ids, so states with ids A and B give "AToB".
			return new RuleTransition(target, source)
			{
				Id = source.Id + "To" + target.Id,
				Rule = new ParameterRule<string>(eventId ?? target.Id)
			};
		}

		/// <summary>
		/// Handles the event now, or after the one being handled when posted from its handlers.
		/// </summary>
		public void PostEvent(Event e)
		{
			// Queued before the flag check so a nested call keeps its place behind the event being
			// handled.
			_events.Enqueue(e);
			if (_dispatching)
				return;
			_dispatching = true;
			try
			{
				// Events that handlers post during SendEvent join the queue and are sent by this
				// same loop, after the current one.
				while (_events.Count > 0)
					StateMachine.SendEvent(_events.Dequeue());
			}
			finally
			{
				// Cleared in finally so a throwing handler doesn't leave every later call only
				// enqueuing; events still queued then are sent on the next PostEvent.
				_dispatching = false;
			}
		}

		/// <summary>
		/// Plays the transition's action and this one side by side.
		/// </summary>
		public void AddParallelAction(AbstractTransition transition, AbstractIntervalAction action)
		{
			// Repeated calls nest: A, then B, then C gives a parallel of (A with B) with C, all
			// three playing together.
			transition.Action = transition.Action == null ? action : new ParallelInterval(transition.Action, action);
		}

		/// <summary>
		/// Runs a frame of the actions of the states and transitions.
		/// </summary>
		public void Update(GameTime time)
		{
			// Passes the frame id and the elapsed milliseconds to the pulse held by the root
			// state.
			_pulse.Pulsate(time.FrameId, (float)time.ElapsedTime.TotalMilliseconds);
		}
	}
}

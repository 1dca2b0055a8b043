/*
 * Tests the generic game state machine assembled from behaviours, using a stub requestor that
 * hands out queued spin responses and counts requests. Create builds a machine with a manual frame
 * pulse, a shared response holder and only the core behaviour. Tests start it with a response,
 * spin, then call Resume to hand the current response on. Further tests check free-spin and bonus
 * routing, that a behaviour needing a kind nobody supplies is still applied, and that transitions
 * added from several source states each leave from their own.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Evtero;
using Evtero.Fsm;
using ReelsEngine.BaseGame.ReelNetAPI;
using ZALVETIA.Machines.Core.BaseGame.GameStateMachine;
using ZALVETIA.Machines.Core.BaseGame.GameStateMachine.Transitions;
using ZALVETIA.Machines.Core.BaseGame.GameStateMachine.Transitions.Infra;
using ZALVETIA.Machines.Core.BaseGame.GenericStateMachine;
using SpinResponse = ZALVETIA.Machines.Core.ReelNetAPI.SpinResponse;

namespace Reels.Tests
{
    public class GameStateMachineTests
    {
        private class Requestor : ISpinRequestor<SpinResponse>
        {
            /// <summary>
            /// Each DoRequest takes the next response, so a test enqueues one per request it
            /// expects; Dequeue throws on an empty queue.
            /// </summary>
            public readonly Queue<SpinResponse> Responses = new Queue<SpinResponse>();
            /// <summary>
            /// Counts DoRequest calls, so tests can tell whether a step asked for a spin.
            /// </summary>
            public int Requests;

            public Task<SpinResponse> DoRequest()
            {
                Requests++;
                // Task.FromResult completes at once, so a spin's request finishes inside the
                // DoSpin call.
                return Task.FromResult(Responses.Dequeue());
            }
        }

        private static SpinResponse Response(int freeSpins = 0, bool begin = false)
        {
            // Count and IsBegin drive the free-spin transitions; the defaults give a plain regular
            // spin.
            return new SpinResponse { FreeSpins = new FreeSpin { Count = freeSpins, IsBegin = begin } };
        }

        private static GenericGameStateMachine<SpinResponse> Create(Requestor requestor)
        {
            // The same holder goes to the machine and to the core behaviour, so both read the same
            // response.
            var holder = new ResponseHolder<SpinResponse>();
            return new GenericGameStateMachine<SpinResponse>(new ManualFramePulse(), holder, new StateMachineStateHolder(),
                new StateMachineTransitionHolder(), new IStateMachineBehavior[] { new CoreGameStateMachineBehavior<SpinResponse>(requestor, holder) });
        }

        [Fact]
        public void A_regular_spin_goes_from_idle_through_the_request_and_the_stop_back_to_idle()
        {
            var requestor = new Requestor();
            requestor.Responses.Enqueue(Response());
            var machine = Create(requestor);

            // The start response is passed in directly, not taken from the requestor's queue.
            machine.DoStart(Response());
            Assert.True(machine.ActiveStateIs("Idle"));

            machine.DoSpin();
            Assert.Equal(1, requestor.Requests);
            // Because the request completed synchronously, one DoSpin already reaches Stop.
            Assert.True(machine.ActiveStateIs("Stop"));

            // The reels have stopped: the response is handed on again.
            machine.Resume();
            Assert.True(machine.ActiveStateIs("Idle"));
        }

        [Fact]
        public void A_response_that_begins_free_spins_stops_into_them_and_the_next_spin_requests_at_once()
        {
            var requestor = new Requestor();
            requestor.Responses.Enqueue(Response(3, begin: true));
            requestor.Responses.Enqueue(Response(2));
            var machine = Create(requestor);

            machine.DoStart(Response());
            machine.DoSpin();
            Assert.True(machine.ActiveStateIs("Stop"));

            machine.Resume();
            // The response began 3 free spins, so the stop leads to BeginFreeSpins instead of
            // Idle.
            Assert.True(machine.ActiveStateIs("BeginFreeSpins"));

            // Once the free spins are announced, a spin is handed on: the first free spin is
            // requested without input.
            machine.Resume();
            // The second queued response, with 2 free spins, was fetched without another DoSpin.
            Assert.Equal(2, requestor.Requests);
            Assert.True(machine.ActiveStateIs("Stop"));
        }

        [Fact]
        public void A_bonus_in_free_spins_stops_through_the_bonus_transition()
        {
            var requestor = new Requestor();
            requestor.Responses.Enqueue(Response(3, begin: true));
            var bonus = Response(2);
            // Sets IsBonus on a response that also reports free spins, so both MakeRequest-to-Stop
            // transitions could apply.
            bonus.IsBonus = true;
            requestor.Responses.Enqueue(bonus);
            var machine = Create(requestor);
            var taken = new List<string>();
            // Both possible MakeRequest-to-Stop transitions are watched, so the test shows which
            // one fired.
            machine.GetTransition<MakeRequestToStopBonus<SpinResponse>>("MakeRequest", "Stop").Triggered += e => taken.Add("bonus");
            machine.GetTransition<MakeRequestToStopFreeSpin<SpinResponse>>("MakeRequest", "Stop").Triggered += e => taken.Add("free spin");

            machine.DoStart(Response());
            machine.DoSpin();
            machine.Resume();
            // The first free spin is requested once the free spins are announced; its response holds a bonus.
            machine.Resume();

            Assert.Equal(2, requestor.Requests);
            // Only the bonus transition fired for a response that is both a bonus and a free spin.
            Assert.Equal(new[] { "bonus" }, taken);
        }

        /// <summary>
        /// A machine's behaviour that needs a kind (its sounds') which no behaviour it is given has, and leads out of a
        /// state another behaviour adds.
        /// </summary>
        private class WheelBehavior : StateMachineBehaviorBase<SpinResponse>
        {
            public WheelBehavior(ResponseHolder<SpinResponse> holder) : base(holder)
            {
            }

            public override StateMachineBehavior BehaviorType => StateMachineBehavior.Slot;

            protected override IEnumerable<StateMachineBehavior> GetRequiredBehavior()
            {
                // Sound is a kind that no behaviour given in the test supplies.
                yield return StateMachineBehavior.Sound;
            }

            protected override void ConfigureStates(IStateMachineBehaviorBuilder builder, ExclusiveState stm)
            {
                builder.AddResponseState("Wheel");
            }

            protected override void ConfigureTransitions(IStateMachineBehaviorBuilder builder)
            {
                // Leads out of Pick, a state only PickBehavior adds, so Pick must exist by the
                // time this transition is configured.
                builder.From("Pick").MakeTransitionTo("Wheel", t => new BonusToRegularSpin<SpinResponse>(t, ResponseHolder));
            }
        }

        /// <summary>A behaviour of a kind that needs the core's only: it adds the state the wheel leads out of.</summary>
        private class PickBehavior : StateMachineBehaviorBase<SpinResponse>
        {
            public PickBehavior(ResponseHolder<SpinResponse> holder) : base(holder)
            {
            }

            public override StateMachineBehavior BehaviorType => StateMachineBehavior.BonusGame;

            protected override IEnumerable<StateMachineBehavior> GetRequiredBehavior()
            {
                // Regular is the kind WheelAfterStopBehavior also needs, and the core behaviour is
                // the only other behaviour that test passes.
                yield return StateMachineBehavior.Regular;
            }

            protected override void ConfigureStates(IStateMachineBehaviorBuilder builder, ExclusiveState stm)
            {
                builder.AddResponseState("Pick");
            }

            protected override void ConfigureTransitions(IStateMachineBehaviorBuilder builder)
            {
            }
        }

        [Fact]
        public void A_behaviour_that_needs_a_kind_no_behaviour_has_is_applied_after_the_others()
        {
            var holder = new ResponseHolder<SpinResponse>();
            // Built on another thread so that a construction that never finishes fails the
            // ten-second wait instead of hanging the run; the list puts the wheel first and pick
            // last.
            var made = Task.Run(() => new GenericGameStateMachine<SpinResponse>(new ManualFramePulse(), holder, new StateMachineStateHolder(),
                new StateMachineTransitionHolder(), new IStateMachineBehavior[] { new WheelBehavior(holder), new CoreGameStateMachineBehavior<SpinResponse>(new Requestor(), holder),
                    new PickBehavior(holder) }));

            Assert.True(made.Wait(TimeSpan.FromSeconds(10)), "the machine is made");
            // Wheel exists, so the behaviour with the unmet need was applied rather than dropped.
            Assert.True(made.Result.HasState("Wheel"));
        }

        /// <summary>After a regular spin's stop, a wheel, then idle: its transitions chained from both source states.</summary>
        private class WheelAfterStopBehavior : StateMachineBehaviorBase<SpinResponse>
        {
            /// <summary>
            /// Counts entries into Wheel, read by the test after the spin.
            /// </summary>
            public int WheelsEntered;

            public WheelAfterStopBehavior(ResponseHolder<SpinResponse> holder) : base(holder)
            {
            }

            public override StateMachineBehavior BehaviorType => StateMachineBehavior.Slot;

            protected override IEnumerable<StateMachineBehavior> GetRequiredBehavior()
            {
                yield return StateMachineBehavior.Regular;
            }

            protected override void ConfigureStates(IStateMachineBehaviorBuilder builder, ExclusiveState stm)
            {
                // On entering Wheel it sends the response event at once, so the transition to Idle
                // fires without another Resume.
                builder.AddResponseState("Wheel").SubscribeOnEntered(() =>
                {
                    WheelsEntered++;
                    SendResponseEvent(stm);
                });
            }

            protected override void ConfigureTransitions(IStateMachineBehaviorBuilder builder)
            {
                // Drops Stop's regular-spin exit and adds one to Wheel, then switches the builder
                // to Wheel for its exit to Idle.
                builder.From("Stop")
                    .RemoveTransitionTo<StopToRegularSpin<SpinResponse>>("RegularSpin")
                    .MakeTransitionTo<Always>("Wheel", t => new Always(t, ResponseHolder))
                    .From("Wheel")
                    .MakeTransitionTo<Always>("Idle", t => new Always(t, ResponseHolder));
            }
        }

        private class Always : ResponseTransition<SpinResponse>
        {
            public Always(AbstractState targetState, ResponseHolder<SpinResponse> holder) : base(targetState, holder)
            {
            }

            /// <summary>
            /// Accepts every response event, so these transitions fire on whatever response
            /// arrives.
            /// </summary>
            protected override bool ResponseEventTest(ZALVETIA.Machines.Core.BaseGame.GameStateMachine.Events.ResponseEvent<SpinResponse> re) => true;
        }

        [Fact]
        public void Transitions_chained_from_several_states_leave_each_from_its_own()
        {
            var requestor = new Requestor();
            requestor.Responses.Enqueue(Response());
            var holder = new ResponseHolder<SpinResponse>();
            var wheel = new WheelAfterStopBehavior(holder);
            var machine = new GenericGameStateMachine<SpinResponse>(new ManualFramePulse(), holder, new StateMachineStateHolder(),
                new StateMachineTransitionHolder(), new IStateMachineBehavior[] { new CoreGameStateMachineBehavior<SpinResponse>(requestor, holder), wheel });

            machine.DoStart(Response());
            machine.DoSpin();
            // One Resume from Stop runs through Wheel to Idle, entering Wheel exactly once.
            machine.Resume();

            Assert.Equal(1, wheel.WheelsEntered);
            Assert.True(machine.ActiveStateIs("Idle"));
        }
    }
}

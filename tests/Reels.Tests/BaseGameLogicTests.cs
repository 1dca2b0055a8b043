/*
 * Drives the base game's reel state machine by posting string events that name the target state,
 * then checks the active state. The tests cover a full spin from idle back to idle and show that
 * an event posted inside a state's Entered handler waits until the current one is handled. They
 * also show that a transition carrying an action enters its target only after Update has played
 * the action, and that an event no transition takes is ignored.
 */
using System;
using System.Collections.Generic;
using Evtero;
using Evtero.Actions.Interval;
using Evtero.Events;
using ReelsEngine.BaseGame;
using ReelsEngine.BaseGame.SlotBehavior.Actions;

namespace Reels.Tests
{
    public class BaseGameLogicTests
    {
        /// <summary>
        /// Every move is a ParamEvent carrying a state name; which transition fires depends on the
        /// active state.
        /// </summary>
        private static void GoTo(BaseGameLogic logic, string state) => logic.PostEvent(new ParamEvent<string>(state));

        [Fact]
        public void A_spin_runs_from_idle_through_the_request_and_the_stopping_reels_back_to_idle()
        {
            var logic = new BaseGameLogic();
            logic.StateMachine.Start();
            Assert.True(logic.ActiveStateIs(ReelsStates.Idle));

            GoTo(logic, ReelsStates.MakeRequest);
            Assert.True(logic.ActiveStateIs(ReelsStates.MakeRequest));
            // The response arrives: the reels stop, then the same event goes on once they have.
            GoTo(logic, ReelsStates.NextProcess);
            Assert.True(logic.ActiveStateIs(ReelsStates.Stopping));
            GoTo(logic, ReelsStates.NextProcess);
            // RegularSpin and then Idle finish the spin; the final assert shows the machine took
            // both.
            GoTo(logic, ReelsStates.RegularSpin);
            GoTo(logic, ReelsStates.Idle);

            Assert.True(logic.ActiveStateIs(ReelsStates.Idle));
        }

        [Fact]
        public void An_event_posted_while_one_is_handled_waits_for_it()
        {
            var logic = new BaseGameLogic();
            logic.StateMachine.Start();
            var entered = new List<string>();
            logic.MakeRequest.Entered += () =>
            {
                // Posted before MakeRequest is recorded, yet Stopping is recorded after it, so the
                // post was held until this handler returned.
                GoTo(logic, ReelsStates.NextProcess);
                entered.Add(ReelsStates.MakeRequest);
            };
            logic.Stopping.Entered += () => entered.Add(ReelsStates.Stopping);

            GoTo(logic, ReelsStates.MakeRequest);

            Assert.Equal(new[] { ReelsStates.MakeRequest, ReelsStates.Stopping }, entered);
        }

        [Fact]
        public void A_transition_with_an_action_enters_its_state_once_the_frames_have_played_it()
        {
            var logic = new BaseGameLogic();
            logic.StateMachine.Start();
            var built = 0;
            // The interval action is built only when the transition runs, which the built counter
            // shows.
            logic.IdleToMakeRequest.Action = new LazyAction(() =>
            {
                built++;
                // Lasts 100; with frames 60 ms apart, the first Update leaves it running and the
                // second, at 120 ms in all, finishes it.
                return new EmptyIntervalAction(100);
            });
            var entered = false;
            logic.MakeRequest.Entered += () => entered = true;

            GoTo(logic, ReelsStates.MakeRequest);
            // The action was built once at the post, but the state is not entered until frames
            // play it.
            Assert.Equal(1, built);
            Assert.False(entered);

            logic.Update(new GameTime(1, TimeSpan.FromMilliseconds(60), TimeSpan.FromMilliseconds(60)));
            Assert.False(entered);
            logic.Update(new GameTime(2, TimeSpan.FromMilliseconds(120), TimeSpan.FromMilliseconds(60)));
            Assert.True(entered);
        }

        [Fact]
        public void An_event_no_transition_of_the_active_state_takes_changes_nothing()
        {
            var logic = new BaseGameLogic();
            logic.StateMachine.Start();

            // Idle has no transition taking Stop, so the machine stays in Idle.
            GoTo(logic, ReelsStates.Stop);

            Assert.True(logic.ActiveStateIs(ReelsStates.Idle));
        }
    }
}

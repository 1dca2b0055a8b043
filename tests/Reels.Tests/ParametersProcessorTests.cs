/*
 * Checks ParametersProcessor, which writes named parameters onto a RoundMessage from configured
 * templates whose braces name message properties. It also checks two executor pieces built on the
 * Evtero game objects: a digit counter and a state switch. Each test builds its inputs, calls the
 * one method under test, then reads the result back: GetPropertyValue for parameters, the text
 * renderer's Text for the counter, and the machine's active state for the switch.
 */
using System.Linq;
using MinigameEngine.Core.Messaging;
using MinigameEngine.Infrastructure.Configuration;
using MinigameEngine.Infrastructure.Parameters;

namespace Reels.Tests
{
    public class ParametersProcessorTests
    {
        [Fact]
        public void Parameters_are_worked_out_from_the_message_and_a_rounds_own_replaces_the_templates()
        {
            var processor = new ParametersProcessor(new[]
            {
                new ParameterConfiguration("win", "{TotalWin}"),
                new ParameterConfiguration("title", "template"),
            });
            // Add is called after construction with a name the constructor already had. The test
            // expects the added entry to win, so "title" resolves from "round {Picks}" and not
            // from "template".
            processor.Add(new[] { new ParameterConfiguration("title", "round {Picks}") });
            var message = new RoundMessage { TotalWin = 1500, Picks = 3 };

            processor.ProceedMessage(message);

            // A template that is a placeholder and nothing else keeps the property's type, so the
            // expected value is the long 1500 and not a string.
            Assert.Equal(1500L, message.GetPropertyValue("win"));
            // Text around a placeholder yields a string: "round {Picks}" with Picks = 3 gives
            // "round 3".
            Assert.Equal("round 3", message.GetPropertyValue("title"));
        }

        [Fact]
        public void A_parameter_naming_a_value_the_message_lacks_is_left_unset()
        {
            var processor = new ParametersProcessor(new[] { new ParameterConfiguration("bonus", "{BonusWin}") });
            var message = new RoundMessage();

            processor.ProceedMessage(message);

            // BonusWin is never set on this message, and the parameter is expected to have no
            // value at all.
            Assert.Null(message.GetPropertyValue("bonus"));
        }

        [Fact]
        public void A_data_format_writes_the_value_as_configured()
        {
            // The third argument is a .NET format string. "N0" adds group separators and drops
            // decimals, so 1234567 becomes "1,234,567" under a culture that groups with commas.
            var processor = new ParametersProcessor(new[] { new ParameterConfiguration("win", "{TotalWin}", "N0") });
            var message = new RoundMessage { TotalWin = 1234567 };

            processor.ProceedMessage(message);

            Assert.Equal("1,234,567", message.GetPropertyValue("win"));
        }

        [Fact]
        public void A_counter_of_a_billion_shows_each_step_of_its_count()
        {
            using var game = new Evtero.Game(new Evtero.Platform.Null.NullPlatform(new Evtero.Platform.Null.NullPlatformOptions()), 1);
            var text = new Evtero.Scene.V3.TextRendererNode(game, new Evtero.Renderers.TextLineRenderer());
            // Counts across a range of 100 starting at one billion, with 1000 as the last
            // argument.
            var counter = new MinigameEngine.Infrastructure.Executor.CustomAction.CounterDigitAction(text, 1000000000, 1000000100, 1000);
            counter.Begin();

            counter.Step(500);

            // Stepping 500 of the 1000 is halfway, and 100 / 2 = 50 gives 1,000,000,050. At this
            // magnitude each unit of the count must still show.
            Assert.Equal("1,000,000,050", text.TextRenderer.Text);
        }

        /// <summary>
        /// A container whose only change from its base is an IterationCount of 2, the "twice" in
        /// the test's name.
        /// </summary>
        private sealed class TwiceStateSwitch : MinigameEngine.Infrastructure.Executor.Container.ComponentExecuteContainer
        {
            public TwiceStateSwitch() => IterationCount = 2;
        }

        [Fact]
        public void A_state_switch_played_twice_from_a_state_that_is_not_active_leaves_the_target_unentered()
        {
            using var game = new Evtero.Game(new Evtero.Platform.Null.NullPlatform(new Evtero.Platform.Null.NullPlatformOptions()), 1);
            var machine = new Evtero.Fsm.ExclusiveState();
            var states = new[] { "idle", "from", "target" }.Select(id => new Evtero.Fsm.ExclusiveState(machine) { Id = id }).ToList();
            // Each state is linked to each state, itself included, by a RuleTransition whose rule
            // is keyed on its first argument's id. The outcome therefore cannot hinge on a
            // transition being absent.
            foreach (var from in states)
            {
                foreach (var to in states)
                {
                    new Evtero.Fsm.RuleTransition(to, from) { Rule = new Evtero.Rules.ParameterRule<string>(to.Id) };
                }
            }
            var node = new Evtero.Scene.V3.ControlNode(game) { Id = "chest", StateMachine = machine };
            var scene = new Evtero.Scene.V3.ContainerNode(game);
            scene.AddChild(node);
            // The final assertion expects idle to be active, so the started machine is taken to
            // sit in idle and not in the switch's FromState "from".
            machine.Start();
            // ElementId finds the node with Id "chest" in the scene. EventId names the target
            // state and FromState the state the switch needs, and GetExecutor is expected to yield
            // exactly one step.
            var step = new TwiceStateSwitch { ElementId = "chest", EventId = "target", FromState = "from" }
                .GetExecutor(scene, new RoundMessage(), null).Single();
            var done = 0;
            step.Done += (sender, args) => done++;

            step.Start();

            // Done is expected exactly once for the whole run. The machine staying in idle shows
            // that neither iteration raised the event while outside "from".
            Assert.Equal(1, done);
            Assert.Equal("idle", machine.GetActiveStates().Single().Id);
        }
    }
}

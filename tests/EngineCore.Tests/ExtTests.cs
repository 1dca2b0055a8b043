/*
 * Tests the engine's extension helpers: a counter action over a node's text children, GameTimer
 * waits and timers driven by a hand-stepped frame pulse, and posting a state machine event through
 * a control node. The timer tests advance time only through Pulsate calls, so the milliseconds
 * passed with each frame decide exactly when timers fire.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Evtero;
using Evtero.Ext;
using Evtero.Platform.Null;
using Evtero.Renderers;
using Evtero.Scene.V3;

namespace EngineCore.Tests
{
	public class ExtTests
	{
		[Fact]
		public void ACounterOfTextNodesCountsFromItsShownValueToTheEndAndIsDoneOnce()
		{
			using var game = new Game(new NullPlatform(new NullPlatformOptions()), 1);
			var panel = new ContainerNode(game);
			var first = new TextRendererNode(game, new TextLineRenderer());
			var second = new TextRendererNode(game, new TextLineRenderer());
			panel.AddChild(first);
			panel.AddChild(second);
			first.TextRenderer.Text = "1,000";

			// Counts from the shown "1,000" to 1500 over 500 ms. At 250 ms that is 1000 + 500 ×
			// 250 / 500 = 1250, written with a thousands separator to every text child, including
			// the second one, which had no text.
			var counter = panel.GetAnimateTextLabelDigitActionV3(1500, 500);
			int done = 0;
			counter.Done += () => done++;
			counter.Begin();

			counter.Step(250);
			Assert.Equal("1,250", first.TextRenderer.Text);
			Assert.Equal("1,250", second.TextRenderer.Text);

			// A step past the end lands on the end value, not beyond it.
			counter.Step(300);
			// A further step after the end changes nothing and must not raise Done a second time.
			counter.Step(16);
			Assert.True(counter.IsDone);
			Assert.Equal("1,500", first.TextRenderer.Text);
			Assert.Equal("1,500", second.TextRenderer.Text);
			Assert.Equal(1, done);
		}

		[Fact]
		public void AGameTimerWaitEndsOnThePulsesGameTimeAndACancelledOneNever()
		{
			var pulse = new ManualFramePulse { TimeScale = 0.5f };
			Task wait = GameTimer.Wait(100, pulse);
			using var cancel = new CancellationTokenSource();
			Task cancelled = GameTimer.Wait(100, pulse, cancel.Token);

			// Half speed: four 40 ms frames are 80 ms of game time.
			for (uint frame = 1; frame <= 4; frame++)
				pulse.Pulsate(frame, 40);
			Assert.False(wait.IsCompleted);

			cancel.Cancel();
			// The fifth frame brings game time to exactly 100 ms, which ends the plain wait. The
			// other wait was cancelled first, so it ends cancelled even though its time was
			// reached too.
			pulse.Pulsate(5, 40);
			Assert.True(wait.IsCompletedSuccessfully);
			Assert.True(cancelled.IsCanceled);
		}
	
		[Fact]
		public void ASingleTimerFiresOnceALoopEveryIntervalUntilStopped()
		{
			var pulse = new ManualFramePulse();
			var single = new GameTimer(100, pulse, GameTimer.TimerMode.Single);
			var loop = new GameTimer(100, pulse, GameTimer.TimerMode.Loop);
			int singles = 0, loops = 0;
			single.Elapsed += () => singles++;
			loop.Elapsed += () => loops++;
			single.Start();
			loop.Start();

			// Six 50 ms frames make 300 ms: the single timer fires at 100 only, and the loop fires
			// at 100, 200 and 300.
			for (uint frame = 1; frame <= 6; frame++)
				pulse.Pulsate(frame, 50);
			Assert.Equal(1, singles);
			Assert.Equal(3, loops);

			loop.Stop();
			// One long frame after Stop would cover two more intervals, yet it adds no count.
			pulse.Pulsate(7, 200);
			Assert.Equal(3, loops);
		}

		[Fact]
		public void AStateEventPostedWithAnAlreadyCancelledTokenIsStillSent()
		{
			using var game = new Game(new NullPlatform(new NullPlatformOptions()), 1);
			var machine = new Evtero.Fsm.ExclusiveState();
			var hidden = new Evtero.Fsm.ExclusiveState(machine) { Id = "hidden" };
			var shown = new Evtero.Fsm.ExclusiveState(machine) { Id = "shown", EnterAction = new Evtero.Actions.Interval.EmptyIntervalAction(100) };
			new Evtero.Fsm.RuleTransition(shown, hidden) { Rule = new Evtero.Rules.ParameterRule<string>("shown") };
			var node = new ControlNode(game) { StateMachine = machine };
			machine.Start();

			// The token is cancelled before the call, yet the event still moves the machine to
			// shown. The task is also already complete, although the shown state has a 100 ms
			// enter action and no frame has run.
			Task posted = node.PostStateMachineEventAsync("shown", new CancellationToken(true));

			Assert.True(posted.IsCompleted);
			Assert.True(node.IsInState("shown"));
		}
	}
}

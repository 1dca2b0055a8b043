/*
 * Tests the frame loop of a Game on a null platform: the order of initialization, update and draw
 * for child components, the queue of actions for the next frame, frame pulse timing, and the
 * entity engine's components and filters. A Recorder component writes each call into a shared
 * list, so each test compares the whole sequence of calls across frames.
 */
using System.Collections.Generic;
using Evtero;
using Evtero.Components;
using Evtero.Graphics;
using Evtero.Platform.Null;

namespace EngineCore.Tests
{
	public class GameLoopTests
	{
		/// <summary>
		/// Logs init, update with the frame id, and draw into a list shared by all recorders.
		/// OnUpdate lets a test act inside a frame.
		/// </summary>
		private sealed class Recorder : GameComponent
		{
			private readonly string _name;
			private readonly List<string> _log;
			public System.Action<GameTime> OnUpdate;

			public Recorder(Game game, string name, List<string> log) : base(game)
			{
				_name = name;
				_log = log;
			}

			protected override void OnInitialize()
			{
				base.OnInitialize();
				_log.Add(_name + " init");
			}

			public override void Update(GameTime time)
			{
				_log.Add(_name + " update " + time.FrameId);
				OnUpdate?.Invoke(time);
			}

			public override void Draw(RenderContext renderContext) => _log.Add(_name + " draw");
		}

		private static Game NewGame() => new Game(new NullPlatform(new NullPlatformOptions()), 1);

		[Fact]
		public void FramesInitializeChildrenOnceThenUpdateActiveAndDrawVisibleOnes()
		{
			var log = new List<string>();
			using var game = NewGame();
			var shown = new Recorder(game, "a", log);
			var idle = new Recorder(game, "b", log) { Active = false, Visible = false };
			game.AddChild(shown);
			game.AddChild(idle);

			game.RunOneFrame();
			game.RunOneFrame();

			// Both children are initialized on the first frame, in the order they were added,
			// before any update. The inactive, invisible one is never updated or drawn, and frame
			// ids start at 1.
			Assert.Equal(new[] { "a init", "b init", "a update 1", "a draw", "a update 2", "a draw" }, log);
		}

		[Fact]
		public void AnActionQueuedDuringAFrameRunsAtTheStartOfTheNextOne()
		{
			var log = new List<string>();
			using var game = NewGame();
			var recorder = new Recorder(game, "a", log);
			recorder.OnUpdate = time =>
			{
				// The action is added while frame 1 updates. It must not run in that frame, but
				// first thing in frame 2, before any update.
				if (time.FrameId == 1)
					game.NextFrameActionPass.Add(() => log.Add("queued"));
			};
			game.AddChild(recorder);

			game.RunOneFrame();
			game.RunOneFrame();

			Assert.Equal(new[] { "a init", "a update 1", "a draw", "queued", "a update 2", "a draw" }, log);
		}

		[Fact]
		public void FramePulsesCarryTheFrameTimeInMilliseconds()
		{
			using var game = NewGame();
			var pulses = new List<float>();
			game.FramePulse.FramePulsate += elapsed => pulses.Add(elapsed);
			game.RunOneFrame();
			System.Threading.Thread.Sleep(30);
			game.RunOneFrame();

			Assert.Equal(2, pulses.Count);
			// The lower bound sits below the 30 ms sleep, and the upper one leaves room for a slow
			// run. The pulse value must also equal the frame's elapsed milliseconds.
			Assert.InRange(pulses[1], 25f, 5000f);
			Assert.Equal(game.GameTime.ElapsedMilliseconds, pulses[1]);
		}

		[Fact]
		public void AComponentNamedPastTheEnginesCountIsAddedAndOtherEntitiesLackIt()
		{
			using var game = NewGame();
			var engine = new Evtero.Entities.Engine(game, 1);
			var holder = new Evtero.Entities.Entity(engine);
			var other = new Evtero.Entities.Entity(engine);
			holder.AddComponent("first", 1);

			// The engine was built with a count of 1, and this second named component is added
			// beyond it. It must be readable on its holder and absent from another entity of the
			// same engine.
			var second = holder.AddComponent("second", 2);

			Assert.Equal(2, holder.Get<int>(second));
			Assert.False(other.HasComponent<int>(second));
		}

		[Fact]
		public void AFilterThatSwapsComponentsMovesTheEntityBetweenTheFilteredSets()
		{
			using var game = NewGame();
			var engine = new Evtero.Entities.Engine(game, 2);
			var entity = new Evtero.Entities.Entity(engine);
			var first = engine.GetFilterByName("first");
			var second = engine.GetFilterByName("second");
			entity.Filter = first;
			entity.Register();
			var withFirst = engine.GetEntities(first);
			var withSecond = engine.GetEntities(second);

			// The sets were fetched before the switch, so they must reflect it live: the entity
			// leaves the first set and joins the second.
			entity.Filter = second;

			Assert.Empty(withFirst.Array);
			Assert.Equal(new[] { entity }, withSecond.Array);
		}
	}
}

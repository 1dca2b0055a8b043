/*
 * Loads the footer component over a blank scene made by a stub control factory, with a null
 * platform and a fresh event aggregator. Each test then sends bet, win, reel or button messages
 * through that aggregator and checks the footer's texts, bet and button states. Most tests share
 * the loader, which runs the component's calls in order: set environment, load, initialize,
 * subscribe. The skip test stops after load and counts the messages the buttons send. The bet test
 * also loads a bet manager component with two bet features.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Evtero;
using Evtero.Platform.Null;
using Evtero.Scene.V3;
using Evtero.Scene.V3.Widgets;
using ReelsEngine.BaseGame.ReelNetAPI;
using Slots.Common;
using Slots.Common.Screen;
using ZALVETIA.Machines.Managers;
using ZALVETIA.Machines.Slot.Components;
using ZALVETIA.Machines.Slot.EnvironmentComponents;
using ZALVETIA.Machines.Slot.Events;
using ZALVETIA.Machines.Slot.Events.BetEvents;
using ZALVETIA.Machines.Slot.Events.FooterEvents;
using ZALVETIA.Machines.Slot.Footer;
using ZALVETIA.Machines.Slot.MoveToEvteroOrHelpers;
using ZALVETIA.Machines.Slot.SlotCommon;

namespace Machines.Tests
{
    public class FooterTests
    {
        /// <summary>The slot's control factory: each control over a blank footer scene with the texts it shows.</summary>
        private sealed class BlankSceneFactory : IUiControlFactory
        {
            private readonly Game _game;

            public BlankSceneFactory(Game game) => _game = game;

            /// <summary>
            /// Every call builds a fresh root holding the win and total-bet texts and the spin and
            /// stop buttons. It then creates T through a constructor taking that root, so T needs
            /// such a constructor. The args are ignored.
            /// </summary>
            public T CreateAndInitialize<T>(params object[] args) where T : UiControl
            {
                var root = new ContainerNode(_game) { Id = "root" };
                root.AddChild(new BitmapTextNode(_game, null) { Id = "win_text" });
                root.AddChild(new BitmapTextNode(_game, null) { Id = "total_bet_text" });
                root.AddChild(new ButtonNode(_game) { Id = "spin_button" });
                root.AddChild(new ButtonNode(_game) { Id = "stop_button" });
                var control = (T)Activator.CreateInstance(typeof(T), root);
                control.Initialize();
                return control;
            }

            /// <summary>
            /// The async and try variants both go through the same synchronous build, so they can't
            /// fail differently.
            /// </summary>
            public Task<T> CreateAndInitializeAsync<T>(params object[] args) where T : UiControl => Task.FromResult(CreateAndInitialize<T>(args));

            public T TryCreateAndInitialize<T>(params object[] args) where T : UiControl => CreateAndInitialize<T>(args);
        }

        /// <summary>A footer component loaded on a blank footer scene, hearing the messenger.</summary>
        private static FooterComponent LoadFooter(SlotsGame game, EventAggregator messenger, out MachineEnvironment environment)
        {
            // With no synchronization context, awaited work in the component doesn't post back to
            // a context set earlier on this thread.
            SynchronizationContext.SetSynchronizationContext(null);
            // Only the game, a tickable object and the messenger are given. Every other dependency
            // is null, so the component must not touch them while loading.
            var context = new LoadContext(null, null, null, null, null, game, null, null, new TickableObject(game), null,
                null, null, null, null, null, default, null, null, null, null, messenger, null);
            environment = new MachineEnvironment(context, null, null, new BlankSceneFactory(game), null, null, null, null);
            var component = new FooterComponent();
            component.SetGameEnvironment(environment);
            component.Load(context);
            component.Initialize();
            // Subscribing last hooks the footer to the messenger, so messages sent before this
            // call would not reach it.
            component.Subscribe();
            return component;
        }

        [Fact]
        public void FooterShowsTheBetAndASpinsWin()
        {
            using var platform = new NullPlatform(new NullPlatformOptions());
            using var game = new SlotsGame(platform);
            var messenger = new EventAggregator();
            var component = LoadFooter(game, messenger, out var environment);

            // The bet is 500 and the total bet 12500, which the footer shows with a thousands
            // separator as "12,500".
            messenger.SendMessage(new BetChanged(500, 12500));
            messenger.SendMessage(new SlotEvents.Win(40000));

            var footer = environment.Footer;
            // The environment exposes the same footer instance the component built, not a copy.
            Assert.Same(component.Footer, footer);
            Assert.Equal(500, footer.Bet);
            Assert.Equal("12,500", footer.SlotFooter.TotalBetText.TextRenderer.Text);
            Assert.Equal("40,000", footer.SlotFooter.WinText.TextRenderer.Text);
        }

        /// <summary>The MAAS machines' footer win: a win set while a count-up goes on (a reset as the next spin starts) stays shown.</summary>
        [Fact]
        public async Task AWinSetWhileTheFootersWinCountsUpStaysShown()
        {
            using var platform = new NullPlatform(new NullPlatformOptions());
            using var game = new SlotsGame(platform);
            var messenger = new EventAggregator();
            var component = LoadFooter(game, messenger, out _);
            var amounts = new ZALVETIA.Machines.Shared.Slot.Footer.WinAmount.FooterWinAmountController(component, messenger);

            // The count-up is started but not awaited, so the reset below lands while it is still
            // running.
            var countUp = amounts.AddAmountAsync(40000, 200, CancellationToken.None);
            amounts.Reset();
            // The text is captured right after the reset. The assertions then require that neither
            // the amount nor the text changes once the count-up finishes.
            var reset = component.Footer.SlotFooter.WinText.TextRenderer.Text;
            await countUp;
            Assert.Equal(0, amounts.CurrentWinAmount);
            Assert.Equal(reset, component.Footer.SlotFooter.WinText.TextRenderer.Text);
        }

        /// <summary>
        /// Counts the skip and stop messages the buttons send, so the test can check which one each
        /// click produced.
        /// </summary>
        private sealed class Presses : IListener<ZALVETIA.Machines.Slot.Events.SkipEvents.Triggered>, IListener<StopPressed>
        {
            public int Skips;
            public int Stops;

            public void Handle(ZALVETIA.Machines.Slot.Events.SkipEvents.Triggered message) => Skips++;

            public void Handle(StopPressed message) => Stops++;
        }

        /// <summary>In its skip state (94's respins) the footer's stop button skips the win's animations once, then stops.</summary>
        [Fact]
        public void TheStopButtonSkipsTheWinsAnimationsInTheSkipState()
        {
            using var platform = new NullPlatform(new NullPlatformOptions());
            using var game = new SlotsGame(platform);
            SynchronizationContext.SetSynchronizationContext(null);
            var messenger = new EventAggregator();
            var context = new LoadContext(null, null, null, null, null, game, null, null, new TickableObject(game), null,
                null, null, null, null, null, default, null, null, null, null, messenger, null);
            var environment = new MachineEnvironment(context, null, null, new BlankSceneFactory(game), null, null, null, null);
            var component = new FooterComponent();
            component.SetGameEnvironment(environment);
            component.Load(context);
            var presses = new Presses();
            messenger.AddListener(presses);

            // The skip state is set before any click. This test calls neither Initialize nor
            // Subscribe on the component.
            component.Footer.ToSkip();
            component.Footer.SlotFooter.StopButton.DoClick();
            // Two clicks: the first yields one skip and the second one stop, so the skip fires
            // only once.
            component.Footer.SlotFooter.StopButton.DoClick();

            Assert.Equal(1, presses.Skips);
            Assert.Equal(1, presses.Stops);
        }

        [Fact]
        public void TheSpinButtonIsBusyWhileTheReelsSpinAndIdleOnceTheyStop()
        {
            using var platform = new NullPlatform(new NullPlatformOptions());
            using var game = new SlotsGame(platform);
            var messenger = new EventAggregator();
            var footer = LoadFooter(game, messenger, out _).Footer;
            // A win is shown first, so the "0" checked below proves that accelerating cleared it.
            messenger.SendMessage(new SlotEvents.Win(40000));

            messenger.SendMessage<ZALVETIA.Machines.Slot.Events.ReelsEvents.Accelerate>();
            Assert.Equal("0", footer.SlotFooter.WinText.TextRenderer.Text);
            // While the reels accelerate, the spin button is disabled.
            Assert.True(footer.SlotFooter.SpinButton.Disabled);

            // The reels' stop message re-enables the spin button.
            messenger.SendMessage<ZALVETIA.Machines.Slot.Events.ReelsEvents.Stop>();
            Assert.False(footer.SlotFooter.SpinButton.Disabled);
        }

        [Fact]
        public void ABetButtonChangesTheBetTheFooterShows()
        {
            using var platform = new NullPlatform(new NullPlatformOptions());
            using var game = new SlotsGame(platform);
            SynchronizationContext.SetSynchronizationContext(null);
            var messenger = new EventAggregator();
            var context = new LoadContext(null, null, null, null, null, game, null, null, new TickableObject(game), null,
                null, null, null, null, null, default, null, null, null, null, messenger, null);
            var environment = new MachineEnvironment(context, null, null, new BlankSceneFactory(game), null, null, null, null);
            var betManager = new GameFeatureManager(1, new GameSession(), messenger);
            // Two bet features, 100 and 500, with 25 lines. The total bet shown later, 12,500,
            // matches 500 × 25.
            betManager.PostConstruction(new StartGameResponse
            {
                LinesCount = 25,
                GameFeatures = new() { new GameFeatureModel { Id = 1, Value = 100, Type = GameFeatureType.Bet }, new GameFeatureModel { Id = 2, Value = 500, Type = GameFeatureType.Bet } }
            });
            // The bet manager is set on the environment before the components load, so the bet
            // component finds it there.
            environment.BetManager = betManager;
            var footer = new FooterComponent();
            var bets = new BetManagerComponent();
            // Both components go through the same four calls in the same order on the one
            // environment and context.
            foreach (var component in new SlotComponent[] { footer, bets })
            {
                component.SetGameEnvironment(environment);
                component.Load(context);
                component.Initialize();
                component.Subscribe();
            }

            // One increase press moves the bet to the 500 feature. The footer hears the change
            // through the messenger, not through a direct call.
            messenger.SendMessage(new BetIncreasePressed());

            Assert.Equal(500, footer.Footer.Bet);
            Assert.Equal("12,500", footer.Footer.SlotFooter.TotalBetText.TextRenderer.Text);
        }
    }
}

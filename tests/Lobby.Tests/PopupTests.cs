/*
 * Runs the start-slot popup on a real SlotsGame and PluginScreen. A stub resource factory hands
 * the popup a blank scene with a one-state state machine, and the timed enter action of that state
 * sets how long the popup lives. Each test captures the game-loop synchronization context the
 * platform installs, then clears it. The test can then await freely and pump posted game-thread
 * work by hand with Process. The first test lets a 500 ms animation run out. The second uses a 60
 * s one, so only the back button closes its popups, and checks how modal popups queue.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Evtero;
using Evtero.Actions.Interval;
using Evtero.Fsm;
using Evtero.Platform.Null;
using Evtero.Scene.V2;
using Evtero.Threading;
using ReelsEngine.BaseGame.ReelNetAPI;
using Slots.Common;
using Slots.Common.Machines;
using Slots.Common.Scene.Components;
using Xunit;
using ZALVETIA.Common.Model.Utils;
using ZALVETIA.Common.UI.UserInterface.Popups.StartSlot.V2;
using ZALVETIA.Common.UserInterface.Plugin;

namespace Lobby.Tests
{
    public class PopupTests
    {
        /// <summary>
        /// The only name MachineResources answers. The popup is created with this same path.
        /// </summary>
        private const string StartSlotScene = "slot/popups/start-slot/scene.object";

        /// <summary>
        /// A machine's package as the slot hands it to its popups: the blank start scene under its name.
        /// </summary>
        private sealed class MachineResources : IResourceFactory
        {
            private readonly SceneObject _startScene;

            public MachineResources(SceneObject startScene) => _startScene = startScene;

            /// <summary>
            /// Returns the scene only for the start-slot name and only when T fits it. Any other
            /// name or type yields null.
            /// </summary>
            public T Load<T>(string name, object owner = null) where T : class => name == StartSlotScene ? _startScene as T : null;
        }

        [Fact]
        public async Task TheStartSlotPopupOpensOverTheMachineAndClosesWhenItsAnimationEnds()
        {
            using var platform = new NullPlatform(new NullPlatformOptions());
            // Captured before it is cleared below, so the test can later run the game thread's
            // posted work itself.
            var gameLoop = (ThreadSyncContext)System.Threading.SynchronizationContext.Current;
            using var game = new SlotsGame(platform);
            System.Threading.SynchronizationContext.SetSynchronizationContext(null);
            // Sets the shared static game before any popup is built.
            Static.Game = game;
            var states = new ExclusiveState();
            // The "anim" child state's enter action lasts 500 ms. Init passes "anim" so the popup
            // plays this state.
            new ExclusiveState(states) { Id = "anim", EnterAction = new EmptyIntervalAction(500) };
            var startScene = new SceneObject(game) { StateMachine = states };
            var screen = new PluginScreen(new ComponentManager(game), game);
            game.RunOneFrame();

            var popup = new StartSlotPopup(new MachineResources(startScene), StartSlotScene);
            popup.Initialize();
            // The third argument is false here, and the popup then declines back. The second test
            // passes true, and back closes the popup.
            popup.Init(new SpinResponse(), "anim", false);
            var opened = 0;
            popup.OnOpened += () => opened++;

            // The task completes when the popup closes. OnOpened has already fired before
            // ShowModal returns.
            var shown = screen.ShowModal(popup);

            Assert.Equal(1, opened);
            Assert.Contains(game.Children, c => c is SceneObject s && s.Children.Contains(popup.SceneObject));
            Assert.False(popup.OnNavigateBack());
            // The clock stands at 300 ms, short of the 500 ms animation, so the popup is still
            // open.
            game.Update(new GameTime(2, TimeSpan.FromMilliseconds(300), TimeSpan.FromMilliseconds(300)));
            Assert.False(shown.IsCompleted);

            // The clock reaches 600 ms, past 500 ms, so the animation ends and the popup starts to
            // close.
            game.Update(new GameTime(3, TimeSpan.FromMilliseconds(600), TimeSpan.FromMilliseconds(300)));

            // Pumps at most 100 times at 10 ms, about a second, before the final await decides.
            for (var i = 0; i < 100 && !shown.IsCompleted; i++)
            {
                // The game loop runs what the view context hands to the game thread as the popup goes.
                gameLoop.Process();
                await Task.Delay(10);
            }
            Assert.True(await shown);
            Assert.DoesNotContain(game.Children, c => c is SceneObject s && s.Children.Contains(popup.SceneObject));
            // Closing detaches the popup's scene from the game and disposes the popup.
            Assert.True(popup.IsDisposed);
        }

        [Fact]
        public void AfterAForcedPopupTheModalPopupsStillShowOneAtATime()
        {
            using var platform = new NullPlatform(new NullPlatformOptions());
            var gameLoop = (ThreadSyncContext)System.Threading.SynchronizationContext.Current;
            using var game = new SlotsGame(platform);
            System.Threading.SynchronizationContext.SetSynchronizationContext(null);
            Static.Game = game;
            var screen = new PluginScreen(new ComponentManager(game), game);
            game.RunOneFrame();
            // Counts how often each of the three popups opened, by index.
            var opened = new int[3];

            // A popup that stays until the back button closes it.
            StartSlotPopup Popup(int index)
            {
                var states = new ExclusiveState();
                // A 60 s animation never ends within the test, so each popup stays until back is
                // pressed.
                new ExclusiveState(states) { Id = "anim", EnterAction = new EmptyIntervalAction(60000) };
                var popup = new StartSlotPopup(new MachineResources(new SceneObject(game) { StateMachine = states }), StartSlotScene);
                popup.Initialize();
                popup.Init(new SpinResponse(), "anim", true);
                popup.OnOpened += () => opened[index]++;
                return popup;
            }
            // The game loop runs what the view context hands to the game thread, on this thread.
            void Run(Func<bool> done)
            {
                // The test is synchronous, so it sleeps instead of awaiting. Pumping stops after
                // about a second even if done never turns true.
                for (var i = 0; i < 100 && !done(); i++)
                {
                    gameLoop.Process();
                    System.Threading.Thread.Sleep(10);
                }
            }

            var forced = Popup(0);
            var forcedShown = screen.ShowModalForced(forced);
            Assert.True(forced.OnNavigateBack());
            Run(() => forcedShown.IsCompleted);
            // A forced popup closed by back reports false.
            Assert.False(forcedShown.Result);

            // The second modal popup waits for the first to close.
            var first = Popup(1);
            var second = Popup(2);
            var firstShown = screen.ShowModal(first);
            var secondShown = screen.ShowModal(second);
            // The second popup must stay queued, so opened[2] stays 0. This pump therefore runs
            // all 100 rounds, giving it a full second to open wrongly.
            Run(() => opened[2] > 0);
            Assert.Equal(new[] { 1, 1, 0 }, opened);
            Assert.True(first.OnNavigateBack());
            // Closing the first popup lets the queued second one open.
            Run(() => firstShown.IsCompleted && opened[2] > 0);
            Assert.Equal(new[] { 1, 1, 1 }, opened);
            Assert.True(second.OnNavigateBack());
            Run(() => secondShown.IsCompleted);
            Assert.True(secondShown.IsCompleted);
        }
    }
}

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
        private const string StartSlotScene = "slot/popups/start-slot/scene.object";

        /// <summary>
        /// A machine's package as the slot hands it to its popups: the blank start scene under its name.
        /// </summary>
        private sealed class MachineResources : IResourceFactory
        {
            private readonly SceneObject _startScene;

            public MachineResources(SceneObject startScene) => _startScene = startScene;

            public T Load<T>(string name, object owner = null) where T : class => name == StartSlotScene ? _startScene as T : null;
        }

        [Fact]
        public async Task TheStartSlotPopupOpensOverTheMachineAndClosesWhenItsAnimationEnds()
        {
            using var platform = new NullPlatform(new NullPlatformOptions());
            var gameLoop = (ThreadSyncContext)System.Threading.SynchronizationContext.Current;
            using var game = new SlotsGame(platform);
            System.Threading.SynchronizationContext.SetSynchronizationContext(null);
            Static.Game = game;
            var states = new ExclusiveState();
            new ExclusiveState(states) { Id = "anim", EnterAction = new EmptyIntervalAction(500) };
            var startScene = new SceneObject(game) { StateMachine = states };
            var screen = new PluginScreen(new ComponentManager(game), game);
            game.RunOneFrame();

            var popup = new StartSlotPopup(new MachineResources(startScene), StartSlotScene);
            popup.Initialize();
            popup.Init(new SpinResponse(), "anim", false);
            var opened = 0;
            popup.OnOpened += () => opened++;

            var shown = screen.ShowModal(popup);

            Assert.Equal(1, opened);
            Assert.Contains(game.Children, c => c is SceneObject s && s.Children.Contains(popup.SceneObject));
            Assert.False(popup.OnNavigateBack());
            game.Update(new GameTime(2, TimeSpan.FromMilliseconds(300), TimeSpan.FromMilliseconds(300)));
            Assert.False(shown.IsCompleted);

            game.Update(new GameTime(3, TimeSpan.FromMilliseconds(600), TimeSpan.FromMilliseconds(300)));

            for (var i = 0; i < 100 && !shown.IsCompleted; i++)
            {
                // The game loop runs what the view context hands to the game thread as the popup goes.
                gameLoop.Process();
                await Task.Delay(10);
            }
            Assert.True(await shown);
            Assert.DoesNotContain(game.Children, c => c is SceneObject s && s.Children.Contains(popup.SceneObject));
            Assert.True(popup.IsDisposed);
        }
    }
}

using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using ContentSystem.Scenes;
using Evtero.Actions.Interval;
using Evtero.Scene.V2;
using Evtero.Scene.V2.Widgets;
using ReelsEngine.BaseGame.ReelNetAPI;
using ReelsEngine.V2ToV3Migration;
using Slots.Common.API.Model.Machine;
using Slots.Common.Machines;
using ZALVETIA.Machines.Slot;

namespace ZALVETIA.Machines.Shared.Slot.Components.PopupsComponents.Scatter
{
    /// <summary>
    /// A pick game's popup (V2 scene): the scene's buttons are the choices, in the scene's order, which is
    /// the order of the scatter answer's infos. The first click picks: the pick goes to the game server by
    /// its index, the machine's popup plays the pick and then the end over the answer, and the completion
    /// source completes with the answer kept (MiniGameResult, SelectedButtonIndex). Later clicks do nothing.
    /// </summary>
    public abstract class ScatterMinigamePopup : IDisposable
    {
        private readonly IScatterGameRequestor _scatterGameRequestor;
        private readonly ActionLauncher _actionLauncher;
        private readonly List<Action> _clickHandlers = new List<Action>();
        private bool _isDisposed;

        protected ScatterMinigamePopup(IResourceFactory resourceFactory, string scenePath,
            IScatterGameRequestor scatterGameRequestor, SceneVersion version)
        {
            _scatterGameRequestor = scatterGameRequestor;
            RootSceneObject = resourceFactory.Load<SceneObject>(scenePath);
            _actionLauncher = new ActionLauncher(RootSceneObject.Game.FramePulse);
            Buttons = RootSceneObject.FindByType<AbstractButton>();
            foreach (var button in Buttons)
            {
                Action handler = () => OnButtonClicked(button);
                _clickHandlers.Add(handler);
                button.Clicked += handler;
            }
        }

        public SceneObject RootSceneObject { get; }

        /// <summary>Completes once the pick has been played to its end.</summary>
        public TaskCompletionSource<bool> TaskCompletionSource { get; } = new TaskCompletionSource<bool>();

        public List<AbstractButton> Buttons { get; }

        public AbstractButton PressedButton { get; private set; }

        public int SelectedButtonIndex { get; private set; } = -1;

        /// <summary>The game server's answer to the pick; null until the pick has been played.</summary>
        public ScatterResponse MiniGameResult { get; private set; }

        /// <summary>Shows the spin's values (the pool, the free spins...) before the pick.</summary>
        public abstract void ConfigurePopupComponents(SpinResult response);

        protected abstract Task ProcessButtonClick(ScatterResponse result);

        protected abstract Task ProcessFinishSequence(ScatterResponse clickResult, int selectedIndex);

        protected Task StartActionAsync(AbstractIntervalAction action)
        {
            return _actionLauncher.StartActionAsync(action);
        }

        private async void OnButtonClicked(AbstractButton button)
        {
            if (PressedButton != null)
            {
                return;
            }

            PressedButton = button;
            SelectedButtonIndex = Buttons.IndexOf(button);
            try
            {
                var result = await _scatterGameRequestor.SendScatterRequestAsync(SelectedButtonIndex);
                await ProcessButtonClick(result);
                await ProcessFinishSequence(result, SelectedButtonIndex);
                MiniGameResult = result;
                TaskCompletionSource.TrySetResult(true);
            }
            catch (Exception exception)
            {
                TaskCompletionSource.TrySetException(exception);
            }
        }

        public void Dispose()
        {
            if (_isDisposed)
            {
                return;
            }

            _isDisposed = true;
            for (var index = 0; index < Buttons.Count; index++)
            {
                Buttons[index].Clicked -= _clickHandlers[index];
            }

            _actionLauncher.Dispose();
            RootSceneObject.Dispose();
        }
    }
}

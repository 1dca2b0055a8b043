using System;
using System.Threading;
using System.Threading.Tasks;
using Evtero.Ext;
using Evtero.Scene.V3;
using Evtero.Scene.V3.Widgets;
using Evtero.Utils;
using ReelsEngine.V2ToV3Migration;
using Slots.Common.Helpers;
using ZALVETIA.Machines.Slot.Scene;

namespace ZALVETIA.Machines.Shared.Slot.Components.CustomReSpinsIndicator
{
    /// <summary>
    /// The re-spins counter of the slot's scene, by its config's ids: its container shown (its show state, or its
    /// counting state when restored) and hidden, its text the value it shows, its counting state played when more
    /// re-spins are won, its reset state when a feature sets the re-spins left back up.
    /// </summary>
    public class CustomReSpinsWithResetIndicatorController : ICustomReSpinsResetIndicatorController
    {
        private readonly ICustomReSpinsIndicatorConfig _config;
        private readonly Lazy<ContainerNode> _container;
        private readonly Lazy<TextBlockRendererNode> _text;

        public CustomReSpinsWithResetIndicatorController(ISlotSceneProvider sceneProvider, ICustomReSpinsIndicatorConfig config)
        {
            _config = config;
            _container = new Lazy<ContainerNode>(() => string.IsNullOrEmpty(config.CounterContainerId) ? null : sceneProvider.SlotScene.FindById<ContainerNode>(config.CounterContainerId));
            _text = new Lazy<TextBlockRendererNode>(() => string.IsNullOrEmpty(config.CounterTxtId) ? null : sceneProvider.SlotScene.FindById<TextBlockRendererNode>(config.CounterTxtId));
        }

        public int CurrentDisplayValue { get; private set; }

        public void ShowIndicator(bool isRestore)
        {
            SetStateAsync(isRestore || string.IsNullOrEmpty(_config.CounterShowState) ? _config.CounterAnimState : _config.CounterShowState, CancellationToken.None);
        }

        public void HideIndicator() => SetStateAsync(_config.CounterHideState, CancellationToken.None);

        public void UpdateIndicator(int value)
        {
            CurrentDisplayValue = value;
            if (_text.Value != null)
                _text.Value.TextRenderer.Text = value.ToString();
        }

        public Task PlayExtraSpinsWonAsync(CancellationToken token) => SetStateAsync(_config.CounterAnimState, token);

        public void PlayResetIndicator(int value) => PlayResetIndicatorAsync(CancellationToken.None, value);

        public Task PlayResetIndicatorAsync(CancellationToken token, int value)
        {
            UpdateIndicator(value);
            return SetStateAsync(_config.CounterResetState, token);
        }

        private Task SetStateAsync(string state, CancellationToken token)
        {
            if (_container.Value == null || string.IsNullOrEmpty(state))
                return Task.CompletedTask;
            return _container.Value.PostStateMachineEventAsync(state, token).WithCancellation(token);
        }
    }
}

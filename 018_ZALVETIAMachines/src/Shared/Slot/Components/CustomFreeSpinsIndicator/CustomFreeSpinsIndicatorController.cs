using System;
using Evtero.Events;
using Evtero.Ext.Utils;
using Evtero.Fsm;
using Evtero.Scene.V3;
using Evtero.Scene.V3.Widgets;
using ReelsEngine.V2ToV3Migration;
using ZALVETIA.Machines.Slot.Scene;

namespace ZALVETIA.Machines.Shared.Slot.Components.CustomFreeSpinsIndicator
{
    /// <summary>
    /// The free spins counter of the slot's scene, by its config's ids: its container shown (its show state, or its
    /// counting state when restored) and hidden, its text the free spins left, its counting state played when more
    /// are won.
    /// </summary>
    public class CustomFreeSpinsIndicatorController : ICustomFreeSpinsIndicatorController
    {
        private readonly ICustomFreeSpinsIndicatorConfig _config;
        private readonly Lazy<ContainerNode> _container;
        private readonly Lazy<TextBlockRendererNode> _text;

        public CustomFreeSpinsIndicatorController(ISlotSceneProvider sceneProvider, ICustomFreeSpinsIndicatorConfig config)
        {
            _config = config;
            _container = new Lazy<ContainerNode>(() => string.IsNullOrEmpty(config.CounterContainerId) ? null : sceneProvider.SlotScene.FindById<ContainerNode>(config.CounterContainerId));
            _text = new Lazy<TextBlockRendererNode>(() => string.IsNullOrEmpty(config.CounterTxtId) ? null : sceneProvider.SlotScene.FindById<TextBlockRendererNode>(config.CounterTxtId));
        }

        public void ShowIndicator(bool isRestore)
        {
            var showState = (_config as DefaultCustomFreeSpinsIndicatorConfig)?.CounterShowState;
            SetState(isRestore || string.IsNullOrEmpty(showState) ? _config.CounterAnimState : showState);
        }

        public void HideIndicator() => SetState(_config.CounterHideState);

        public void UpdateIndicator(int value)
        {
            if (_text.Value != null)
                _text.Value.TextRenderer.Text = value.ToString();
        }

        public void PlayExtraSpinsWon() => SetState(_config.CounterAnimState);

        public void CustomState(string state) => SetState(state);

        private void SetState(string state)
        {
            if (_container.Value != null && !string.IsNullOrEmpty(state))
                _container.Value.GetStateMachine().SendEvent(new ParamEvent<string>(state));
        }
    }
}

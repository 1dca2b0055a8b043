using System;
using ZALVETIA.Machines.Core.BaseGame.GenericStateMachine;
using ZALVETIA.Machines.Core.ReelNetAPI;
using ZALVETIA.Machines.Slot.Scene;
using ZALVETIA.Machines.Slot.Slot.Slot321.Config;
using Evtero.Components;
using ReelsEngine.V2ToV3Migration;
using Evtero.Fsm;
using Evtero.Scene.V3;

namespace ZALVETIA.Machines.Slot.Slot.Slot321.FreeSpins
{
    /// <summary>
    /// The free spins' indicator's making and disposal (the half its first file leaves out): its nodes are found in the
    /// slot's scene when first used (names invented, as no file gives them), its sound in the sound scene; the counter
    /// is updated as each free spin is asked for, until the indicator is disposed.
    /// </summary>
    internal partial class Slot321FreeSpinsIndicatorController
    {
        private const string FreeSpin = "FreeSpin";
        private const string MakeRequest = "MakeRequest";

        private readonly AbstractTransition _freeSpinToMakeRequest;

        public Slot321FreeSpinsIndicatorController(
            IResponseProvider<SpinResponse> responseProvider,
            IGameStateMachine<SpinResponse> stateMachine,
            Slot321MainConfig mainConfig,
            ISlotSceneProvider sceneProvider)
        {
            _responseProvider = responseProvider;
            _stateMachine = stateMachine;
            _mainConfig = mainConfig;

            _fsIndicatorContainer = new Lazy<AbstractNode>(() => sceneProvider.SlotScene.FindById<AbstractNode>("fs_indicator"));
            _fsIndicatorCurrent = new Lazy<AbstractTextRendererNode>(() =>
                _fsIndicatorContainer.Value.FindById<AbstractTextRendererNode>("fs_indicator_current"));
            _fsIndicatorTotal = new Lazy<AbstractTextRendererNode>(() =>
                _fsIndicatorContainer.Value.FindById<AbstractTextRendererNode>("fs_indicator_total"));
            _fsIndicatorUpdateSound = new Lazy<SoundPlayerNode>(() =>
                sceneProvider.SoundScene.FindById<SoundPlayerNode>("fs_indicator_update_sound"));

            _freeSpinToMakeRequest = _stateMachine.GetTransition<AbstractTransition>(FreeSpin, MakeRequest);
            if (_freeSpinToMakeRequest != null)
                _freeSpinToMakeRequest.Triggered += OnFreeSpinToMakeRequest;
        }

        public void Dispose()
        {
            if (_freeSpinToMakeRequest != null)
                _freeSpinToMakeRequest.Triggered -= OnFreeSpinToMakeRequest;
        }
    }
}

/*
 * Plays an anticipation sound as each reel of engine 1 stops with the value 1 in its
 * FREE_SPINS_ICON_INDEX cell, but only while those reels form an unbroken run from reel 0. When
 * the run reaches the configured minimum, the game flow can be held until that reel's sound
 * finishes. ReelStopped counts the run and starts the sounds. Run, called as a runner step, resets
 * the count and takes a reference on the awaiter if a sound is still pending. The sound-finished
 * handler, or Unload, releases that reference.
 */
using System;
using ZALVETIA.Machines.Slot.MultiEngine;
using Evtero.Scene.V2;
using ReelsEngine.V2ToV3Migration;
using ReelsEngine;
using ZALVETIA.Machines.Slot.Components;
using ZALVETIA.Machines.Slot.SlotCommon;

namespace ZALVETIA.Machines.Slot.Slot.Slot107
{
    class CheeseBurgerFreeSpinsIconStopComponent : SlotComponent, IRunnerComponent
    {
        private MultiEngineMachineEnvironment _multiEnviroment;
        private const int FREE_SPINS_ENGINE_INDEX = 1;
        private const int FREE_SPINS_ICON_INDEX = 1;
        private const string SOUND_PATTERN = "anticipationSound_{0}_{1}";
        private SoundPlayerSceneObject[] _sounds;
        /// <summary>
        /// Number of qualifying reel stops seen in the current spin; Run resets it.
        /// </summary>
        private int _successAttemps;
        private int _minIconsForWin;
        /// <summary>
        /// Set while the sound on the reel that completes the minimum run is still playing.
        /// </summary>
        private bool _waitAnticipationSoundFinished;
        /// <summary>
        /// Awaiter held from Run until the pending sound ends or the component unloads.
        /// </summary>
        private Awaiter<bool> _lastReelAnticipationSoundAwaiter;

        public override void Initialize()
        {
            _multiEnviroment = (MultiEngineMachineEnvironment) MachineEnvironment;
            _multiEnviroment.MultiReelEngines.ReelStopped += MultiReelEnginesOnReelStopped;
            // Sounds are created per column of engine 1's params, with names such as
            // anticipationSound_1_0, anticipationSound_1_1 and anticipationSound_1_2 for three
            // columns.
            var columnsCount = _multiEnviroment.MultiSlotParams.Params[1].SlotColumns;
            _sounds = new SoundPlayerSceneObject[columnsCount];
            for (var i = 0; i < columnsCount; i++)
                _sounds[i] = MachineEnvironment.SoundsScene.BfSearch<SoundPlayerSceneObject>(string.Format(SOUND_PATTERN, FREE_SPINS_ENGINE_INDEX, i));

            // The run length comes from the first MinIconsForWin entry of the main game config.
            _minIconsForWin = MachineEnvironment.GameConfig.AnticipationConfig.MinIconsForWin[0];
        }

        public override void Unsubscribe()
        {
            if (_multiEnviroment == null)
                return;

            _multiEnviroment.MultiReelEngines.ReelStopped -= MultiReelEnginesOnReelStopped;
            _sounds[_multiEnviroment.ReelConfig.ReelCount - 1].Player.PlayingFinished -= OnLastReelAnticipationSoundFinished;
        }

        private void MultiReelEnginesOnReelStopped(EngineInfo engineInfo, int reelIndex)
        {
            if (engineInfo.Index != FREE_SPINS_ENGINE_INDEX)
                return;

            if (GameStateMachine.Stop.CurrentResponse.ViewReels[reelIndex][FREE_SPINS_ICON_INDEX] != 1)
                return;

            // The post-increment compares reelIndex with the count before adding one. Reel 0 then
            // reel 1 qualifying gives 0==0 and 1==1, so both play. If reel 0 does not qualify and
            // reel 1 does, 1==0 fails, so no sound plays, but the count still becomes 1.
            if (reelIndex == _successAttemps++)
            {
                // With a minimum of 3, the stop of reel 2 completes the run, so its player gets
                // the finished handler and the flow is marked to wait.
                if (_successAttemps == _minIconsForWin)
                {
                    _sounds[reelIndex].Player.PlayingFinished += OnLastReelAnticipationSoundFinished;
                    _waitAnticipationSoundFinished = true;
                }

                _sounds[reelIndex].Play();
            }
        }

        private void OnLastReelAnticipationSoundFinished()
        {
            _waitAnticipationSoundFinished = false;
            _sounds[_multiEnviroment.ReelConfig.ReelCount - 1].Player.PlayingFinished -= OnLastReelAnticipationSoundFinished;
            // If the sound ends before Run has handed over an awaiter, only the wait flag is
            // cleared and nothing is held.
            if (_lastReelAnticipationSoundAwaiter == null)
                return;

            _lastReelAnticipationSoundAwaiter.Release();
            _lastReelAnticipationSoundAwaiter = null;
        }

        public void Run(Awaiter<bool> awaiter)
        {
            // Run resets the counter for the next spin. If no completing sound is pending, it
            // returns without holding the awaiter.
            _successAttemps = 0;
            if (!_waitAnticipationSoundFinished)
                return;

            _lastReelAnticipationSoundAwaiter = awaiter;
            // AddRef keeps the awaiter open until Release is called in
            // OnLastReelAnticipationSoundFinished or in Unload.
            _lastReelAnticipationSoundAwaiter.AddRef();
        }

        public override void Unload(LoadContext context)
        {
            // Releasing a held awaiter here keeps the flow from staying blocked when the component
            // unloads mid-sound.
            if (_lastReelAnticipationSoundAwaiter != null)
            {
                _lastReelAnticipationSoundAwaiter.Release();
                _lastReelAnticipationSoundAwaiter = null;
            }

            base.Unload(context);
        }
    }
}

/*
 * Plays a free-spin welcome sound when the game switches to two or four reel engines, alongside
 * the base welcome sound. Initialize loads one sound per engine count from the slot scene.
 * InitGame sets a suppression flag for resumed free spins, and Handle either plays a sound or
 * clears that flag on each EnginesSwitched message. The base welcome is skipped when the last
 * spin's minigameId is in the supported mini-game list.
 */
using ZALVETIA.Machines.Shared;
using ZALVETIA.Machines.Slot.SlotCommon;
using System.Collections.Generic;
using System.Linq;
using ReelsEngine.V2ToV3Migration;
using Slots.Common;
using ReelsEngine.BaseGame.ReelNetAPI;

namespace ZALVETIA.Machines.Slot.Slot.Slot158
{
    internal class Slot158WelcomeSoundComponent : WelcomeSoundComponent, IListener<Slot158Events.EnginesSwitched>
    {
        private const string FreeSpinsWelcomeSoundNamePattern = "sound_fs_welcome_{0}";
        private const int TwoReelEngineCount = 2;
        private const int FourReelEngineCount = 4;

        /// <summary>
        /// Keyed by engine count, and only keys 2 and 4 are added, so the EngineCount that reaches
        /// the lookup in Handle must be one of these.
        /// </summary>
        private readonly Dictionary<int, ISoundPlayerWrapper> _welcomeFsSounds = new Dictionary<int, ISoundPlayerWrapper>();
        private bool _isSoundSupress;

        public override void Initialize()
        {
            base.Initialize();

            var parent = MachineEnvironment.SlotScene;

            _welcomeFsSounds.Add(TwoReelEngineCount,
                Utils.GetSound(parent.BfSearch(string.Format(FreeSpinsWelcomeSoundNamePattern, TwoReelEngineCount))).ToSoundWrapper());
            _welcomeFsSounds.Add(FourReelEngineCount,
                Utils.GetSound(parent.BfSearch(string.Format(FreeSpinsWelcomeSoundNamePattern, FourReelEngineCount))).ToSoundWrapper());
        }

        public override void OnSlotStarted()
        {
            var miniGameId = _responseWrapper.GameResponse.lastSpinResult.minigameId;
            if (Slot158Constants.SupportedMiniGameIds.Contains(miniGameId))
            {
                return;
            }
            base.OnSlotStarted();
        }

        public override void Subscribe()
        {
            base.Subscribe();
            MachineEnvironment.EventAggregator.AddListener(this);
            GameStateMachine.InitGame.ParamedEntering += SupressWelcomeSound;
        }

        public override void Unsubscribe()
        {
            GameStateMachine.InitGame.ParamedEntering -= SupressWelcomeSound;
            MachineEnvironment.EventAggregator.RemoveListener(this);
            base.Unsubscribe();
        }

        private void SupressWelcomeSound(SpinResponse current, SpinResponse previous)
        {
            var freespinsCount = current.FreeSpins.Count;
            // Set when the FreeSpins count lies strictly between zero and TotalFreeSpins. For
            // example, 3 of 10 suppresses, while 10 of 10 or 0 does not.
            _isSoundSupress = (freespinsCount > 0 && freespinsCount < current.TotalFreeSpins);
        }

        public void Handle(Slot158Events.EnginesSwitched message)
        {
            if (message.EngineCount > 1 && message.IsFreeSpins && !_isSoundSupress)
            {
                _welcomeFsSounds[message.EngineCount].Play();
            }
            else
            {
                // Any message that plays no sound clears the flag, so suppression lasts only until
                // the first EnginesSwitched message after init.
                _isSoundSupress = false;
            }
        }
    }
}

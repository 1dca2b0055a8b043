/*
 * Adds respin background music on top of the free-spin and auto-spin sounds of its base class. On
 * a respin Start message it stops whichever background is active, free spins or auto spins, and
 * restarts the respin sound. On End it stops the respin sound and resumes free-spin music, or
 * auto-spin music if there are no free spins. Free spins are detected from the current and
 * previous responses.
 */
using ZALVETIA.Machines.Slot.Events.RespinEvents;
using ZALVETIA.Machines.Slot.MultiEngine.ActivityDetectors;
using ZALVETIA.Machines.Slot.MultiEngine.ActivityDetectors.FreeSpins;
using ZALVETIA.Machines.Slot.SlotCommon;
using Evtero.Components;
using Evtero.Ext;
using ReelsEngine.BaseGame.ReelNetAPI;
using ReelsEngine.V2ToV3Migration;
using Slots.Common;

namespace ZALVETIA.Machines.Slot.Slot.Slot137
{
    internal class Slot137SoundComponent : AlternativeAutoSpinsSoundComponent, IListener<Start>, IListener<End>
    {
        private readonly string _respinSoundName;

        private readonly IActivityEngineDetector _freeSpinsDetector = new FreeSpinsActivityEngineDetector();

        private GameComponent _respinSound;

        protected bool IsFreeSpins => _freeSpinsDetector.IsActive(null, this.CurrentResponse, this.PreviousResponse);

        public Slot137SoundComponent(string freeSpinSoundName = "free_spins_bg", string autoSpinSoundName = "reels_spin_1", string respinSoundName = "respin_background")
            : base(freeSpinSoundName, autoSpinSoundName)
        {
            _respinSoundName = respinSoundName;
        }

        public override void Initialize()
        {
            base.Initialize();
            // The respin sound is found by breadth-first search in the sounds scene. If the search
            // yields null, the null-conditional calls below make every respin sound call do
            // nothing.
            _respinSound = MachineEnvironment.SoundsScene.BfSearch<GameComponent>(_respinSoundName);
        }

        public void Handle(Start message)
        {
            if (IsFreeSpins)
            {
                StopFreeSpinsBgSound();
            }

            if (_currentSlot.SlotStateListener.IsAutoSpins)
            {
                StopAutoSpinSound();
            }

            PlayRespinSound();
        }

        public void Handle(End message)
        {
            StopRespinSound();

            if (IsFreeSpins)
            {
                PlayFreeSpinsBgSound();
            }
            else if (_currentSlot.SlotStateListener.IsAutoSpins)
            {
                PlayAutoSpinSound();
            }
        }

        protected override void OnStartFreeSpins(SpinResponse spinResponse)
        {
            // The base free-spin start handling runs only when the response has no respins left.
            if (spinResponse.ReSpinCount == 0)
            {
                base.OnStartFreeSpins(spinResponse);
            }
        }

        protected void PlayRespinSound()
        {
            // Posting stop before play restarts the sound if it is already playing.
            _respinSound?.PostStateMachineEvent(_stopSoundState);
            _respinSound?.PostStateMachineEvent(_playSoundState);
        }

        protected void StopRespinSound()
        {
            _respinSound?.PostStateMachineEvent(_stopSoundState);
        }
    }
}

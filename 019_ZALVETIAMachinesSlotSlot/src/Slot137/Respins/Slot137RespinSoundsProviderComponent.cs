using Evtero.Actions;
using Evtero.Actions.Interval;
using Evtero.Components;
using Evtero.Ext;
using ReelsEngine.V2ToV3Migration;
using ZALVETIA.Machines.Slot.Components;

namespace ZALVETIA.Machines.Slot.Slot.Slot137.Respins
{
    /// <summary>
    /// Machine 137's re-spins' sounds, found by name in the slot's sounds scene (names invented: no file gives them); a
    /// sound the scene lacks is not played, as 137's sound component treats its re-spins' background.
    /// </summary>
    public class Slot137RespinSoundsProviderComponent : SlotComponent, ISlot137RespinSoundsProvider
    {
        private ISoundPlayerWrapper _startSound;
        private ISoundPlayerWrapper _endSound;
        private ISoundPlayerWrapper _finalSound;
        private ISoundPlayerWrapper _jackpotWinSound;

        public override void Initialize()
        {
            base.Initialize();
            _startSound = FindSound("respin_start");
            _endSound = FindSound("respin_end");
            _finalSound = FindSound("respin_final");
            _jackpotWinSound = FindSound("respin_jackpot_win");
        }

        private ISoundPlayerWrapper FindSound(string name)
        {
            return MachineEnvironment.SoundsScene.BfSearch<GameComponent>(name)?.ToSoundWrapper();
        }

        public void PlayRespinStartSound() => _startSound?.Play();

        public void PlayRespinEndSound() => _endSound?.Play();

        public AbstractIntervalAction GetPlayRespinFinalSoundAction() => new FuncIntervalAction(() => _finalSound?.Play(), true);

        public AbstractIntervalAction GetPlayJackpotWinSoundAction() => new FuncIntervalAction(() => _jackpotWinSound?.Play(), true);
    }
}

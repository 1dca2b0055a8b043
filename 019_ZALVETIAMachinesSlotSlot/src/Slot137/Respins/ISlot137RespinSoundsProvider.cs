using Evtero.Actions.Interval;

namespace ZALVETIA.Machines.Slot.Slot.Slot137.Respins
{
    /// <summary>The re-spins' sounds as 137's free spins' animation plays them: at their start and end, and in their final animation.</summary>
    public interface ISlot137RespinSoundsProvider
    {
        void PlayRespinStartSound();

        void PlayRespinEndSound();

        AbstractIntervalAction GetPlayRespinFinalSoundAction();

        AbstractIntervalAction GetPlayJackpotWinSoundAction();
    }
}

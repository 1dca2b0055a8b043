using Evtero.Actions.Interval;
using ReelsEngine.BaseGame.ReelNetAPI;

namespace ZALVETIA.Machines.Slot.RespinsSlot
{
    /// <summary>The animations of a respin round's transitions, each built from the response it runs on.</summary>
    public interface IRespinsAnimationBuilder
    {
        /// <summary>A respin round is restored (the slot starts within it).</summary>
        AbstractIntervalAction RespinsRecoveryAnimation(SpinResponse current);

        /// <summary>A respin starts: the reels spin.</summary>
        AbstractIntervalAction RespinsToMakeRequestAnimation(SpinResponse current);

        /// <summary>The spin that begins the round stops.</summary>
        AbstractIntervalAction MakeRequestToStopBeginRespinsAnimation(SpinResponse current);

        /// <summary>The spin that begins the round shows its win.</summary>
        AbstractIntervalAction StopToBeginRespinsAnimation(SpinResponse current);

        /// <summary>A respin stops (the round's last one too).</summary>
        AbstractIntervalAction MakeRequestToStopRespinsAnimation(SpinResponse current);

        /// <summary>A respin shows its win, more to come.</summary>
        AbstractIntervalAction StopToRespinsAnimation(SpinResponse current);

        /// <summary>The round's last respin shows its win and the round ends.</summary>
        AbstractIntervalAction StopToEndRespinsAnimation(SpinResponse current);
    }
}

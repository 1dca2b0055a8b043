using ReelsEngine;
using ZALVETIA.Machines.Slot.ExtraWinsComponents;

namespace ZALVETIA.Machines.Shared.Slot.AsyncCommunication.Components
{
    /// <summary>
    /// The level change of a MAAS spin whose answer hands its level experience on asynchronously (AsyncFlows.LevelExperience,
    /// as the machines' spin response providers set it): told as the level-up component tells it, after the spin.
    /// </summary>
    public class LevelExperienceComponent : LevelUpComponent
    {
        public override void Run(Awaiter<bool> awaiter = null)
        {
            if (LastResponse is ZALVETIA.Machines.Core.ReelNetAPI.SpinResponse { AsyncFlows.LevelExperience: true })
            {
                base.Run(awaiter);
            }
        }
    }
}

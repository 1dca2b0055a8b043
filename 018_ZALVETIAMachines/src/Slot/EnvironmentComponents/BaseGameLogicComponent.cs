using ReelsEngine.BaseGame;

namespace ZALVETIA.Machines.Slot.EnvironmentComponents
{
    /// <summary>Gives the slot the reels engine's base game logic (idle, spin, free spins, respins, auto spins) to play its flow on.</summary>
    public class BaseGameLogicComponent : EnvironmentComponent
    {
        public override void ProcessEnvironment()
        {
            base.ProcessEnvironment();
            MachineEnvironment.GameLogic = new BaseGameLogic();
        }
    }
}

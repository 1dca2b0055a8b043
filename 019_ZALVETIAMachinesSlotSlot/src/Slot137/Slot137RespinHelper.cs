using ZALVETIA.Machines.Slot.RespinsSlot;

namespace ZALVETIA.Machines.Slot.Slot.Slot137
{
    /// <summary>Machine 137's re-spins' engines: every engine but the regular and the animation engine (as its slot switcher shows them).</summary>
    public class Slot137RespinHelper : IRespinHelper
    {
        private readonly int _regularEngineIndex;
        private readonly int _animEngineIndex;

        public Slot137RespinHelper(int regularEngineIndex, int animEngineIndex)
        {
            _regularEngineIndex = regularEngineIndex;
            _animEngineIndex = animEngineIndex;
        }

        public bool IsRespinEngine(int engineIndex)
        {
            return engineIndex != _regularEngineIndex && engineIndex != _animEngineIndex;
        }
    }
}

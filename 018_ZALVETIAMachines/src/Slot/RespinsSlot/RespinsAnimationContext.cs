using ReelsEngine.BaseGame;
using Slots.Common.API.Model.Machine;
using ZALVETIA.Machines.Slot.EnvironmentComponents;
using ZALVETIA.Machines.Slot.SlotCommon;

namespace ZALVETIA.Machines.Slot.RespinsSlot
{
    /// <summary>What respin animations are built with: the slot's reels game, environment and the server's last result.</summary>
    public class RespinsAnimationContext
    {
        private readonly LoadContext _context;

        public RespinsAnimationContext(LoadContext context)
        {
            _context = context;
        }

        public BaseReelsGame ReelsGame => _context.ReelsGame;

        public MachineEnvironment GameEnvironment => _context.GameEnvironment;

        /// <summary>The server's last result, as the slot's response wrapper holds it.</summary>
        public SpinResult SpinResult => _context.ResponseWrapper.SpinResult;
    }
}

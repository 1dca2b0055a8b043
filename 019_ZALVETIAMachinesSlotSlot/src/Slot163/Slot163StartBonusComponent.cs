/*
 * Plugs the progressive start-bonus flow into the shared request helper: the start-game response
 * comes from its GetStartGameResponseAsync, and isClearScreen passes unchanged to the base.
 */
using System.Threading.Tasks;
using ZALVETIA.Machines.Slot.Components;
using ZALVETIA.Machines.Slot.SlotCommon.Slot163;
using ReelsEngine.BaseGame.ReelNetAPI;

namespace ZALVETIA.Machines.Slot.Slot.Slot163
{
    internal class Slot163StartBonusComponent : ProgressiveStateMachineStartBonusComponent
    {
        private readonly Slot163RequestHelperComponent _requestHelper;

        public Slot163StartBonusComponent(Slot163RequestHelperComponent requestHelper, bool isClearScreen)
            : base(isClearScreen)
        {
            _requestHelper = requestHelper;
        }

        protected override Task<StartGameResponse> GetStartGameResponse()
        {
            return _requestHelper.GetStartGameResponseAsync();
        }
    }
}

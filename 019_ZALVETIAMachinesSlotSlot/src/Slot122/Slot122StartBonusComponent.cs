using Slots.Common.Plugin.Model;
using ZALVETIA.Machines.Slot.Components;
using ZALVETIA.Machines.Slot.SlotCommon;

namespace ZALVETIA.Machines.Slot.Slot.Slot122
{
    /// <summary>
    /// Starts the bonus game on the game state machine, clearing the screen for it; the game's start answer and
    /// info are kept for the machines that pick the bonus's room from them.
    /// </summary>
    internal class Slot122StartBonusComponent : StateMachineStartBonusComponent
    {
        protected ResponseWrapper _responseWrapper;
        protected GameInfo _gameInfo;

        public Slot122StartBonusComponent() : base(true)
        {
        }

        public override void Initialize()
        {
            base.Initialize();
            _responseWrapper = MachineEnvironment.ResponseWrapper;
            _gameInfo = MachineEnvironment.GameInfo;
        }
    }
}

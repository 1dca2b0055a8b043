/*
 * Keeps the latest start answer in both forms, plus the one before it in its common form.
 */
using CommonStartGameResponse = Slots.Common.API.Model.Machine.StartGameResponse;
using StartGameResponse = ReelsEngine.BaseGame.ReelNetAPI.StartGameResponse;

namespace ZALVETIA.Machines.Shared.Slot.EnvironmentComponents.Decorators
{
    /// <summary>The start answer a MAAS machine's start route last brought (its start adapt pushes it).</summary>
    public class DefaultStartGameResponseProvider : IStartGameResponseProvider
    {
        public CommonStartGameResponse Current { get; private set; }

        public CommonStartGameResponse Previous { get; private set; }

        public StartGameResponse Response { get; private set; }

        public void PushNext(CommonStartGameResponse common, StartGameResponse response)
        {
            // Previous must take Current before it is replaced; after the first push Previous is
            // null.
            Previous = Current;
            Current = common;
            // Only the latest engine response is kept, with no earlier one.
            Response = response;
        }
    }
}

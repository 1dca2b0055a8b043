using ReelsEngine.BaseGame.ReelNetAPI;

namespace ZALVETIA.Machines.Shared.Slot.Common
{
    /// <summary>A condition on the current and the previous spin response.</summary>
    public interface IResponseCondition<in TResponse> : ICondition<TResponse, TResponse> where TResponse : SpinResponse
    {
    }
}

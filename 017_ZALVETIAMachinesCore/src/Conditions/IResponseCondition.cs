using ZALVETIA.Machines.Core.ReelNetAPI;

namespace ZALVETIA.Machines.Core.Conditions
{
    /// <summary>
    /// A condition on the current and the previous spin response.
    /// </summary>
    public interface IResponseCondition<in TResponse> : ICondition<TResponse, TResponse> where TResponse : SpinResponse
    {
    }
}

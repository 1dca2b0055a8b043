using ZALVETIA.Machines.Shared.Maas.Api.Dto;

namespace ZALVETIA.Machines.Shared.Maas.Model
{
    /// <summary>
    /// A spin route's model: the next route, the server's field, the reels' view and the win.
    /// </summary>
    public interface IBaseMaasResponse : IRouteResponse, IViewReelsResponse, IWinAmountResponse, IWinLinesResponse
    {
        GameField GameField { get; }
    }
}

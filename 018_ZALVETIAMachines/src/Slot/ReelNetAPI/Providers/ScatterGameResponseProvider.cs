using ReelsEngine.BaseGame.ReelNetAPI;
using Slots.Common.API.Model.Machine;

namespace ZALVETIA.Machines.Slot.ReelNetAPI.Providers
{
    /// <summary>
    /// Turns the server's answer to a scatter selection into the reels engine's scatter response: what
    /// each choice would have won, the choices, the one chosen and its prize, whether it won the jackpot, and the total win.
    /// </summary>
    public class ScatterGameResponseProvider : IProvider<ScatterMiniGameMessage, ScatterResponse>
    {
        public virtual ScatterResponse ConvertObject(ScatterMiniGameMessage obj)
        {
            var response = new ScatterResponse();
            Map(obj, response);
            return response;
        }

        public virtual void Map(ScatterMiniGameMessage source, ScatterResponse target)
        {
            target.PossibleWins = source.possibleWins;
            target.ScatterInfos = source.scatterInfos;
            target.Choose = source.choose;
            target.ProgressivePrize = source.progressivePrize;
            target.JackpotWon = source.jackpotWon;
            target.TotalWin = source.totalWin;
        }
    }
}

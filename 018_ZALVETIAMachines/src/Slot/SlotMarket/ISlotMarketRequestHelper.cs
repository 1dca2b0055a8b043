using System.Threading;
using System.Threading.Tasks;
using ReelsEngine.BaseGame.ReelNetAPI;
using Slots.Common.API.Model.Machine;

namespace ZALVETIA.Machines.Slot.SlotMarket
{
    /// <summary>A slot market's calls to the server: the game's state, an item's collect, and whether the gems buy a card.</summary>
    public interface ISlotMarketRequestHelper
    {
        Task<ReelsEngine.BaseGame.ReelNetAPI.StartGameResponse> GetStartGameResponseAsync();

        /// <summary>Collects the item; null where the call was cancelled.</summary>
        Task<T> CollectItemAsync<T>(int itemId, CancellationToken token) where T : CollectResponse;

        bool IsEnoughGemsToBuyCard(int gemsCount);
    }
}

/*
 * Board game spot item that also takes SpotItemDynamicAssets through InitializeDynamicAssets.
 */
using ZALVETIA.Common.UI.UserInterface.BoardGames.Board.SpotItem;

namespace ZALVETIA.Common.UI.UserInterface.InfinityChallenge.Base.Board.SpotItem
{
    public interface IInfinityChallengeBoardSpotItem : IBoardGameSpotItem
    {
        void InitializeDynamicAssets(SpotItemDynamicAssets assets);
    }
}

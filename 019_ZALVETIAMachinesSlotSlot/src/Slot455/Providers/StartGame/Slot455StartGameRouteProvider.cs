/*
 * Maps the raw start-game response from the server into the start-game model that the response
 * provider consumes. Bet keys are parsed into numeric bet values. A dynamic max bet model is
 * created only when the response flags a higher max bet. Reels, free spins, respins and
 * accumulated wins are copied or converted, with absent counts and wins becoming zero. Jackpot,
 * prize-pool and sticky-icon data go through injected providers.
 */
using System.Linq;
using ZALVETIA.Machines.Core.ReelNetAPI;
using ZALVETIA.Machines.Slot.Slot.Slot455.Api.Dto.StartGame;
using ZALVETIA.Machines.Slot.Slot.Slot455.Model;
using ZALVETIA.Machines.Shared.Maas.Model;
using ZALVETIA.Machines.Shared.Maas.Providers;
using ZALVETIA.Machines.Slot.Slot.Slot355.Providers.Sticky;
using ZALVETIA.Machines.Shared.Slot.Components.Jackpot.Modular.PersonalJackpotModule.Providers;
using ZALVETIA.Machines.Shared.Slot.Components.Jackpot.Modular.SocialJackpotModule.SocialJackpotBonus;

namespace ZALVETIA.Machines.Slot.Slot.Slot455.Providers.StartGame
{
  public class Slot455StartGameRouteProvider : IProvider<Slot455MaasStartGameResponse, Slot455MaasStartGameModel>
  {
    private readonly ViewReelsProvider _viewReelsProvider;
    private readonly SocialJackpotBonusProvider _socialJackpotBonusProvider;
    private readonly PersonalJackpotPrizePoolProvider _personalJackpotPrizePoolProvider;
    private readonly PersonalJackpotConfigsProvider _personalJackpotConfigsProvider;
    private readonly Slot355NewStickyIconsProvider _stickyIconsProvider;

    public Slot455StartGameRouteProvider(ViewReelsProvider viewReelsProvider,
      SocialJackpotBonusProvider socialJackpotBonusProvider,
      PersonalJackpotPrizePoolProvider personalJackpotPrizePoolProvider,
      PersonalJackpotConfigsProvider personalJackpotConfigsProvider,
      Slot355NewStickyIconsProvider stickyIconsProvider)
    {
      _viewReelsProvider = viewReelsProvider;
      _socialJackpotBonusProvider = socialJackpotBonusProvider;
      _personalJackpotPrizePoolProvider = personalJackpotPrizePoolProvider;
      _personalJackpotConfigsProvider = personalJackpotConfigsProvider;
      _stickyIconsProvider = stickyIconsProvider;
    }

    public Slot455MaasStartGameModel ConvertObject(Slot455MaasStartGameResponse obj)
    {
      Slot455MaasStartGameModel response = new Slot455MaasStartGameModel();
      Map(obj, response);
      return response;
    }

    public void Map(Slot455MaasStartGameResponse source, Slot455MaasStartGameModel target)
    {
      target.NextRoute = source.Route.Next;
      // Bet keys are parsed with long.Parse, which throws on any key that is not an integer
      // string. The parsed values keep the order in which the bet collection enumerates.
      target.Bets = (from i in source.Bets.Bets
        select long.Parse(i.Key)).ToList();
      // When HigherMaxBet is false, DynamicMaxBet is null and the response provider adds no
      // dynamic max bet feature.
      target.DynamicMaxBet = source.Bets.HigherMaxBet
        ? new DynamicMaxBetModel { OriginalMaxBet = source.Bets.OriginalMaxBet }
        : null;

      target.LastBet = source.Bets.LastBet;
      // The reels are converted without the transpose used on the spin route.
      target.ViewReels = _viewReelsProvider.ConvertObject(source.GameField);
      target.FreeSpins = source.FreeSpins;
      // TotalFreeSpinAmount is stored separately from FreeSpins and is 0 when there is no
      // free-spin data. AccumulatedWin likewise falls back to 0.
      target.TotalFreeSpinAmount = source.FreeSpins?.TotalFreeSpinAmount ?? 0;
      target.AccumulatedWin = source.AccumulatedWin?.Value ?? 0;
      target.Respins = source.Respins;
      target.ReSpinAccumulatedWin = source.ReSpinAccumulatedWin;

      // The balance is set only when user status is present; otherwise the model keeps its
      // existing value.
      if (source.UserStatus != null)
      {
        target.BalanceInCoins = source.UserStatus.BalanceInCoins;
      }

      target.CommunalJackpotsBonusModel = _socialJackpotBonusProvider.ConvertObject(source.SocialJackpotBonus);
      target.Jackpots = _personalJackpotConfigsProvider.ConvertObject(source.PersonalJackpotConfigs);
      target.PrizePools = _personalJackpotPrizePoolProvider.ConvertObject(source.PrizePools);
      // Sticky icons are converted only when the response includes them.
      if (source.NewStickyIcons != null)
      {
        target.NewStickyIcons = _stickyIconsProvider.ConvertObject(source.NewStickyIcons);
      }
    }
  }
}

/*
 * Maps a raw spin response from the server into the internal spin model. The reels are converted
 * and transposed first, because their count feeds the win-line conversion. Free-spin, respin,
 * jackpot and sticky-icon data are copied or converted through injected providers, and missing
 * free-spin data yields zero counts. When icon values are present, they are converted and then
 * combined with the feature data to derive the initial free-spin amount and multiplier.
 */
using Evtero.Ext;
using System;
using Evtero;
using ZALVETIA.Machines.Core.ReelNetAPI;
using ZALVETIA.Machines.Slot.Slot.Slot355.Providers.Sticky;
using ZALVETIA.Machines.Slot.Slot.Slot455.Api.Dto.ReSpin;
using ZALVETIA.Machines.Slot.Slot.Slot455.Api.Dto.Spin;
using ZALVETIA.Machines.Slot.Slot.Slot455.Model;
using ZALVETIA.Machines.Slot.Slot.Slot455.Providers.Respins;
using ZALVETIA.Machines.Shared.Maas.Providers;
using ZALVETIA.Machines.Shared.Slot.Components.Jackpot.Modular.PersonalJackpotModule.Providers;

namespace ZALVETIA.Machines.Slot.Slot.Slot455.Providers.Spin
{
  public class Slot455MaasSpinRouteProvider : IProvider<Slot455MaasSpinResponse, Slot455MaasSpinModel>
  {
    private readonly ViewReelsProvider _reelsProvider;
    private readonly WinLinesProvider _winLinesProvider;
    private readonly PersonalJackpotPrizePoolProvider _personalJackpotPrizePoolProvider;
    private readonly PersonalJackpotProvider _personalJackpotProvider;
    private readonly Slot355NewStickyIconsProvider _stickyIconsProvider;
    private readonly Slot455IconValuesConverter _iconValuesConverter;
    private readonly Slot455FreeSpinsFeatureDataConverter _featureDataConverter;

    public Slot455MaasSpinRouteProvider(ViewReelsProvider reelsProvider,
      WinLinesProvider winLinesProvider,
      PersonalJackpotPrizePoolProvider personalJackpotPrizePoolProvider,
      PersonalJackpotProvider personalJackpotProvider,
      Slot355NewStickyIconsProvider stickyIconsProvider,
      Slot455IconValuesConverter iconValuesConverter,
      Slot455FreeSpinsFeatureDataConverter featureDataConverter)
    {
      _reelsProvider = reelsProvider;
      _winLinesProvider = winLinesProvider;
      _personalJackpotPrizePoolProvider = personalJackpotPrizePoolProvider;
      _personalJackpotProvider = personalJackpotProvider;
      _stickyIconsProvider = stickyIconsProvider;
      _iconValuesConverter = iconValuesConverter;
      _featureDataConverter = featureDataConverter;
    }

    public Slot455MaasSpinModel ConvertObject(Slot455MaasSpinResponse obj)
    {
      Slot455MaasSpinModel response = new Slot455MaasSpinModel();
      Map(obj, response);
      return response;
    }

    public void Map(Slot455MaasSpinResponse source, Slot455MaasSpinModel target)
    {
      target.NextRoute = source.Route.Next;
      // The reels are transposed after conversion. The outer count of this transposed list is what
      // gets written into the combinations below.
      target.ViewReels = _reelsProvider.ConvertObject(source.GameField).Transpose();
      if (source.Combinations != null)
      {
        // ReelCount is set on the source combinations before the win-line conversion, so that
        // conversion sees the reel count of the transposed grid. Note that this changes the source
        // object itself.
        source.Combinations.ReelCount = target.ViewReels.Count;
      }
      target.WinLines = _winLinesProvider.ConvertObject(source.Combinations);
      target.WinAmount = source.WinInfo.WinAmount;
      target.WinType = source.WinType.WinType.ParseValuedEnum(ExtraWinType.None, true);
      target.BalanceInCoins = source.UserBalance.BalanceInCoins;
      target.Bet = source.Bet;
      // Without free-spin data, both counts are 0 and IsAnyFreeSpins is false. A non-null block
      // with a total of 0 also counts as no free spins.
      target.CurrentFreeSpinCount = source.FreeSpins?.CurrentFreeSpinAmount ?? 0;
      target.TotalFreeSpinCount = source.FreeSpins?.TotalFreeSpinAmount ?? 0;
      target.IsAnyFreeSpins = source.FreeSpins != null && target.TotalFreeSpinCount > 0;
      target.NewFreeSpinCount = source.FreeSpinWon?.Amount ?? 0;
      // RespinsWon is passed through unchanged; the response provider later reads its first
      // reward.
      target.RespinsWon = source.RespinsWon;
      target.PrizePools = _personalJackpotPrizePoolProvider.ConvertObject(source.PrizePools);
      target.PersonalJackpot = _personalJackpotProvider.ConvertObject(source.PersonalJackpot);
      // Sticky icons are converted only when present; otherwise the target keeps whatever value it
      // already had.
      if (source.NewStickyIcons != null)
      {
        target.NewStickyIcons = _stickyIconsProvider.ConvertObject(source.NewStickyIcons);
      }
      // The feature-data conversion needs the converted icon values, so it runs after them and
      // only when icons exist. With no icon values, FreeSpinsInitialValueData is left as it was.
      if(!source.IconValues.IsNullOrEmpty())
      {
        target.IconValues = _iconValuesConverter.ConvertObject(source.IconValues);
        target.FreeSpinsInitialValueData = _featureDataConverter.Convert(source.FsFeatureData, target.IconValues);
      }
    }
  }
}

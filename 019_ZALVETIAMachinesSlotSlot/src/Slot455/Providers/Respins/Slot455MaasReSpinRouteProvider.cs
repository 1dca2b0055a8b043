/*
 * Turns a Slot455 re-spin server response into the same Slot455MaasSpinModel that the free-spin
 * provider fills. Map copies the route, transposed reels, win amounts, free-spin counters, balance
 * and win lines in the same way. It then adds re-spin data: the re-spin accumulated win, respins,
 * social jackpot and new sticky icons. When icon values are present, they become a position-keyed
 * dictionary, which is passed with FsFeatureData to the free-spins feature data converter.
 */
using ZALVETIA.Machines.Core.ReelNetAPI;
using ZALVETIA.Machines.Core.ReelNetAPI.Model;
using ZALVETIA.Machines.Shared.Maas.Providers;
using ZALVETIA.Machines.Slot.Slot.Slot355.Providers.Sticky;
using ZALVETIA.Machines.Slot.Slot.Slot455.Api.Dto.ReSpin;
using ZALVETIA.Machines.Slot.Slot.Slot455.Model;
using ZALVETIA.Machines.Slot.Slot.Slot455.Providers.FreeSpins;
using Evtero.Ext;
using System.Collections.Generic;
using Line = ReelsEngine.BaseGame.ReelNetAPI.Line;

#nullable disable
namespace ZALVETIA.Machines.Slot.Slot.Slot455.Providers.Respins;

public class Slot455MaasReSpinRouteProvider : 
  IProvider<Slot455MaasReSpinResponse, Slot455MaasSpinModel>,
  IProvider
{
  private readonly ViewReelsProvider _reelsProvider;
  private readonly WinLinesProvider _winLinesProvider;
  private readonly Slot355NewStickyIconsProvider _stickyIconsProvider;
  private readonly Slot455IconValuesConverter _iconValuesConverter;
  private readonly Slot455FreeSpinsFeatureDataConverter _featureDataConverter;

  public Slot455MaasReSpinRouteProvider(
    ViewReelsProvider reelsProvider,
    WinLinesProvider winLinesProvider,
    Slot355NewStickyIconsProvider stickyIconsProvider,
    Slot455IconValuesConverter iconValuesConverter,
    Slot455FreeSpinsFeatureDataConverter featureDataConverter)
  {
    this._reelsProvider = reelsProvider;
    this._winLinesProvider = winLinesProvider;
    this._stickyIconsProvider = stickyIconsProvider;
    this._iconValuesConverter = iconValuesConverter;
    this._featureDataConverter = featureDataConverter;
  }

  public Slot455MaasSpinModel ConvertObject(Slot455MaasReSpinResponse obj)
  {
    Slot455MaasSpinModel target = new Slot455MaasSpinModel();
    this.Map(obj, target);
    return target;
  }

  public void Map(Slot455MaasReSpinResponse source, Slot455MaasSpinModel target)
  {
    target.NextRoute = source.Route.Next;
    target.ViewReels = ViewReelsExtensions.Transpose(this._reelsProvider.ConvertObject(source.GameField));
    // WinAmount and FreeSpinAccumulatedWin both come from AccumulatedWin; CollapsingWinAmount
    // takes the ReSpinAccumulatedWin value, and that whole object is kept below.
    target.WinAmount = source.AccumulatedWin?.Value ?? 0L;
    target.CollapsingWinAmount = source.ReSpinAccumulatedWin?.Value ?? 0L;
    target.FreeSpinAccumulatedWin = source.AccumulatedWin?.Value ?? 0L;
    target.WinType = source.WinType.WinType.ParseValuedEnum<ExtraWinType>();
    target.WinLines = new List<Line>();
    target.ReSpinAccumulatedWin = source.ReSpinAccumulatedWin;
    target.CurrentFreeSpinCount = source.FreeSpins?.CurrentFreeSpinAmount ?? 0;
    target.TotalFreeSpinCount = source.FreeSpins?.TotalFreeSpinAmount ?? 0;
    // True only when a FreeSpins block is present and its total is above zero; a total of 0 gives
    // false.
    target.IsAnyFreeSpins = source.FreeSpins != null && target.TotalFreeSpinCount > 0;
    if (source.UserBalance != null)
      target.BalanceInCoins = source.UserBalance.BalanceInCoins;
    // Runs after ViewReels is set because ReelCount, written onto the source DTO, is taken from
    // it.
    if (source.Combinations != null)
    {
      source.Combinations.ReelCount = target.ViewReels.Count;
      target.WinLines = this._winLinesProvider.ConvertObject(source.Combinations);
    }
    target.Respins = source.Respins;
    target.SocialJackpot = source.SocialJackpot;
    if (source.NewStickyIcons != null)
      target.NewStickyIcons = this._stickyIconsProvider.ConvertObject(source.NewStickyIcons);
    target.NewFreeSpinCount = source.FreeSpinWon?.Amount ?? 0;
    // This return skips only the last two steps. With no icon values, IconValues and
    // FreeSpinsInitialValueData keep their previous values, which are defaults on a model from
    // ConvertObject, and any step added below is skipped as well.
    if (source.IconValues.IsNullOrEmpty<Slot455IconValueDto>())
      return;
    target.IconValues = this._iconValuesConverter.ConvertObject(source.IconValues);
    target.FreeSpinsInitialValueData = this._featureDataConverter.Convert(source.FsFeatureData, target.IconValues);
  }
}

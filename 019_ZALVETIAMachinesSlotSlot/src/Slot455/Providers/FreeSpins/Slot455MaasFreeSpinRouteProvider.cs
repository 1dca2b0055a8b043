/*
 * Turns a Slot455 free-spin server response into a Slot455MaasSpinModel. ConvertObject creates an
 * empty model and passes it to Map, which copies the route, reels, win amounts, free-spin
 * counters, lines and balance. Reels are converted by ViewReelsProvider and transposed, and
 * combinations are converted by WinLinesProvider. Missing optional parts fall back to zero or an
 * empty line list.
 */
using ZALVETIA.Machines.Core.ReelNetAPI;
using ZALVETIA.Machines.Core.ReelNetAPI.Model;
using ZALVETIA.Machines.Shared.Maas.Providers;
using ZALVETIA.Machines.Slot.Slot.Slot455.Api.Dto.FreeSpins;
using ZALVETIA.Machines.Slot.Slot.Slot455.Model;
using Evtero.Ext;
using System.Collections.Generic;
using Line = ReelsEngine.BaseGame.ReelNetAPI.Line;

#nullable disable
namespace ZALVETIA.Machines.Slot.Slot.Slot455.Providers.FreeSpins;

public class Slot455MaasFreeSpinRouteProvider : 
  IProvider<Slot455MaasFreeSpinResponse, Slot455MaasSpinModel>,
  IProvider
{
  private readonly ViewReelsProvider _reelsProvider;
  private readonly WinLinesProvider _winLinesProvider;

  public Slot455MaasFreeSpinRouteProvider(
    ViewReelsProvider reelsProvider,
    WinLinesProvider winLinesProvider)
  {
    this._reelsProvider = reelsProvider;
    this._winLinesProvider = winLinesProvider;
  }

  public Slot455MaasSpinModel ConvertObject(Slot455MaasFreeSpinResponse obj)
  {
    Slot455MaasSpinModel target = new Slot455MaasSpinModel();
    this.Map(obj, target);
    return target;
  }

  public void Map(Slot455MaasFreeSpinResponse source, Slot455MaasSpinModel target)
  {
    target.NextRoute = source.Route.Next;
    target.ViewReels = ViewReelsExtensions.Transpose(this._reelsProvider.ConvertObject(source.GameField));
    target.WinAmount = source.AccumulatedWin?.Value ?? 0L;
    target.WinType = source.WinType.WinType.ParseValuedEnum<ExtraWinType>();
    target.CurrentFreeSpinCount = source.FreeSpins?.CurrentFreeSpinAmount ?? 0;
    target.TotalFreeSpinCount = source.FreeSpins?.TotalFreeSpinAmount ?? 0;
    target.FreeSpinAccumulatedWin = source.AccumulatedWin?.Value ?? 0L;
    target.NewFreeSpinCount = source.FreeSpinWon?.Amount ?? 0;
    target.WinLines = new List<Line>();
    if (source.Combinations != null)
    {
      // ReelCount is written onto the source DTO and taken from the transposed view reels, which
      // is why ViewReels must be assigned before this block.
      source.Combinations.ReelCount = target.ViewReels.Count;
      target.WinLines = this._winLinesProvider.ConvertObject(source.Combinations);
    }
    // With no UserBalance the balance is left unchanged, so calling Map on a reused model keeps
    // its earlier value.
    if (source.UserBalance != null)
      target.BalanceInCoins = source.UserBalance.BalanceInCoins;
    target.RespinsWon = source.RespinsWon;
  }
}

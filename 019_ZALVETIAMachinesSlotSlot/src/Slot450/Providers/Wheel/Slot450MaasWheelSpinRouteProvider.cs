/*
 * Turns a wheel spin response from the server into the shared Slot450MaasSpinModel, so wheel
 * rounds are read through the same model as normal and free spins. Map copies the route, win,
 * played wheel, balance and average bet. It also copies free-spin state, milestones, rewards, the
 * social jackpot and frame updates. Optional sections that are absent become zero or empty, or
 * leave the target field unset. The played wheel, milestones and frames are converted by the
 * injected providers.
 */
using Evtero.Ext;
using ZALVETIA.Machines.Core.ReelNetAPI;
using ZALVETIA.Machines.Slot.Slot.Slot450.Api.Dto.Wheel;
using ZALVETIA.Machines.Slot.Slot.Slot450.Model;
using ZALVETIA.Machines.Slot.Slot.Slot450.Providers.Frames;
using ZALVETIA.Machines.Shared.Maas.Api.Dto.Milestone.Milestone;
using ZALVETIA.Machines.Shared.Maas.Providers;
using Slots.Common.API.Model.Machine;
using System;
using System.Collections.Generic;

namespace ZALVETIA.Machines.Slot.Slot.Slot450.Providers.Wheel
{
    public class Slot450MaasWheelSpinRouteProvider : IProvider<Slot450WheelResponse, Slot450MaasSpinModel>
    {
        private readonly Slot450BonusDataProvider _bonusDataProvider;
        private readonly MilestoneStateProvider _milestoneProvider;
        private readonly ISlot450FrameProvider _frameProvider;
        
        public Slot450MaasWheelSpinRouteProvider(Slot450BonusDataProvider bonusDataProvider,
            MilestoneStateProvider milestoneProvider,
            ISlot450FrameProvider frameProvider)
        {
            _bonusDataProvider = bonusDataProvider;
            _milestoneProvider = milestoneProvider;
            _frameProvider = frameProvider;
        }

        public Slot450MaasSpinModel ConvertObject(Slot450WheelResponse obj)
        {
            var model = new Slot450MaasSpinModel();
            Map(obj, model);
            return model;
        }
        
        public void Map(Slot450WheelResponse source, Slot450MaasSpinModel target)
        {
            target.NextRoute = source.Route.Next;
            target.WinAmount = source.WinInfo.WinAmount;
            // A response without a win type gets ExtraWinType.None; otherwise the string goes
            // through ParseValuedEnum with default(ExtraWinType) and true.
            target.WinType = source.WinType != null
                ? source.WinType.WinType.ParseValuedEnum(default(ExtraWinType), true)
                : ExtraWinType.None;
            // The reel view is set to an empty list rather than left null.
            target.ViewReels = new();

            target.PlayedWheel = _bonusDataProvider.Convert(source.PlayedWheel);

            // Balance is overwritten only when the response carries one; otherwise the model keeps
            // its initial value.
            if (source.UserBalance != null)
            {
                target.BalanceInCoins = source.UserBalance.BalanceInCoins;
            }
            
            // A missing average bet becomes 0, which Slot450BetProvider treats as the signal to
            // use the start-game bet.
            target.AverageBet = source.AvgBet?.AvgBet ?? 0;
            
            target.NewFreeSpinCount = source.FreeSpinWon?.Amount ?? 0;
            target.CurrentFreeSpinCount = source.FreeSpins?.CurrentFreeSpinAmount ?? 0;
            target.TotalFreeSpinCount = source.FreeSpins?.TotalFreeSpinAmount ?? 0;
            target.FreeSpinAccumulatedWin = source.AccumulatedWin?.Value ?? 0;
            // Free spins count as active only when the free-spin section exists and its total is
            // above 0.
            target.IsAnyFreeSpins = source.FreeSpins != null && target.TotalFreeSpinCount > 0;
            
            // Null milestones are replaced with an empty dictionary, so the milestone converter
            // always receives a collection.
            var dto = new MilestonesDto
            {
                Milestones = source.Milestones ?? new Dictionary<string, MilestoneItem>()
            };
            target.MilestonesModel = _milestoneProvider.ConvertObject(dto);
            
            target.NextSkuReward = source.NextSkuReward;
            target.SocialJackpot = source.SocialJackpot;

            // FramesByBetUpdate stays unset when the response has no frame info.
            if (source.FramesByBetInfo != null)
            {
                target.FramesByBetUpdate = _frameProvider.Convert(source.FramesByBetInfo);
            }
        }
    }
}

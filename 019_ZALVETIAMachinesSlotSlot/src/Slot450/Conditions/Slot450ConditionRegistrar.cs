/*
 * Registers the Slot450 game conditions with a condition provider under fixed string keys. Most
 * conditions are lambdas over three response providers (the spin response, the spin model and the
 * start-game model), plus the super-wheel milestone value and the main config. Each lambda
 * therefore reads the providers' current values when it is evaluated, not when it is registered.
 * Recovery conditions look at the start-game model, while trigger and award conditions look at the
 * spin model.
 */
using System.Linq;
using ZALVETIA.Machines.Core.Conditions;
using ZALVETIA.Machines.Core.ReelNetAPI;
using ZALVETIA.Machines.Slot.Slot.Slot450.Configs;
using ZALVETIA.Machines.Slot.Slot.Slot450.Features.SuperWheelMeter;
using ZALVETIA.Machines.Slot.Slot.Slot450.Model;

namespace ZALVETIA.Machines.Slot.Slot.Slot450.Conditions
{
    public class Slot450ConditionRegistrar : IConditionRegistrar
    {
        /// <summary>
        /// The NextRoute value that marks a pending wheel in both the spin model and the start-game
        /// model.
        /// </summary>
        private const string WheelRoute = "wheel";

        private readonly IResponseProvider<SpinResponse> _responseProvider;
        private readonly IResponseProvider<Slot450MaasSpinModel> _maasResponseProvider;
        private readonly IResponseProvider<Slot450MaasStartGameModel> _maasStartGameResponseProvider;
        private readonly Slot450MainConfig _config;
        
        private readonly Slot450MilestoneProvider _milestoneProvider;

        public Slot450ConditionRegistrar(
            IResponseProvider<SpinResponse> responseProvider,
            IResponseProvider<Slot450MaasSpinModel> maasResponseProvider,
            IResponseProvider<Slot450MaasStartGameModel> maasStartGameResponseProvider,
            Slot450MainConfig config,
            Slot450MilestoneProvider milestoneProvider)
        {
            _responseProvider = responseProvider;
            _maasResponseProvider = maasResponseProvider;
            _maasStartGameResponseProvider = maasStartGameResponseProvider;
            _config = config;
            _milestoneProvider = milestoneProvider;
        }

        public void RegisterConditions(IConditionProvider conditionProvider)
        {
            var isScatterCondition = new IsScatter<SpinResponse>().WrapWithProvider(_responseProvider);
            var isFreeSpinMode = new IsFreeSpins<SpinResponse>();
            var isFreeSpinsStart = new IsFreeSpinsStart<SpinResponse>();
            var isFreeSpinsEnd = new IsFreeSpinsEnd<SpinResponse>();
            // Null-conditional access turns a missing response or free-spins block into null, and
            // null compared with 0 is false. Recovery therefore stays false until a start-game
            // model reports free spins left.
            var isFreeSpinsRecovery = new FuncCondition(() => _maasStartGameResponseProvider.Current?.FreeSpins?.CurrentFreeSpinAmount > 0);
            var isBonusWheelRecovery = new FuncCondition(() => _maasStartGameResponseProvider.Current?.NextRoute == WheelRoute);
            // Requires a wheel route and a milestone value equal to MilestoneWinStateId plus
            // MilestoneIndexIntegrationOffset. For example, with a win state id of 5 and an offset
            // of 1, the milestone must read 6. The recovery variant below applies the same test to
            // the start-game model.
            var isSuperWheelTrigger = new FuncCondition(() => _maasResponseProvider.Current?.NextRoute == WheelRoute && _milestoneProvider.GetCurrentMilestoneValue() == _config.SuperWheelMeterConfig.MilestoneWinStateId + _config.SuperWheelMeterConfig.MilestoneIndexIntegrationOffset);
            var isSuperWheelRecovery = new FuncCondition(() => _maasStartGameResponseProvider.Current?.NextRoute == WheelRoute && _milestoneProvider.GetCurrentMilestoneValue() == _config.SuperWheelMeterConfig.MilestoneWinStateId + _config.SuperWheelMeterConfig.MilestoneIndexIntegrationOffset);
            // Needs free spins still to play and a milestone value of exactly 0.
            var isSuperFreeSpinsRecovery = new FuncCondition(() => _maasStartGameResponseProvider.Current?.FreeSpins?.CurrentFreeSpinAmount > 0 && _milestoneProvider.GetCurrentMilestoneValue() == 0);

            conditionProvider.RegisterCondition("IsScatter", isScatterCondition);
            conditionProvider.RegisterCondition(Slot450ConditionConstants.IsFreeSpinMode, isFreeSpinMode);
            // The same IsFreeSpins instance is registered twice: bare under IsFreeSpinMode, and
            // wrapped with the spin-response provider under IsFreeSpins.
            conditionProvider.RegisterCondition("IsFreeSpins", isFreeSpinMode.WrapWithProvider(_responseProvider));
            conditionProvider.RegisterCondition("IsFreeSpinsStart", isFreeSpinsStart.WrapWithProvider(_responseProvider));
            conditionProvider.RegisterCondition("IsFreeSpinsEnd", isFreeSpinsEnd.WrapWithProvider(_responseProvider));
            conditionProvider.RegisterCondition(Slot450ConditionConstants.IsFreeSpinsRecovery, isFreeSpinsRecovery);
            conditionProvider.RegisterCondition(Slot450ConditionConstants.IsSuperFreeSpinsRecovery, isSuperFreeSpinsRecovery);
            // Reads Current.IsBonus with no null check, so it is only usable once a spin response
            // exists.
            conditionProvider.RegisterCondition(Slot450ConditionConstants.IsBonusGame, new FuncCondition(() => _responseProvider.Current.IsBonus));
            // True only before any spin model exists, when the start-game model routes to the
            // wheel.
            conditionProvider.RegisterCondition(Slot450ConditionConstants.IsBonusGameRecovery, new FuncCondition(() => _maasResponseProvider.Current == null && _maasStartGameResponseProvider.Current?.NextRoute == WheelRoute));
            // Needs an accumulated free-spin win together with a total free-spin count of exactly
            // 0. A null spin model fails both comparisons.
            conditionProvider.RegisterCondition(Slot450ConditionConstants.HasBonusAccumulatedWinNoFs, new FuncCondition(() => _maasResponseProvider.Current?.FreeSpinAccumulatedWin > 0 && _maasResponseProvider.Current?.TotalFreeSpinCount == 0));
            conditionProvider.RegisterCondition(Slot450ConditionConstants.IsBonusWheelRecovery, isBonusWheelRecovery);
            conditionProvider.RegisterCondition(Slot450ConditionConstants.IsSuperWheelTrigger, isSuperWheelTrigger);
            conditionProvider.RegisterCondition(Slot450ConditionConstants.IsSuperWheelRecovery, isSuperWheelRecovery);
            conditionProvider.RegisterCondition(Slot450ConditionConstants.HasAverageBet, new FuncCondition(() => _maasResponseProvider.Current != null && _maasResponseProvider.Current.AverageBet > 0));
            // True when the visible reels hold at least one icon with id Icons.FrameIconId.
            // Current itself is read without a null check.
            conditionProvider.RegisterCondition(Slot450ConditionConstants.FrameUpdate, new FuncCondition(() => _maasResponseProvider.Current.ViewReels != null && _maasResponseProvider.Current.ViewReels.Find(_config.Icons.FrameIconId).ToList().Any()));
            // Needs both the reels and a non-empty coin replacement list. The null checks on those
            // members come before ToList, so an absent list gives false instead of an exception.
            conditionProvider.RegisterCondition(Slot450ConditionConstants.CoinAward, new FuncCondition(() => _maasResponseProvider.Current.ViewReels != null && _maasResponseProvider.Current.CoinIconReplacements != null && _maasResponseProvider.Current.CoinIconReplacements.ToList().Any()));
        }
    }
}

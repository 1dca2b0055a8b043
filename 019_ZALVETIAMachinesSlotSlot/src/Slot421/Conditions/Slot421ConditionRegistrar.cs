/*
 * Builds the slot's named conditions from three response providers: the generic spin response, the
 * per-spin model and the start-game model. Most lambdas read the providers' Current at evaluation
 * time, not at registration. A null per-spin model means no spin has come back yet in this
 * session, so those lambdas fall back to the start-game model to detect recovery into free spins,
 * respins or the wheel. Helper methods cover the multi-field checks: routes, super free spins,
 * belt coin awards and scatter columns.
 */
using System;
using System.Linq;
using ZALVETIA.Machines.Core.BaseGame;
using ZALVETIA.Machines.Core.Conditions;
using ZALVETIA.Machines.Core.ReelNetAPI;
using ZALVETIA.Machines.Slot.Slot.Slot421.Api.Dto.Wheel;
using ZALVETIA.Machines.Slot.Slot.Slot421.Configs;
using ZALVETIA.Machines.Slot.Slot.Slot421.Model;
using ZALVETIA.Machines.Slot.Slot.Slot421.Providers.FreeSpins;
using ZALVETIA.Machines.Slot.Slot.Slot421.SuperFreeSpinsMeter;
using ZALVETIA.Machines.Slot.Slot.Slot421.WheelBonus.Config;
using Evtero.Ext;

namespace ZALVETIA.Machines.Slot.Slot.Slot421.Conditions
{
    public class Slot421ConditionRegistrar : IConditionRegistrar
    {
        private readonly IResponseProvider<SpinResponse> _responseProvider;
        private readonly IResponseProvider<Slot421MaasSpinModel> _maasResponseProvider;
        /// <summary>
        /// The start-game model answers route and free-spin questions until the first per-spin
        /// model arrives.
        /// </summary>
        private readonly IResponseProvider<Slot421MaasStartGameModel> _maasStartGameResponseProvider;
        private readonly Slot421IconsConfig _iconsConfig;
        private readonly Slot421MilestoneProvider _milestoneProvider;
        private readonly Slot421SuperFreeSpinMeterConfig _meterConfig;

        public Slot421ConditionRegistrar(IResponseProvider<SpinResponse> responseProvider,
            Slot421IconsConfig iconsConfig,
            IResponseProvider<Slot421MaasSpinModel> maasResponseProvider,
            IResponseProvider<Slot421MaasStartGameModel> maasStartGameResponseProvider,
            Slot421MilestoneProvider milestoneProvider, 
            Slot421SuperFreeSpinMeterConfig meterConfig)
        {
            _responseProvider = responseProvider;
            _iconsConfig = iconsConfig;
            _maasResponseProvider = maasResponseProvider;
            _maasStartGameResponseProvider = maasStartGameResponseProvider;
            _milestoneProvider = milestoneProvider;
            _meterConfig = meterConfig;
        }

        public void RegisterConditions(IConditionProvider conditionProvider)
        {
            var isScatterCondition = new IsScatter<SpinResponse>().WrapWithProvider(_responseProvider);
            // True only in the window after game start and before the first spin result.
            conditionProvider.RegisterCondition("OnStartCondition", new FuncCondition(
                () => _maasResponseProvider.Current == null
                      && _maasStartGameResponseProvider.Current != null));

            var isFreeSpins = new IsFreeSpins<SpinResponse>();
            var isFreeSpinsStart = new IsFreeSpinsStart<SpinResponse>();
            var isFreeSpinsEnd = new IsFreeSpinsEnd<SpinResponse>();

            // True when the spin model reports newly added free spins, or when the free-spin count
            // grew from a nonzero previous value. For example, previous 3 and current 5 is true,
            // while previous 0 and current 5 is false. The And with the inverted start condition
            // excludes the spin that first awards free spins.
            var isFreeSpinsRetrigger = new ResponseFuncCondition<SpinResponse>(
                    (current, previous) =>
                    {
                        if (_maasResponseProvider.Current?.NewFreeSpinCount > 0)
                        {
                            return true;
                        }

                        return previous != null && previous.FreeSpins.Count > 0
                                                && current.FreeSpins.Count > previous.FreeSpins.Count;
                    })
                .ToWrappedShortCondition(_responseProvider)
                .And(isFreeSpinsStart.GetInverted().ToWrappedShortCondition(_responseProvider));

            // The lifted comparison makes a null response false. Inverted, it forms
            // IsBaseGameMode.
            var isFreeSpinsRecoveryOrFreeSpinsCondition = new ResponseFuncCondition<SpinResponse>(
                (r, p) => r?.CurrentFreeSpins > 0);

            // && binds tighter than ||, so there are three alternatives. The first is recovery
            // with free spins left. The second is a previous count above zero, which still matches
            // the last free spin; for example, previous 1 and current 0 is true. The third is a
            // current count equal to the total, as on the awarding spin, for example 10 of 10.
            var isFreeSpinsRecoveryOrFreeSpins = new FuncCondition(
                () => (_maasResponseProvider.Current == null
                       && _maasStartGameResponseProvider.Current.FreeSpins?.CurrentFreeSpinAmount > 0)
                      || _maasResponseProvider.Current?.CurrentFreeSpinCount >= 0
                      && _maasResponseProvider.Previous?.CurrentFreeSpinCount > 0
                      || _maasResponseProvider.Current?.CurrentFreeSpinCount > 0
                      && _maasResponseProvider.Current?.CurrentFreeSpinCount == _maasResponseProvider.Current?.TotalFreeSpinCount);

            var isFreeSpinRecovery = new FuncCondition(
                () => _maasResponseProvider.Current == null && _maasStartGameResponseProvider.Current.FreeSpins?.CurrentFreeSpinAmount > 0);

            //reSpins
            var isReSpins = new IsReSpins<SpinResponse>();
            var isReSpinsStart = new IsReSpinsStart<SpinResponse>();
            var isReSpinsEnd = new IsReSpinsEnd<SpinResponse>();
            // Counts as respin recovery only when there is no previous response yet but the
            // current one still carries respins.
            var isReSpinsRecoveryCondition = new ResponseFuncCondition<SpinResponse>((c, p) => p == null && c?.ReSpinCount > 0);
            var isRespinRecovery = isReSpins.Or(isReSpinsEnd).ToResponseCondition();
            
            //baseGame cond
            var isBonus = new IsBonus<SpinResponse>();
            var isRegularSpins = new IsRegularSpin<SpinResponse>(isFreeSpinsRecoveryOrFreeSpinsCondition, isRespinRecovery);
            // Bet changes are allowed only with a response present and both the free-spin and
            // respin counters at zero.
            var isChangeBetEnabled = new ResponseFuncCondition<SpinResponse>((c, p) =>
                c != null && c.CurrentFreeSpins == 0 && c?.ReSpinCount == 0).ToWrappedShortCondition(_responseProvider);

            conditionProvider.RegisterCondition("IsScatter", isScatterCondition);
            conditionProvider.RegisterCondition("IsRegularSpins", isRegularSpins.ToWrappedShortCondition(_responseProvider));
            conditionProvider.RegisterCondition("IsBaseGameMode", isFreeSpinsRecoveryOrFreeSpinsCondition.GetInverted().ToWrappedShortCondition(_responseProvider));
            conditionProvider.RegisterCondition("IsChangeBetEnabled", isChangeBetEnabled);
            
            conditionProvider.RegisterCondition("IsFreeSpinMode", isFreeSpins);
            conditionProvider.RegisterCondition("IsFreeSpins", isFreeSpins.WrapWithProvider(_responseProvider));
            conditionProvider.RegisterCondition("IsFreeSpinsStart", isFreeSpinsStart.WrapWithProvider(_responseProvider));
            conditionProvider.RegisterCondition("IsFreeSpinsEnd", isFreeSpinsEnd.WrapWithProvider(_responseProvider));
            conditionProvider.RegisterCondition("IsFreeSpinsReTrigger", isFreeSpinsRetrigger);
            
            // The spin model's route wins once it exists. Otherwise the start-game route decides.
            var isNextSpinFreeSpins = new FuncCondition(() => 
                _maasResponseProvider.Current != null && _maasResponseProvider.Current.NextRoute == "freeSpin" 
                || (_maasResponseProvider.Current == null && _maasStartGameResponseProvider.Current?.NextRoute == "freeSpin")
            );
            conditionProvider.RegisterCondition("IsNextSpinFreeSpin", isNextSpinFreeSpins);

            conditionProvider.RegisterCondition("IsFreeSpinsRecoveryOrFreeSpins", isFreeSpinsRecoveryOrFreeSpins);
            conditionProvider.RegisterCondition("IsFreeSpinsRecovery", isFreeSpinRecovery);

            conditionProvider.RegisterCondition("IsSuperFreeSpinsNext", new FuncCondition(IsSuperFreeSpinsNext));
            conditionProvider.RegisterCondition("WasSuperFreeSpins", new FuncCondition(WasSuperFreeSpins));
            conditionProvider.RegisterCondition("SuperFreeSpinsMeterAnticipation", new FuncCondition(IsSuperFreeSpinAnticipation));
            
            conditionProvider.RegisterCondition("IsRespinsMode", isReSpins);
            conditionProvider.RegisterCondition("IsReSpins", isReSpins.WrapWithProvider(_responseProvider));
            conditionProvider.RegisterCondition("IsReSpinsStart", isReSpinsStart.WrapWithProvider(_responseProvider));
            conditionProvider.RegisterCondition("IsReSpinsEnd", isReSpinsEnd.WrapWithProvider(_responseProvider));
            conditionProvider.RegisterCondition("IsReSpinsRecovery", isReSpinsRecoveryCondition.WrapWithProvider(_responseProvider));
            // Active on the spin that starts free spins or on a bonus spin.
            conditionProvider.RegisterCondition("IsPrecogActive", isFreeSpinsStart
                .WrapWithProvider(_responseProvider)
                .Or(isBonus.WrapWithProvider(_responseProvider)));


            conditionProvider.RegisterCondition("IsWheelBonusGame", new FuncCondition(()
                => _responseProvider.Current.IsBonus));

            // Recovery into the wheel: no spin result yet and the start-game route is "wheel".
            conditionProvider.RegisterCondition("IsWheelBonusGameRecovery", new FuncCondition(()
                => _maasResponseProvider.Current == null && _maasStartGameResponseProvider.Current?.NextRoute == "wheel"));

            // Requires both a scatter icon in the configured column range of the view reels and at
            // least one coin belt award.
            conditionProvider.RegisterCondition("IsScatterFeature", new FuncCondition(()
                => GetSubsetByLine(_iconsConfig.MinLine, _iconsConfig.MaxLine)
                       .Find(_iconsConfig.ScatterIconId)
                       .Any() && ResponseHasCoinAwards()));

            conditionProvider.RegisterCondition("SpinWithoutCoinAwards", new FuncCondition(()
                => !ResponseHasCoinAwards()));

            conditionProvider.RegisterCondition("IsBonusGameOnLastFreeSpin", new FuncCondition(BonusGameOnLastFreeSpin));

            conditionProvider.RegisterCondition("NextSpinIsRegularSpin", new FuncCondition(NextSpinIsRegularSpin));

            conditionProvider.RegisterCondition("CurrentResponseHasAverageBet", new FuncCondition(()
                => _maasResponseProvider.Current != null && _maasResponseProvider.Current.AverageBet > 0));

        }

        /// <summary>
        /// With a spin model, a pending SKU reward also counts as returning to regular spins.
        /// Before the first spin, only the start-game route is checked.
        /// </summary>
        private bool NextSpinIsRegularSpin()
        {
            return _maasResponseProvider.Current != null 
                ? _maasResponseProvider.Current.NextRoute == "spin" || _maasResponseProvider.Current.NextSkuReward != null
                : _maasStartGameResponseProvider.Current?.NextRoute == "spin";
        }

        /// <summary>
        /// With no spin model, the defaults of 0, an empty route and a null wheel make both
        /// branches false. Because totalFreeSpinCount is then 0, the second branch stops before it
        /// dereferences Current.
        /// </summary>
        private bool BonusGameOnLastFreeSpin()
        {
            var currentFreeSpinCount = 0;
            var totalFreeSpinCount = 0;
            var nextRoute = String.Empty;
            Slot421WheelDto playedWheel = null;
            if (_maasResponseProvider.Current != null)
            {
                currentFreeSpinCount = _maasResponseProvider.Current.CurrentFreeSpinCount;
                totalFreeSpinCount = _maasResponseProvider.Current.TotalFreeSpinCount;
                nextRoute = _maasResponseProvider.Current.NextRoute;
                playedWheel = _maasResponseProvider.Current.PlayedWheel;
            }

            // Example: current 0, total 8, route "spin" and a played wheel gives true. Total 8, a
            // played wheel and a pending SKU reward also gives true, whatever the route.
            return currentFreeSpinCount == 0 && totalFreeSpinCount > 0 && nextRoute == "spin" && playedWheel != null ||
                   totalFreeSpinCount > 0 && playedWheel != null && _maasResponseProvider.Current.NextSkuReward != null;
        }

        /// <summary>
        /// Keeps only belt awards of the coin prize type. The result is true when any remain.
        /// </summary>
        private bool ResponseHasCoinAwards()
        {
            var prizes = _maasResponseProvider.Current?.BeltAwards
                .Where(p => p.PrizeType == Slot421PrizeTypeEnum.Coins).ToList();

            return !prizes.IsNullOrEmpty();
        }

        /// <summary>
        /// For each view-reel row, keeps the entries whose index lies in the inclusive range from
        /// minLine to maxLine. For example, row [5,7,9,2] with range 1 to 2 gives [7,9]. Every row
        /// yields one list, possibly empty. No response or no reels gives an empty outer list.
        /// </summary>
        private System.Collections.Generic.List<System.Collections.Generic.List<int>> GetSubsetByLine(int minLine, int maxLine)
        {
            var result = new System.Collections.Generic.List<System.Collections.Generic.List<int>>();

            if (_responseProvider.Current == null || _responseProvider.Current.ViewReels.IsNullOrEmpty())
            {
                return result;
            }

            foreach (var row in _responseProvider.Current.ViewReels)
            {
                var subsetRow = new System.Collections.Generic.List<int>();
                for (var i = 0; i < row.Count; i++)
                {
                    if (i >= minLine && i <= maxLine)
                    {
                        subsetRow.Add(row[i]);
                    }
                }

                result.Add(subsetRow);
            }

            return result;
        }

        private bool IsSuperFreeSpinsNext()
        {
            // Each ?? falls back to the start-game model separately, so before the first spin both
            // values come from it.
            var freeSpinMode = _maasResponseProvider.Current?.FreeSpinMode ?? _maasStartGameResponseProvider.Current.FreeSpinMode;
            var nextRoute = _maasResponseProvider.Current?.NextRoute ?? _maasStartGameResponseProvider.Current.NextRoute;

            // Both parts are needed: a super free-spin mode alone does not mean the next spin is a
            // super free spin.
            return freeSpinMode == Slot421FreeSpinModeEnum.SuperFreeSpins && nextRoute == "freeSpin";
        }

        private bool WasSuperFreeSpins()
        {
            // Super free-spin mode whose route no longer leads to another free spin, meaning the
            // run has just ended. A null spin model makes the first comparison false.
            return _maasResponseProvider.Current?.FreeSpinMode == Slot421FreeSpinModeEnum.SuperFreeSpins
            && _maasResponseProvider.Current?.NextRoute != "freeSpin";
        }

        public bool IsSuperFreeSpinAnticipation()
        {
            // True only when the current milestone value exactly equals the configured
            // anticipation value.
            return _milestoneProvider.GetCurrentMilestoneValue() == _meterConfig.MilestoneValueForAnticipation;
        }
    }
}

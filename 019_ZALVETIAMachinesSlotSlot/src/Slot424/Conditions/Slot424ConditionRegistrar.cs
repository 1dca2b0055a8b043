/*
 * Registers the named conditions this slot's game flow queries, built from the shared
 * spin-response checks for scatter, free spins and respins. Most are wrapped with the spin
 * response provider so they read its current response, while IsFreeSpinMode and IsRespinsMode are
 * registered bare. Extra checks read the slot's own spin model for instant win and boost, and the
 * start-game response for the state before any spin. The lambdas read the providers only when a
 * condition is evaluated, not during registration.
 */
using ZALVETIA.Machines.Core.Conditions;
using ZALVETIA.Machines.Core.ReelNetAPI;
using ZALVETIA.Machines.Shared.Slot.EnvironmentComponents.Decorators;
using ZALVETIA.Machines.Slot.Slot.Slot424.Model;
using Evtero.Ext;

namespace ZALVETIA.Machines.Slot.Slot.Slot424.Conditions
{
    public class Slot424ConditionRegistrar : IConditionRegistrar
    {
        private readonly IResponseProvider<SpinResponse> _responseProvider;
        private readonly IResponseProvider<Slot424MaasSpinModel> _spinModel;
        private readonly IStartGameResponseProvider _startGameResponseProvider;

        public Slot424ConditionRegistrar(IResponseProvider<SpinResponse> responseProvider,
            IResponseProvider<Slot424MaasSpinModel> spinModel, IStartGameResponseProvider startGameResponseProvider)
        {
            _responseProvider = responseProvider;
            _spinModel = spinModel;
            _startGameResponseProvider = startGameResponseProvider;
        }

        public void RegisterConditions(IConditionProvider conditionProvider)
        {
            var isScatter = new IsScatter<SpinResponse>().WrapWithProvider(_responseProvider);

            var isFreeSpins = new IsFreeSpins<SpinResponse>();
            var isFs = new IsFreeSpinsStart<SpinResponse>();
            var isFsEnd = new IsFreeSpinsEnd<SpinResponse>();

            // True only before any spin response exists and when the start-game state has no
            // respins and no current free spins; it ignores its arguments and reads only the
            // providers.
            var isPrecogFs = new ResponseFuncCondition<SpinResponse>((p, c) =>
                _responseProvider.Current == null && _startGameResponseProvider.Response.SpinResponse.ReSpinCount == 0
                                                  && _startGameResponseProvider.Response.SpinResponse.CurrentFreeSpins == 0);

            // Needs a second argument with at least one free spin entry and a first argument with
            // as many or more: counts 4 and 3 give true, a second count of 0 gives false, and a
            // null second argument gives false because comparing a null count yields false.
            var isPrecogReFs = new ResponseFuncCondition<SpinResponse>((c, p) => p?.FreeSpins.Count > 0 && c.FreeSpins.Count >= p?.FreeSpins.Count);

            // Differs from isAnyFs only by leaving out the free spins start check.
            var isAnyFsWithoutStart = isFreeSpins.Or(isFsEnd).Or(isPrecogFs).ToWrappedShortCondition(_responseProvider);
            var isAnyFs = isFreeSpins.Or(isFsEnd).Or(isPrecogFs).Or(isFs).ToWrappedShortCondition(_responseProvider);

            var isReSpins = new IsReSpins<SpinResponse>();
            var isReSpinsStart = new IsReSpinsStart<SpinResponse>();
            var isReSpinsEnd = new IsReSpinsEnd<SpinResponse>();
            // Respin mode covers the ending respin as well as the running ones.
            var isRespinMode = isReSpins.Or(isReSpinsEnd).ToResponseCondition();

            var isRegularSpins = new IsRegularSpin<SpinResponse>(isFreeSpins, isRespinMode);

            conditionProvider.RegisterCondition("IsScatter", isScatter);
            conditionProvider.RegisterCondition("IsRegularSpins",
                isRegularSpins.ToWrappedShortCondition(_responseProvider));
            conditionProvider.RegisterCondition("IsBaseGameMode", isRegularSpins.ToResponseCondition());
            conditionProvider.RegisterCondition("IsFreeSpinMode", isFreeSpins);
            conditionProvider.RegisterCondition("IsFreeSpins",
                isFreeSpins.WrapWithProvider(_responseProvider));
            conditionProvider.RegisterCondition("IsFreeSpinsStart", isFs.WrapWithProvider(_responseProvider));
            conditionProvider.RegisterCondition("IsNotFreeSpinsStart", isFs.WrapWithProvider(_responseProvider).GetInverted());
            conditionProvider.RegisterCondition("IsFreeSpinsEnd",
                isFsEnd.WrapWithProvider(_responseProvider));

            conditionProvider.RegisterCondition("IsRespinsMode", isReSpins);
            conditionProvider.RegisterCondition("IsReSpins",
                isReSpins.WrapWithProvider(_responseProvider));
            conditionProvider.RegisterCondition("IsReSpinsEnd",
                isReSpinsEnd.WrapWithProvider(_responseProvider));
            conditionProvider.RegisterCondition("IsReSpinsStart",
                isReSpinsStart.WrapWithProvider(_responseProvider));

            conditionProvider.RegisterCondition("IsInstantWinTriggered", new FuncCondition(() => _spinModel.Current.InstantWin > 0));
            // Returns false while no spin model exists, and true once the boost model has at least
            // one multiplier item.
            conditionProvider.RegisterCondition("IsBoostFeatureTriggered", new FuncCondition(() => _spinModel.Current != null ? !_spinModel.Current.BoostFeatureModel.MultiplierItems.IsNullOrEmpty() : false));

            conditionProvider.RegisterCondition("IsAnyFsWithoutStart", isAnyFsWithoutStart);
            conditionProvider.RegisterCondition("IsAnyFs", isAnyFs);

            // Active on the free spins start, on a response that keeps or raises a positive free
            // spins count, or on the respins start.
            conditionProvider.RegisterCondition("IsPrecogActive", isFs.WrapWithProvider(_responseProvider).Or(isPrecogReFs.WrapWithProvider(_responseProvider).Or(isReSpinsStart.WrapWithProvider(_responseProvider))));
            conditionProvider.RegisterCondition("NoInstantWinTriggered", new FuncCondition(() => _spinModel.Current.InstantWin == 0));

            conditionProvider.RegisterCondition("IsPrecogActive", isFs.WrapWithProvider(_responseProvider).Or(isPrecogReFs.WrapWithProvider(_responseProvider).Or(isReSpinsStart.WrapWithProvider(_responseProvider))));
        }
    }
}

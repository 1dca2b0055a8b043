/*
 * Registers the slot's named conditions with the condition provider, covering scatter,
 * regular-spin, free-spin, respin, wheel and bonus-game checks. Most are generic response
 * conditions, either left unbound or bound to the spin response provider. The free-spin mode
 * checks read the current spin response or, before any spin, the one inside the start-game
 * response. Components look these up by the registered names, for example IsDoubleFreeSpinMode and
 * IsReSpins.
 */
namespace ZALVETIA.Machines.Slot.Slot.Slot451.Conditions
{
    using Core.Conditions;
    using Core.ReelNetAPI;
    using Evtero.Ext;
    using Model;
    using Shared.Slot.EnvironmentComponents.Decorators;
    using Wheel;

    public class Slot451ConditionRegistrar : IConditionRegistrar
    {
        private readonly IResponseProvider<SpinResponse> _responseProvider;

        private readonly IStartGameResponseProvider _startGameResponseProvider;

        private readonly Slot451WheelDataProvider _wheelDataProvider;

        private readonly IResponseProvider<Slot451MaasSpinModel> _spinModel;

        private readonly IResponseProvider<Slot451MaasStartGameModel> _startModel;

        /// <summary>The route the mini game's answer is asked on (its request configuration's).</summary>
        private const string MiniGameRoute = "miniGame";

        /// <summary>
        /// Falls back to the start-game response's spin response while no spin has been received,
        /// so the mode checks can run on a resumed game. If both are null, the mode checks throw
        /// when they read freeSpinModeId.
        /// </summary>
        private SpinResponse Response => _responseProvider.Current ?? (SpinResponse)_startGameResponseProvider.Response.SpinResponse;

        public Slot451ConditionRegistrar(IResponseProvider<SpinResponse> responseProvider, Slot451WheelDataProvider wheelDataProvider, IStartGameResponseProvider startGameResponseProvider,
            IResponseProvider<Slot451MaasSpinModel> spinModel, IResponseProvider<Slot451MaasStartGameModel> startModel)
        {
            _spinModel = spinModel;
            _startModel = startModel;
            _responseProvider = responseProvider;
            _wheelDataProvider = wheelDataProvider;
            _startGameResponseProvider = startGameResponseProvider;
        }

        public void RegisterConditions(IConditionProvider conditionProvider)
        {
            var isScatter = new IsScatter<SpinResponse>().WrapWithProvider(_responseProvider);
            var isFreeSpins = new IsFreeSpins<SpinResponse>();
            var isFreeSpinsStart = new IsFreeSpinsStart<SpinResponse>();
            var isFreeSpinsEnd = new IsFreeSpinsEnd<SpinResponse>();
            var isReSpinsStart = new IsReSpinsStart<SpinResponse>();
            var isReSpins = new IsReSpins<SpinResponse>();
            var isReSpinsEnd = new IsReSpinsEnd<SpinResponse>();
            // Holds during respins or at their end. It is turned back into a response condition so
            // it can be passed to IsRegularSpin together with the free-spin check.
            var isReSpinsOrEnd = isReSpins.Or(isReSpinsEnd).ToResponseCondition();
            var isRegularSpin = new IsRegularSpin<SpinResponse>(isFreeSpins, isReSpinsOrEnd);
            // Holds when the wheel data lists at least one jackpot icon for this spin. A null or
            // empty list counts as not triggered.
            var isWheelTriggered =
                new FuncCondition(() => !_wheelDataProvider.GetJackpotIconsOnSpin().IsNullOrEmpty());

            // The wrapped functions take no arguments and read Response themselves, so they follow
            // the provider's current spin rather than any response handed to the condition.
            IResponseCondition<SpinResponse> isDoubleFreeSpinMode =
                new FuncCondition(IsDoubleFreeSpins).WrapForResponse<SpinResponse>();
            IResponseCondition<SpinResponse> isSingleFreeSpinMode =
                new FuncCondition(IsSingleFreeSpins).WrapForResponse<SpinResponse>();

            // Some checks are registered twice under different names. For example, isFreeSpins is
            // registered unbound as IsFreeSpinMode and bound to the provider as IsFreeSpins, so a
            // caller can either pass a response or use the current one.
            conditionProvider.RegisterCondition("IsScatter", isScatter);
            conditionProvider.RegisterCondition("IsRegularSpins", isRegularSpin.ToWrappedShortCondition(_responseProvider));
            conditionProvider.RegisterCondition("IsBaseGameMode", isRegularSpin.ToResponseCondition());
            conditionProvider.RegisterCondition("IsFreeSpinMode", isFreeSpins);
            conditionProvider.RegisterCondition("IsSingleFreeSpinMode", isSingleFreeSpinMode);
            conditionProvider.RegisterCondition("IsDoubleFreeSpinMode", isDoubleFreeSpinMode);
            conditionProvider.RegisterCondition("IsFreeSpins", isFreeSpins.WrapWithProvider(_responseProvider));
            conditionProvider.RegisterCondition("IsFreeSpinsStart", isFreeSpinsStart.WrapWithProvider(_responseProvider));
            conditionProvider.RegisterCondition("IsFreeSpinsEnd", isFreeSpinsEnd.WrapWithProvider(_responseProvider));
            conditionProvider.RegisterCondition("IsWheelTriggered", isWheelTriggered);
            conditionProvider.RegisterCondition("IsRespinsMode", isReSpins);
            conditionProvider.RegisterCondition("IsReSpinsStart", isReSpinsStart.ToWrappedShortCondition(_responseProvider));
            conditionProvider.RegisterCondition("IsReSpins", isReSpins.WrapWithProvider(_responseProvider));
            conditionProvider.RegisterCondition("IsReSpinsEnd", isReSpinsEnd.WrapWithProvider(_responseProvider));
            // The mini game: the spin's answer leads to its route, or the start resumes on it before any spin.
            conditionProvider.RegisterCondition(Slot451ConditionConstants.IsBonusGame,
                new FuncCondition(() => _spinModel.Current?.NextRoute == MiniGameRoute));
            // Holds only while no spin answer exists, and IsBonusGame needs a non-null spin
            // answer, so the two never hold at the same time.
            conditionProvider.RegisterCondition(Slot451ConditionConstants.IsBonusGameRecovery,
                new FuncCondition(() => _spinModel.Current == null && _startModel.Current?.NextRoute == MiniGameRoute));
        }

        /// <summary>
        /// Mode ids 1, 3, 5 and 6 count as double. Response is evaluated again for each comparison.
        /// </summary>
        private bool IsDoubleFreeSpins()
        {
            return Response.freeSpinModeId == 1 || Response.freeSpinModeId == 5 || Response.freeSpinModeId == 3 || Response.freeSpinModeId == 6;
        }
        /// <summary>
        /// Ids 0, 2 and 4 count as single. Any other id satisfies neither check, so for example 7
        /// is neither single nor double.
        /// </summary>
        private bool IsSingleFreeSpins()
        {
            return Response.freeSpinModeId == 0 || Response.freeSpinModeId == 2 || Response.freeSpinModeId == 4;
        }
    }
}

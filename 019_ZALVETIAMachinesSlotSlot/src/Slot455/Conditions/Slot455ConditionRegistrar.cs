/*
 * Builds free-spin, re-spin, scatter and regular-spin conditions over SpinResponse and registers
 * them by name. Most conditions are registered twice. The constant-named keys take the bare
 * response condition, while the literal keys take a version wrapped with the response provider, so
 * those read the current response themselves. Both bonus keys are fixed to false.
 */
using ZALVETIA.Machines.Core.Conditions;
using ZALVETIA.Machines.Core.ReelNetAPI;

namespace ZALVETIA.Machines.Slot.Slot.Slot455.Conditions
{
    public class Slot455ConditionRegistrar : IConditionRegistrar
    {
        /// <summary>
        /// Supplies the current SpinResponse to every wrapped condition registered below.
        /// </summary>
        private readonly IResponseProvider<SpinResponse> _responseProvider;

        public Slot455ConditionRegistrar(IResponseProvider<SpinResponse> responseProvider)
        {
            _responseProvider = responseProvider;
        }

        public void RegisterConditions(IConditionProvider conditionProvider)
        {
            ICondition scatter = new IsScatter<SpinResponse>().WrapWithProvider(_responseProvider);
            
            IsFreeSpins<SpinResponse> isFreeSpins = new IsFreeSpins<SpinResponse>();

            IsFreeSpinsStart<SpinResponse> isFreeSpinsStart = new IsFreeSpinsStart<SpinResponse>();
            IsFreeSpinsEnd<SpinResponse> isFreeSpinsEnd = new IsFreeSpinsEnd<SpinResponse>();
            IsReSpins<SpinResponse> isReSpins = new IsReSpins<SpinResponse>();
            IsReSpinsEnd<SpinResponse> isReSpinsEnd = new IsReSpinsEnd<SpinResponse>();

            // True when either isReSpins or isReSpinsEnd is true. It is then passed to
            // IsRegularSpin together with isFreeSpins.
            IResponseCondition<SpinResponse> notReSpins = isReSpins.Or(isReSpinsEnd).ToResponseCondition();

            IsRegularSpin<SpinResponse> isRegularSpins = new IsRegularSpin<SpinResponse>(isFreeSpins, notReSpins);
            
            conditionProvider.RegisterCondition("IsScatter", scatter);
            // The same isRegularSpins instance backs both this key and IsBaseGameMode; only the
            // wrapping differs.
            conditionProvider.RegisterCondition("IsRegularSpins", isRegularSpins.ToWrappedShortCondition(_responseProvider));
            
            conditionProvider.RegisterCondition(Slot455ConditionConstants.IsBaseGameMode, isRegularSpins.ToResponseCondition());
            conditionProvider.RegisterCondition(Slot455ConditionConstants.IsFreeSpinMode, isFreeSpins);
            conditionProvider.RegisterCondition("IsFreeSpins",
                isFreeSpins.WrapWithProvider(_responseProvider));
            conditionProvider.RegisterCondition("IsFreeSpinsStart",
                isFreeSpinsStart.WrapWithProvider(_responseProvider));
            conditionProvider.RegisterCondition("IsFreeSpinsEnd",
                isFreeSpinsEnd.WrapWithProvider(_responseProvider));
            
            conditionProvider.RegisterCondition(Slot455ConditionConstants.IsRespinsMode, isReSpins);
            conditionProvider.RegisterCondition("IsReSpins", isReSpins.WrapWithProvider(_responseProvider));
            conditionProvider.RegisterCondition("IsReSpinsEnd", isReSpinsEnd.WrapWithProvider(_responseProvider));
            
            // A FuncCondition with a constant lambda, so both bonus keys always evaluate to false,
            // whatever the response.
            conditionProvider.RegisterCondition("IsBonusGame", new FuncCondition(() => false));
            conditionProvider.RegisterCondition("IsBonusGameRecovery", new FuncCondition(() => false));
        }
    }
}

/*
 * Builds this slot's named conditions from the SpinResponse provider and the Slot417MaasSpinModel
 * provider and registers each under a string key with the condition provider. Generic response
 * conditions are wrapped with the response provider before registration, while the FuncCondition
 * lambdas query the providers themselves every time they are evaluated.
 */
using System.Linq;
using ZALVETIA.Machines.Core.Conditions;
using ZALVETIA.Machines.Core.ReelNetAPI;
using ZALVETIA.Machines.Shared.Slot.Components.Jackpot.Modular.PersonalJackpotModule.Model;
using ZALVETIA.Machines.Slot.Slot.Slot417.Model;

namespace ZALVETIA.Machines.Slot.Slot.Slot417.Conditions
{
    /// <summary>
    /// Класс регистрации условий. Все внешние условия должны быть зарегистрированы здесь.
    /// </summary>
    public class Slot417ConditionRegistrar : IConditionRegistrar
    {
        /// <summary>
        /// The restore conditions treat a null Previous as having no earlier response.
        /// </summary>
        private readonly IResponseProvider<SpinResponse> _responseProvider;
        /// <summary>
        /// Read only by the jackpot condition.
        /// </summary>
        private readonly IResponseProvider<Slot417MaasSpinModel> _maasSpinModel;
        
        public Slot417ConditionRegistrar(IResponseProvider<SpinResponse> responseProvider,
            IResponseProvider<Slot417MaasSpinModel> maasSpinModel)
        {
            _responseProvider = responseProvider;
            _maasSpinModel = maasSpinModel;
        }

        public void RegisterConditions(IConditionProvider conditionProvider)
        {
            var isScatter = new IsScatter<SpinResponse>().WrapWithProvider(_responseProvider);
            
            var isFreeSpins = new IsFreeSpins<SpinResponse>();
            var isFreeSpinsStart = new IsFreeSpinsStart<SpinResponse>();
            var isFreeSpinsEnd = new IsFreeSpinsEnd<SpinResponse>();
            
            // True only with no previous response, an empty FreeSpins list and a positive
            // TotalFreeSpins; for example, Previous null, FreeSpins empty and TotalFreeSpins 10
            // give true. Current must be non-null when this is evaluated.
            var restoreLastFreeSpin = new FuncCondition(() => _responseProvider.Previous == null &&
                                                              _responseProvider.Current.FreeSpins.Count == 0 &&
                                                              _responseProvider.Current.TotalFreeSpins > 0);

            // Receives current and previous directly and is registered without wrapping; a null
            // current yields false, because the null-conditional gives a null value and null > 0
            // is false.
            var reSpinsRecovery = new ResponseFuncCondition<SpinResponse>((c, p) => p == null && c?.ReSpinCount > 0);
            var isReSpins = new IsReSpins<SpinResponse>();
            var isReSpinsStart = new IsReSpinsStart<SpinResponse>();
            var isReSpinsEnd = new IsReSpinsEnd<SpinResponse>();
            // Active respins OR respin end, so the last respin response also counts as part of the
            // respin sequence.
            var isReSpinsEndOrStart = isReSpins.Or(isReSpinsEnd).ToResponseCondition();

            
            // Same shape as the free spin restore check: no previous response, ReSpinCount 0 and
            // TotalReSpins above 0; Current must be non-null.
            var restoreLastReSpin = new FuncCondition(() => _responseProvider.Previous == null && 
                                                            _responseProvider.Current.ReSpinCount == 0 &&
                                                            _responseProvider.Current.TotalReSpins > 0);
            
            // Built from the free spin condition and the respins-or-end condition, both passed
            // unwrapped; it is registered through ToWrappedShortCondition rather than
            // WrapWithProvider.
            var isRegularSpins = new IsRegularSpin<SpinResponse>(isFreeSpins, isReSpinsEndOrStart);

            // True when the current spin model's personal jackpot has at least one reward entry;
            // Current, PersonalJackpot and RewardData must be non-null when evaluated.
            var isAnyJackpotWon = new FuncCondition(() => _maasSpinModel.Current.PersonalJackpot.RewardData.Any());
            
            // IsScatter was wrapped when it was created, so it is registered as it is.
            conditionProvider.RegisterCondition("IsScatter", isScatter);
            conditionProvider.RegisterCondition(Slot417ConditionConstants.IsAnyJackpotWon, isAnyJackpotWon);
            conditionProvider.RegisterCondition("IsRegularSpins", isRegularSpins.ToWrappedShortCondition(_responseProvider));

            conditionProvider.RegisterCondition("IsFreeSpins", isFreeSpins.WrapWithProvider(_responseProvider));
            conditionProvider.RegisterCondition("IsFreeSpinsStart", isFreeSpinsStart.WrapWithProvider(_responseProvider));
            conditionProvider.RegisterCondition("IsFreeSpinsEnd", isFreeSpinsEnd.WrapWithProvider(_responseProvider));
            conditionProvider.RegisterCondition(Slot417ConditionConstants.IsRestoreLastFreeSpin, restoreLastFreeSpin);

            conditionProvider.RegisterCondition("IsReSpinsRecovery", reSpinsRecovery);
            conditionProvider.RegisterCondition("IsReSpins", isReSpins.WrapWithProvider(_responseProvider));
            conditionProvider.RegisterCondition("IsReSpinsStart", isReSpinsStart.WrapWithProvider(_responseProvider));
            conditionProvider.RegisterCondition("IsReSpinsEnd", isReSpinsEnd.WrapWithProvider(_responseProvider));
            
            conditionProvider.RegisterCondition(Slot417ConditionConstants.IsRestoreLastReSpin, restoreLastReSpin);
        }
    }
}

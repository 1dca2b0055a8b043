using ZALVETIA.Machines.Core.Conditions;
using ZALVETIA.Machines.Core.ReelNetAPI;

namespace ZALVETIA.Machines.Slot.Slot.Slot384.Conditions
{
    /// <summary>
    /// Slot384's free spins' conditions, as its free spins' mode provider reads them: the core's
    /// free spins and their end on the game's responses; its fake reels ask for the mode as the game loads, before any
    /// spin is answered, when neither holds. Registered after 424's registrar, whose conditions of the same names these
    /// replace.
    /// </summary>
    public class Slot384ConditionRegistrar : IConditionRegistrar
    {
        private readonly IResponseProvider<SpinResponse> _responseProvider;

        public Slot384ConditionRegistrar(IResponseProvider<SpinResponse> responseProvider)
        {
            _responseProvider = responseProvider;
        }

        public void RegisterConditions(IConditionProvider conditionProvider)
        {
            conditionProvider.RegisterCondition("IsFreeSpins", OnAnsweredSpin(new IsFreeSpins<SpinResponse>()));
            conditionProvider.RegisterCondition("IsFreeSpinsEnd", OnAnsweredSpin(new IsFreeSpinsEnd<SpinResponse>()));
            // A free spin that won more free spins (the re-trigger's popup in place of the start's, as its free spins' module decorates it).
            conditionProvider.RegisterCondition("IsFreeSpinsReTrigger", OnAnsweredSpin(new ResponseFuncCondition<SpinResponse>((current, previous) =>
                current.IsScatter && (previous?.FreeSpins?.Count ?? 0) > 0)));
        }

        private ICondition OnAnsweredSpin(ICondition<SpinResponse, SpinResponse> condition)
        {
            return new FuncCondition(() => _responseProvider.Current != null
                && condition.IsSatisfied(_responseProvider.Current, _responseProvider.Previous));
        }
    }
}

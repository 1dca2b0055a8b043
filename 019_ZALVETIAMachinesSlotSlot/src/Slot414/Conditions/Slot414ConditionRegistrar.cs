using ZALVETIA.Machines.Core.Conditions;
using ZALVETIA.Machines.Core.ReelNetAPI;
using ZALVETIA.Machines.Shared.Slot.EnvironmentComponents.Decorators;
using ZALVETIA.Machines.Slot.Slot.Slot367.Conditions;
using ZALVETIA.Machines.Slot.Slot.Slot367.Features.Enums;
using ZALVETIA.Machines.Slot.Slot.Slot367.Model;

namespace ZALVETIA.Machines.Slot.Slot.Slot414.Conditions
{
    /// <summary>
    /// The machine's named conditions (their readers: the slot's params, workers, footers, flows and
    /// processors). A spin's reels go to the base game's engine, the free spins' or the re-spins' cells (those of the
    /// extended grid in re-spins begun by a free spin, as the re-spins' recovery tells the grids apart); the re-spins'
    /// mode tells which lions play.
    /// </summary>
    public class Slot414ConditionRegistrar : IConditionRegistrar
    {
        private readonly IResponseProvider<SpinResponse> _responseProvider;
        private readonly IResponseProvider<Slot367MaasSpinModel> _spinModelProvider;
        private readonly IStartGameResponseProvider _startGameResponseProvider;
        private readonly IResponseProvider<Slot367MaasStartGameModel> _startGameModelProvider;

        public Slot414ConditionRegistrar(IResponseProvider<SpinResponse> responseProvider,
            IResponseProvider<Slot367MaasSpinModel> spinModelProvider, IStartGameResponseProvider startGameResponseProvider,
            IResponseProvider<Slot367MaasStartGameModel> startGameModelProvider)
        {
            _responseProvider = responseProvider;
            _spinModelProvider = spinModelProvider;
            _startGameResponseProvider = startGameResponseProvider;
            _startGameModelProvider = startGameModelProvider;
        }

        public void RegisterConditions(IConditionProvider conditionProvider)
        {
            // A re-spin is a spin after one that left re-spins (the start's answer where no spin came before it).
            var isReSpin = new ResponseFuncCondition<SpinResponse>((current, previous) => (previous ?? current).ReSpinCount > 0);
            // A free spin likewise (as the core's free spins' condition, with no free spins where an answer tells none).
            var isFreeSpin = new ResponseFuncCondition<SpinResponse>((current, previous) => ((previous ?? current).FreeSpins?.Count ?? 0) > 0);
            var inFreeSpins = new ResponseFuncCondition<SpinResponse>((current, _) => current.TotalFreeSpins > 0);

            conditionProvider.RegisterCondition("IsBaseGameMode", isFreeSpin.Or(isReSpin).GetInverted().ToResponseCondition());
            conditionProvider.RegisterCondition("IsFreeSpinsMode", isFreeSpin.And(isReSpin.GetInverted()).ToResponseCondition());
            conditionProvider.RegisterCondition("IsRegularReSpinsMode", isReSpin.And(inFreeSpins.GetInverted()).ToResponseCondition());
            conditionProvider.RegisterCondition("IsExtendedReSpinsMode", isReSpin.And(inFreeSpins).ToResponseCondition());

            conditionProvider.RegisterCondition("IsReSpins", new IsReSpins<SpinResponse>());
            conditionProvider.RegisterCondition("IsReSpinsRecovery", new ResponseFuncCondition<SpinResponse>((current, previous) =>
                previous == null && _startGameResponseProvider.Response?.SpinResponse?.ReSpinCount > 0));

            conditionProvider.RegisterCondition("IsReSpinsStart", new IsReSpinsStart<SpinResponse>().WrapWithProvider(_responseProvider));
            conditionProvider.RegisterCondition("IsFreeSpinsEnd", new IsFreeSpinsEnd<SpinResponse>().WrapWithProvider(_responseProvider));
            // A free spin that won more free spins (its start popup's re-trigger).
            conditionProvider.RegisterCondition("IsFreeSpinsReTrigger", new ResponseFuncCondition<SpinResponse>((current, previous) =>
                current.IsScatter && (previous?.FreeSpins?.Count ?? 0) > 0).WrapWithProvider(_responseProvider));
            // The "Func" forms read the last answer when asked, and hold nothing before the first spin.
            conditionProvider.RegisterCondition("IsReSpinsFunc", new FuncCondition(() => _responseProvider.Current?.ReSpinCount > 0
                || (_responseProvider.Previous?.ReSpinCount > 0)));
            conditionProvider.RegisterCondition("IsReSpinsStartFunc", new FuncCondition(() => _responseProvider.Current != null
                && new IsReSpinsStart<SpinResponse>().IsSatisfied(_responseProvider.Current, _responseProvider.Previous)));
            conditionProvider.RegisterCondition("IsFreeSpinsStartFunc", new FuncCondition(() => _responseProvider.Current != null
                && new IsFreeSpinsStart<SpinResponse>().IsSatisfied(_responseProvider.Current, _responseProvider.Previous)));

            // The re-spin that upgraded one lion's re-spins to both lions' (the answer before it, or the start's, one lion's): the
            // pots fill the other lion's pot and the upgrade worker shows the other side's prizes.
            conditionProvider.RegisterCondition(Slot367ConditionConstants.IsRespinUpgrade, new FuncCondition(() =>
                _spinModelProvider.Current?.RespinMode == Slot367RespinMode.BothLions && (_spinModelProvider.Previous?.RespinMode
                    ?? _startGameModelProvider.Current?.RespinMode) is Slot367RespinMode.LeftLion or Slot367RespinMode.RightLion));
            conditionProvider.RegisterCondition(Slot367ConditionConstants.IsLeftRespinMode, new FuncCondition<Slot367RespinMode>(mode =>
                mode is Slot367RespinMode.LeftLion or Slot367RespinMode.BothLions));
            conditionProvider.RegisterCondition(Slot367ConditionConstants.IsRightRespinMode, new FuncCondition<Slot367RespinMode>(mode =>
                mode is Slot367RespinMode.RightLion or Slot367RespinMode.BothLions));
        }
    }
}

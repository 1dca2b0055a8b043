using ZALVETIA.Machines.Core.Conditions;
using ZALVETIA.Machines.Core.ReelNetAPI;
using ZALVETIA.Machines.Slot.Slot.Slot409.Model;

namespace ZALVETIA.Machines.Slot.Slot.Slot390.Conditions
{
    /// <summary>
    /// The conditions of 390's family that 409's registrar does not give, as 430's state machine behaviour reads them:
    /// the game's start before any spin, the re-spins (their answers'), the re-spins resumed (the start's answer, with
    /// re-spins left), and the mini game, the next route the last answer names (the spin's, else the start's: "miniGame",
    /// the MAAS machines' mini game route, as 451's).
    /// </summary>
    public class Slot390ConditionRegistrar : IConditionRegistrar
    {
        private const string MiniGameRoute = "miniGame";
        private readonly IResponseProvider<Slot409MaasSpinModel> _spinModel;
        private readonly IResponseProvider<Slot409MaasStartGameModel> _startModel;

        public Slot390ConditionRegistrar(IResponseProvider<Slot409MaasSpinModel> spinModel, IResponseProvider<Slot409MaasStartGameModel> startModel)
        {
            _spinModel = spinModel;
            _startModel = startModel;
        }

        public void RegisterConditions(IConditionProvider conditionProvider)
        {
            conditionProvider.RegisterCondition("OnStartCondition", new FuncCondition(() => _spinModel.Current == null && _startModel.Current != null));
            conditionProvider.RegisterCondition("IsReSpins", new IsReSpins<SpinResponse>());
            conditionProvider.RegisterCondition("IsReSpinsRecovery",
                new ResponseFuncCondition<SpinResponse>((current, previous) => previous == null && current.ReSpinCount > 0));
            conditionProvider.RegisterCondition(Slot390Constants.IsMiniGame,
                new FuncCondition(() => (_spinModel.Current?.NextRoute ?? _startModel.Current?.NextRoute) == MiniGameRoute));
        }
    }
}

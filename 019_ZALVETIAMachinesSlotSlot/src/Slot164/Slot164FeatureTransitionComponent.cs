using Evtero.Ext;
using Evtero.Scene.V2;
using ReelsEngine.V2ToV3Migration;
using ReelsEngine.BaseGame.ReelNetAPI;
using ZALVETIA.Machines.Slot.Components;

namespace ZALVETIA.Machines.Slot.Slot.Slot164
{
    /// <summary>
    /// Machine 164's passage between its regular game and its free spins: the scene's transition (its "feature_transition"
    /// control) shows the regular slot, or the free spins' slots in play, as many as the shared storage's active engines
    /// (states "regular" and "free_spins_2" to "free_spins_4"; the control's and states' names are invented), when the game
    /// opens, as the free spins start and as they end (after the slots' switch has chosen the engines).
    /// </summary>
    internal class Slot164FeatureTransitionComponent : SlotComponent
    {
        private const string TransitionId = "feature_transition";
        private const string RegularState = "regular";
        private const string FreeSpinsStatePattern = "free_spins_{0}";
        private const int RegularEngineIndex = 0;

        private readonly Slot164SharedDataStorage _sharedDataStorage;
        private SceneObject _transition;

        public Slot164FeatureTransitionComponent(Slot164SharedDataStorage sharedDataStorage)
        {
            _sharedDataStorage = sharedDataStorage;
        }

        public override void Initialize()
        {
            base.Initialize();
            _transition = MachineEnvironment.SlotScene.FindById<SceneObject>(TransitionId);
            GameStateMachine.InitGame.ParamedEntered += OnGameStart;
            MachineEnvironment.SlotState.StartFreeSpins += OnFreeSpinsChanged;
            MachineEnvironment.SlotState.StopFreeSpins += OnFreeSpinsChanged;
        }

        public override void Unsubscribe()
        {
            if (GameStateMachine != null)
            {
                GameStateMachine.InitGame.ParamedEntered -= OnGameStart;
            }

            if (MachineEnvironment.SlotState != null)
            {
                MachineEnvironment.SlotState.StartFreeSpins -= OnFreeSpinsChanged;
                MachineEnvironment.SlotState.StopFreeSpins -= OnFreeSpinsChanged;
            }

            base.Unsubscribe();
        }

        private void OnGameStart(SpinResponse current, SpinResponse previous) => ShowSlots();

        private void OnFreeSpinsChanged(SpinResponse current) => ShowSlots();

        private void ShowSlots()
        {
            var activeEngines = _sharedDataStorage.ActiveEngines;
            _transition.PostStateMachineEvent(activeEngines.Contains(RegularEngineIndex)
                ? RegularState
                : string.Format(FreeSpinsStatePattern, activeEngines.Count));
        }
    }
}

using Evtero.Components;
using Evtero.Ext;
using ReelsEngine.V2ToV3Migration;
using ZALVETIA.Machines.Slot.Components;

namespace ZALVETIA.Machines.Slot.Slot.Slot144.FreeSpinsIntro
{
    /// <summary>
    /// Machine 144's logo (the slot scene's node of that id) through the free spins' intro: its "fs" state as free spins
    /// begin (or the slot opens in them), its "default" state as they end (the states' names invented).
    /// </summary>
    internal class Slot144LogoComponent : SlotComponent
    {
        private readonly string _logoId;
        private GameComponent _logo;

        public Slot144LogoComponent(string logoId)
        {
            _logoId = logoId;
        }

        public override void OnGameSceneLoaded(GameComponent scene)
        {
            base.OnGameSceneLoaded(scene);
            _logo = scene.BfSearch(_logoId);
        }

        public override void Subscribe()
        {
            base.Subscribe();
            GameStateMachine.BeginFreeSpins.Entered += ShowFreeSpins;
            GameStateMachine.FreeSpinRecovery.Entered += ShowFreeSpins;
            GameStateMachine.EndOfFreeSpins.Entered += ShowDefault;
        }

        public override void Unsubscribe()
        {
            if (GameStateMachine != null)
            {
                GameStateMachine.BeginFreeSpins.Entered -= ShowFreeSpins;
                GameStateMachine.FreeSpinRecovery.Entered -= ShowFreeSpins;
                GameStateMachine.EndOfFreeSpins.Entered -= ShowDefault;
            }

            base.Unsubscribe();
        }

        private void ShowFreeSpins()
        {
            _logo?.PostStateMachineEvent("fs");
        }

        private void ShowDefault()
        {
            _logo?.PostStateMachineEvent("default");
        }
    }
}

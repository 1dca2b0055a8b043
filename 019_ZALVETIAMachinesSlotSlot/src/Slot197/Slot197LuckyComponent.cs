/*
 * Shows a lucky animation at random when a request starts. It shows only if the current response
 * has a won wheel feature and the previous response had no respins pending. The chance is a
 * percentage passed to the constructor.
 */
using System;
using System.Linq;
using ZALVETIA.Machines.Slot.Components;
using Evtero.Components;
using Evtero.Ext;
using ReelsEngine.BaseGame;
using ReelsEngine.BaseGame.GameStateMachine.States;
using ReelsEngine.BaseGame.ReelNetAPI;
using ReelsEngine.V2ToV3Migration;

namespace ZALVETIA.Machines.Slot.Slot.Slot197
{
    internal class Slot197LuckyComponent : SlotComponent
    {
        private readonly int _chance;
        private readonly string _luckyId;

        private readonly Random _random = new Random();
        
        public Slot197LuckyComponent(int chance, string luckyId = "lucky")
        {
            _luckyId = luckyId;
            _chance = chance;
        }

        public override void Subscribe()
        {
            base.Subscribe();
            
            GameStateMachine.MakeRequest.ParamedEntered += OnMakeRequest;
        }

        public override void Unsubscribe()
        {
            if (GameStateMachine != null)
                GameStateMachine.MakeRequest.ParamedEntered -= OnMakeRequest;
                
            base.Unsubscribe();
        }

        private void OnMakeRequest(SpinResponse current, SpinResponse previous)
        {
            // The draw is 0 to 99, so a chance of 30 passes for draws 0 to 29, which is 30 times
            // in 100. A chance of 0 never passes, and 100 or more always passes the draw.
            var luckyId = _random.Next(0, 100);
            
            if (_chance > luckyId && GetConditionsMet(current, previous))
                ShowLuckyAnimation();
        }

        private bool GetConditionsMet(SpinResponse current, SpinResponse previous)
        {
            return current.GetWheelFeature().Any(x => x.Won) && previous.ReSpinCount == 0;
        }

        private void ShowLuckyAnimation()
        {
            MachineEnvironment.SlotScene.FindById<GameComponent>(_luckyId).PostStateMachineEvent("show");
        }
    }
}

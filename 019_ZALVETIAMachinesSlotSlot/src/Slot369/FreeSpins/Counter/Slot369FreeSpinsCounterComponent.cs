using System;
using Evtero.Scene.V3;
using ReelsEngine.V2ToV3Migration;
using ZALVETIA.Machines.Slot.Components;
using ZALVETIA.Machines.Slot.Scene;
using SpinResponse = ReelsEngine.BaseGame.ReelNetAPI.SpinResponse;

namespace ZALVETIA.Machines.Slot.Slot.Slot369.FreeSpins.Counter
{
    /// <summary>
    /// The free spins' counter in the slot scene: each free spin's answer shows the spins played of the total (its node
    /// id invented); a scene without it shows nothing.
    /// </summary>
    public class Slot369FreeSpinsCounterComponent : SlotComponent
    {
        private readonly Lazy<BitmapTextNode> _counterText;

        public Slot369FreeSpinsCounterComponent(ISlotSceneProvider sceneProvider)
        {
            _counterText = new Lazy<BitmapTextNode>(() => sceneProvider.SlotScene.FindById<BitmapTextNode>("free_spins_counter_txt"));
        }

        public override void Initialize()
        {
            base.Initialize();
            GameStateMachine.MakeRequest.ParamedEntered += OnResponse;
        }

        public override void Unsubscribe()
        {
            if (GameStateMachine != null)
            {
                GameStateMachine.MakeRequest.ParamedEntered -= OnResponse;
            }

            base.Unsubscribe();
        }

        private void OnResponse(SpinResponse current, SpinResponse previous)
        {
            if (current == null || current.TotalFreeSpins <= 0 || _counterText.Value == null)
            {
                return;
            }

            _counterText.Value.TextRenderer.Text = $"{current.TotalFreeSpins - current.CurrentFreeSpins}/{current.TotalFreeSpins}";
        }
    }
}

/*
 * Forwards each panel call to a progress UI control of type T that is created on first use. The
 * control is built by reflection from the scene node with id "spin_progress" and the frame pulse,
 * so T needs a public constructor taking those two arguments. The scene lookup happens when the
 * first panel method runs, not at construction.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using ZALVETIA.Machines.Slot.Scene;
using Evtero;
using ReelsEngine.V2ToV3Migration;

namespace ZALVETIA.Machines.Slot.Slot.Slot376.Features.WildProgressByBet
{
    public class Slot376SpinProgressPanelController<T> : ISlot376SpinProgressPanelController where T : ISlot376SpinProgressUiControl
    {
        private readonly Lazy<T> _progress;

        public Slot376SpinProgressPanelController(ISlotSceneProvider sceneProvider, IFramePulse framePulse)
        {            
            _progress = new(() => (T) Activator.CreateInstance(typeof(T), sceneProvider.SlotScene.FindById<Evtero.Scene.V3.ControlNode>("spin_progress"), framePulse));
        }

        public Task UpdateProgressAsync(int progress, bool isBetChanged, CancellationToken token)
        {
            return _progress.Value.UpdateProgressAsync(progress, isBetChanged, token);
        }

        public void SetEnabled(bool isEnabled)
        {
            _progress.Value.SetEnabled(isEnabled);
        }

        public Task ChangeProgressBarSize(int size, CancellationToken token)
        {
            return _progress.Value.ChangeProgressBarSize(size, token);
        }

        public void ResetProgressSize()
        {
            _progress.Value.ResetProgressSize();
        }
	
	public void HideProgressBar()
	{
	    _progress.Value.HideProgressBar();
	}
    }
}

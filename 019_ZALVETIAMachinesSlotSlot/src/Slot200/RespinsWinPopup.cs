/*
 * Popup that shows a total win: PostInitialize sets the amount and posts the "win" state event.
 * Close completes ShowCompletionSource with false, so code awaiting its task resumes once the
 * popup closes.
 */
using System.Threading.Tasks;
using ZALVETIA.Machines.Shared.Slot.Components.PopupsComponents.InnerJackpot;
using Evtero.Ext;
using Evtero.Scene.V3;

namespace ZALVETIA.Machines.Slot.Slot.Slot200
{
    internal class RespinsWinPopup : InnerJackpotPopupV3
    {
        public TaskCompletionSource<bool> ShowCompletionSource { get; }

        public RespinsWinPopup(ContainerNode node) : base(node)
        {
            ShowCompletionSource = new TaskCompletionSource<bool>();
        }

        public void PostInitialize(long totalWin)
        {
            SetWin(totalWin);
            _sceneObject.PostStateMachineEvent("win");
        }

        public override void Close()
        {
            base.Close();
            // TrySetResult leaves the task unchanged if Close runs a second time.
            ShowCompletionSource.TrySetResult(false);
        }
    }
}

using System;
using System.Threading;
using System.Threading.Tasks;
using Evtero.Ext;
using Evtero.Scene.V3;
using ReelsEngine.V2ToV3Migration;
using ZALVETIA.Machines.Slot.Scene;
using ZALVETIA.Machines.Slot.Slot.Slot369.Config;

namespace ZALVETIA.Machines.Slot.Slot.Slot369.Wheel
{
    /// <summary>
    /// The wheel's node in the slot scene, played by its state machine's events: shown, spun to a sector, a sector's win
    /// shown, hidden (event names invented). A scene without the node plays nothing.
    /// </summary>
    public class Slot369WheelControllerFacade
    {
        private readonly Lazy<ControlNode> _wheelNode;

        public Slot369WheelControllerFacade(ISlotSceneProvider sceneProvider, Slot369WheelConfig wheelConfig)
        {
            _wheelNode = new Lazy<ControlNode>(() => sceneProvider.SlotScene.FindById<ControlNode>(wheelConfig.WheelNodeId));
        }

        public Task ShowAsync(CancellationToken token) => PostAsync("show", token);

        public Task SpinToAsync(int sectorIndex, CancellationToken token) => PostAsync($"spin_{sectorIndex}", token);

        public Task ShowSectorWinAsync(string sectorType, CancellationToken token) => PostAsync($"win_{sectorType.ToLowerInvariant()}", token);

        public Task HideAsync(CancellationToken token) => PostAsync("hide", token);

        private Task PostAsync(string eventId, CancellationToken token)
        {
            var node = _wheelNode.Value;
            return node == null || node.IsDisposed ? Task.CompletedTask : node.PostStateMachineEventAsync(eventId, token);
        }
    }
}

/*
 * Plays per-reel prize animations on scene objects found by the "prize_animations_{0}" pattern.
 * Initialize must run before ShowAnimationAsync, because until then the list holds five null
 * slots. Each call posts the prize state, waits for it to finish and then returns the object to
 * "default".
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Evtero.Ext;
using Evtero.Scene.V2;

namespace ZALVETIA.Machines.Slot.Slot.Slot197.WheelFeature
{
    internal class Slot197PrizeAnimationController
    {
        private readonly SceneObject _scene;
        private readonly CancellationTokenSource _cts;
        private IList<SceneObject> _animObjects = new SceneObject[5];

        public Slot197PrizeAnimationController(SceneObject scene, CancellationTokenSource cts)
        {
            _scene = scene;
            _cts = cts;
        }

        public void Initialize()
        {
            _animObjects = _scene.FindAllByPattern("prize_animations_{0}", 0).ToArray();
        }

        public async Task ShowAnimationAsync(int reel, string state, string value)
        {
            if (state == "freespins")
            {
                // The count text is written even when cancellation has been requested, so the
                // label is current even though no animation plays.
                _animObjects[reel].FindById<BitmapTextSceneObject>("freespins_count").TextRenderer.Text = value;
            }

            // A cancelled shared token stops the call before any state is posted.
            if (_cts.IsCancellationRequested)
            {
                return;
            }
            await _animObjects[reel].PostStateMachineEventAsync(state);
            _animObjects[reel].PostStateMachineEvent("default");
        }
    }
}

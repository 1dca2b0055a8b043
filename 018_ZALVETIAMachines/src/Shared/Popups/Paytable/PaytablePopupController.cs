using System;
using System.Threading;
using System.Threading.Tasks;
using Evtero.Components;
using ReelsEngine.V2ToV3Migration;
using ZALVETIA.Machines.Slot.SlotCommon;

namespace ZALVETIA.Machines.Shared.Popups.Paytable
{
    /// <summary>
    /// The machine's paytable shown once: its scene of the machine's package (of the slot's scene version) over the
    /// game until its back-to-game button is pressed or the slot is left. A machine registers its own in its place.
    /// </summary>
    public class PaytablePopupController : IDisposable
    {
        /// <summary>The paytable's scene and its button back to the game, as the older video slot names them.</summary>
        public const string ScenePath = "slot/paytable/scene.object";
        public const string CloseButtonName = "backtogame.button";

        private GameComponent _gameScene;
        private GameComponent _popup;

        public virtual async Task ShowAsync(LoadContext context, CancellationToken token)
        {
            _gameScene = context.GameScene;
            _popup = Utils.Load(context.ResourceFactory, ScenePath, context.SlotParams.SceneVersion);
            _popup.Initialize();
            var closed = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
            _popup.BfSearch<GameComponent>(CloseButtonName)?.SubscribeOnClicked(() => closed.TrySetResult(true));
            OnLoaded(context, _popup);
            _gameScene.AddChild(_popup);
            using (token.Register(() => closed.TrySetResult(false)))
            {
                await closed.Task;
            }
        }

        /// <summary>The popup's scene is loaded, before it is shown.</summary>
        protected virtual void OnLoaded(LoadContext context, GameComponent popup)
        {
        }

        public void Dispose()
        {
            if (_popup == null)
                return;
            _gameScene?.RemoveChild(_popup, ComponentRemoveMode.Remove);
            _popup.Dispose();
            _popup = null;
        }
    }
}

using System;
using System.Threading.Tasks;
using Evtero.Components;
using Evtero.Scene.V2ToV3Migration;
using ReelsEngine.V2ToV3Migration;
using XLog;
using ZALVETIA.Machines.Slot.Components;

namespace ZALVETIA.Machines.Slot.SlotCommon
{
    /// <summary>
    /// The slot's start popup: once the slot has started, the popup's scene (its path in the machine's package, of the
    /// slot's scene version) is put over the game scene, played through its animation state and taken away.
    /// </summary>
    public class StartSlotPopupComponent : SlotComponent
    {
        private static readonly Logger Log = LogManager.Default.GetLogger(nameof(StartSlotPopupComponent));

        private readonly string _animStateName;
        private readonly string _scenePath;
        private GameComponent _gameScene;
        private GameComponent _popup;

        /// <summary>A module that registers it bare (222's) gets 213's state and scene, the machine it is built on.</summary>
        public StartSlotPopupComponent(string animStateName = "anim", string scenePath = "slot/popups/start-slot/scene.object")
        {
            _animStateName = animStateName;
            _scenePath = scenePath;
        }

        public override void Load(LoadContext context)
        {
            base.Load(context);
            _gameScene = context.GameScene;
        }

        public override void Initialize()
        {
            base.Initialize();
            if (IsShown())
                PlayAsync();
        }

        /// <summary>Whether the popup is shown (always, unless a machine's start popup says otherwise).</summary>
        protected virtual bool IsShown() => true;

        public override void Unload(LoadContext context)
        {
            Release();
            _gameScene = null;
            base.Unload(context);
        }

        private async void PlayAsync()
        {
            try
            {
                _popup = ZALVETIA.Machines.Shared.Utils.Load(LoadContext.ResourceFactory, _scenePath, LoadContext.SlotParams.SceneVersion);
                _popup.Initialize();
                _gameScene.AddChild(_popup);
                await _popup.PostStateMachineEventAsync(_animStateName);
            }
            catch (Exception exception)
            {
                Log.Error("The start popup failed", exception);
            }
            finally
            {
                Release();
            }
        }

        private void Release()
        {
            if (_popup == null)
            {
                return;
            }
            _gameScene?.RemoveChild(_popup, ComponentRemoveMode.Remove);
            _popup.Dispose();
            _popup = null;
        }
    }
}

using System;
using System.Threading.Tasks;
using ContentSystem.Scenes;
using Evtero.Components;
using ReelsEngine.V2ToV3Migration;
using ZALVETIA.Machines.Slot.EnvironmentComponents;
using ZALVETIA.Machines.Slot.Factory;

namespace ZALVETIA.Machines.Slot.Components.PopupsComponents.InfoPopup.V2
{
    /// <summary>
    /// A machine's information popup: its scene from the machine's package, shown over the game scene until a
    /// choice completes it (its ok button accepts; a machine's popup adds its other choices), then taken away.
    /// </summary>
    public class InfoPopup : ISlotPopup, IPostConstructable, IDisposable
    {
        /// <summary>The button that accepts the popup.</summary>
        public const string OkButtonId = "ok_button";

        protected readonly MachineEnvironment _machineEnvironment;
        private readonly string _scenePath;
        private readonly SceneVersion _sceneVersion;
        private GameComponent _okButton;

        public InfoPopup(MachineEnvironment machineEnvironment, string scenePath, SceneVersion sceneVersion)
        {
            _machineEnvironment = machineEnvironment;
            _scenePath = scenePath;
            _sceneVersion = sceneVersion;
        }

        public GameComponent SceneObject { get; private set; }

        /// <summary>The OK button, under the name of the popup's way back (164's map popup hides it while it animates).</summary>
        protected GameComponent _backButton => _okButton;

        public TaskCompletionSource<bool> ShowCompletionSource { get; } = new TaskCompletionSource<bool>();

        public virtual void PostConstruction()
        {
            SceneObject = ZALVETIA.Machines.Shared.Utils.Load(_machineEnvironment.ResourceFactory, _scenePath, _sceneVersion);
            _okButton = SceneObject.FindById<GameComponent>(OkButtonId);
            _okButton?.SubscribeOnClicked(OnOkClicked);
        }

        /// <summary>Shows the popup until a choice completes it; true when it was accepted.</summary>
        public async Task<bool> ShowAsync()
        {
            _machineEnvironment.GameScene.AddChild(SceneObject);
            try
            {
                return await ShowCompletionSource.Task;
            }
            finally
            {
                _machineEnvironment.GameScene.RemoveChild(SceneObject);
            }
        }

        private void OnOkClicked()
        {
            ShowCompletionSource.TrySetResult(true);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                _okButton?.UnsubscribeOnClicked(OnOkClicked);
            }
        }
    }
}

/*
 * Shows the domino congratulation popup and completes its show task with false when the popup
 * enters its hide state or when the machine's cancellation token fires.
 */
namespace ZALVETIA.Machines.Slot.Slot.Slot164.DominoFeature
{
    using System.Threading;
    using Components.PopupsComponents;
    using EnvironmentComponents;
    using Machines;
    using Slots.Common.Machines;
    using Evtero;
    using Evtero.Ext;
    using ReelsEngine.V2ToV3Migration;
    using Shared;

    internal class DominoCongratPopup : BaseSlotPopup
    {
        protected const string ScenePath = "slot/popups/congrats/scene.object";
        
        protected CancellationTokenRegistration _ctsRegistration;
        private readonly CancellationTokenSource _cancellationTokenSource;
        
        public DominoCongratPopup(MachineEnvironment machineEnvironment, Game game, IResourceFactory resourceFactory) 
            : base(game, resourceFactory, ScenePath, machineEnvironment.SlotParams.SceneVersion)
        {
            _cancellationTokenSource = machineEnvironment.CancellationTokenSource;
        }

        /// <summary>
        /// The cancellation callback is registered first, so a cancel at any point after this also
        /// completes the show task.
        /// </summary>
        public void Init()
        {
            _ctsRegistration = _cancellationTokenSource.Token.Register(() =>
            {
                ShowCompletionSource?.TrySetResult(false);
            });
            
            SceneObject.Initialize();
            // Completion is tied to the end of the hide state's enter action, not to the show
            // event posted below.
            SceneObject.GetStateMachine().FindStateById<Evtero.Fsm.AbstractState>("hide").EnterAction.Done += () =>
            {
                ShowCompletionSource.TrySetResult(false);
            };
            Utils.CenterSceneFullPosition(SceneObject);
            SceneObject.PostStateMachineEvent("show");
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Releases the cancellation callback so it no longer runs after the popup is gone.
                _ctsRegistration.Dispose();
            }
            
            base.Dispose(disposing);
        }
    }
}

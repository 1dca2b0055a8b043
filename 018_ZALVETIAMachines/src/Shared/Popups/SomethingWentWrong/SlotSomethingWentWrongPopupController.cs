using System.Threading.Tasks;
using ContentSystem.Scenes;
using Evtero;
using Slots.Common.Controllers;
using ZALVETIA.Machines.Slot.Components.PopupsComponents.InfoPopup.V2;
using ZALVETIA.Machines.Slot.EnvironmentComponents;

namespace ZALVETIA.Machines.Shared.Popups.SomethingWentWrong
{
    /// <summary>
    /// Tells the player the game went wrong (an answer the machine could not play): the machine's info popup on
    /// its scene <see cref="ScenePath"/> (an invented path), done when the player presses its ok button.
    /// </summary>
    public class SlotSomethingWentWrongPopupController : ControllerWithResultBase<Unit>
    {
        public const string ScenePath = "popups/something_went_wrong";

        private readonly MachineEnvironment _machineEnvironment;
        private InfoPopup _popup;

        public SlotSomethingWentWrongPopupController(MachineEnvironment machineEnvironment)
        {
            _machineEnvironment = machineEnvironment;
        }

        protected override Task OnInitializeAsync()
        {
            _popup = new InfoPopup(_machineEnvironment, ScenePath, SceneVersion.V2);
            _popup.PostConstruction();
            return Task.CompletedTask;
        }

        protected override async void OnStart()
        {
            await _popup.ShowAsync();
            Complete(Unit.Nothing);
        }

        protected override void OnStop()
        {
            _popup?.ShowCompletionSource.TrySetResult(false);
        }

        protected override void OnDispose()
        {
            _popup?.Dispose();
        }
    }
}

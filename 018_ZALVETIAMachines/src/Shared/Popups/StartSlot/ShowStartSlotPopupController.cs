using System.Threading;
using System.Threading.Tasks;
using Slots.Common.Machines;
using Slots.Common.StagesBase;
using ZALVETIA.Common.UI.UserInterface.Popups.StartSlot.V2;
using ZALVETIA.Machines.Core.ReelNetAPI;

namespace ZALVETIA.Machines.Shared.Popups.StartSlot
{
    /// <summary>
    /// The start popup of a slot (the machines' modules register a form of it and its validator):
    /// as the slot starts, where the machine registers a validator and it holds, the popup's scene plays its start animation over the slot and
    /// closes when it is done (or, where it may close, on back).
    /// </summary>
    public class ShowStartSlotPopupController : IStartSlotController
    {
        private readonly IStageHolder _stageHolder;
        private readonly IStartSlotPopupValidator _validator;
        private readonly IResponseProvider<SpinResponse> _responseProvider;

        public ShowStartSlotPopupController(IStageHolder stageHolder, IStartSlotPopupValidator validator,
            IResponseProvider<SpinResponse> responseProvider)
        {
            _stageHolder = stageHolder;
            _validator = validator;
            _responseProvider = responseProvider;
        }

        /// <summary>The machine's resources the popup's scene is read from (handed on by the slot's start).</summary>
        public IResourceFactory ResourceFactory { get; set; }

        /// <summary>The popup's scene (invented: no file names it).</summary>
        protected virtual string ScenePath => "slot/popups/start_slot/scene.object";

        /// <summary>The scene's start animation's state (invented: no file names it).</summary>
        protected virtual string AnimationName => "start";

        protected virtual bool IsPossibleClose => true;

        public async Task StartAsync(CancellationToken token)
        {
            if (ResourceFactory == null || _validator?.IsValid() != true)
                return;

            using (var popup = new StartSlotPopup(ResourceFactory, ScenePath))
            {
                popup.Initialize();
                popup.Init(_responseProvider.Current, AnimationName, IsPossibleClose);
                await ShowAsync(popup, token);
            }
        }

        /// <summary>Shows the popup over the slot until it closes (its start animation's end, or back where it may close).</summary>
        protected virtual Task ShowAsync(StartSlotPopup popup, CancellationToken token) =>
            _stageHolder.CurrentStage.Screen.ShowModal(popup, token);
    }
}

namespace ZALVETIA.Machines.Slot.Slot.Slot158.ProgressPanel
{
    using System.Threading.Tasks;

    using ZALVETIA.Machines.Slot.ScatterGameSelector;

    /// <summary>The progress bonus's popup (the rest of Slot158ProgressBonus).</summary>
    internal partial class Slot158ProgressBonus
    {
        /// <summary>The popup's scene and its picks' buttons (invented: no file names them).</summary>
        private const string PopupScenePath = "slot/popups/progressive/scene.object";
        private const string PopupButtonNamePattern = "button{0}";
        private const int PopupButtonCount = 3;

        /// <summary>
        /// The progress popup of the mini game, its picks sent to the server as the scatter request; its start button
        /// is the mini game's back button (as the last stop named it).
        /// </summary>
        private Task<Slot158ProgressivePopup> CreatePopupAsync(int miniGameId)
        {
            var popup = new Slot158ProgressivePopup(MinigameRequestor.SendScatterRequestAsync, ResourceFactory,
                new ScatterPopupConfigurationDto
                {
                    ScenePath = PopupScenePath,
                    ButtonCount = PopupButtonCount,
                    ButtonNamePattern = PopupButtonNamePattern,
                    StartButtonNamePattern = _customBackButtonName,
                },
                SceneVersion);
            popup.Initialize();
            return Task.FromResult(popup);
        }
    }
}

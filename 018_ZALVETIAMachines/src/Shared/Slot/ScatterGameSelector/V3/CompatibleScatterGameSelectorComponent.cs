namespace ZALVETIA.Machines.Shared.Slot.ScatterGameSelector.V3
{
    using Machines.Slot.ScatterGameSelector;
    using Popup;
    using Popup.Abstract;
    using ReelsEngine.BaseGame.ReelNetAPI;

    /// <summary>
    /// The scatter selector with the pick popup on the V3 scene form: the popup gets the server
    /// request, the total bet and its layout (GetPopupConfiguration) before it is shown.
    /// </summary>
    internal abstract class CompatibleScatterGameSelectorComponent : V2.CompatibleScatterGameSelectorComponent
    {
        protected abstract override ScatterGameSelectorPopup CreateScatterPopup();

        /// <summary>Three buttons item_0 to item_2 and a start button.</summary>
        protected virtual ScatterPopupConfigurationDto GetPopupConfiguration() => new ScatterPopupConfigurationDto
        {
            ButtonCount = 3,
            ButtonNamePattern = "item_{0}",
            StartButtonNamePattern = "start_button"
        };

        protected override void InitializePopup(IScatterPopup popup)
        {
            ((ScatterGameSelectorPopup)popup).PostInitialize(_scatterGameRequest, _gameFeatureManager.TotalFeatureValue, GetPopupConfiguration());
            base.InitializePopup(popup);
        }

        /// <summary>Offers the popup again from a response that still holds a scatter choice.</summary>
        protected void TryShowPopup(SpinResponse response)
        {
            CheckScatterRecovery(response, null);
        }
    }
}

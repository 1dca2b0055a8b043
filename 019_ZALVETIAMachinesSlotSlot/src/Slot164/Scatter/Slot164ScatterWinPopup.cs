namespace ZALVETIA.Machines.Slot.Slot.Slot164.Scatter
{
    using Evtero.Scene.V2;
    using Evtero.Scene.V2.Widgets;
    using ReelsEngine.V2ToV3Migration;
    using ZALVETIA.Machines.Slot.Components.PopupsComponents;
    using ZALVETIA.Machines.Slot.EnvironmentComponents;

    /// <summary>
    /// The wheel of fortune's win: the free spins won, the slots they are played on and the wild reels of each, shown
    /// until its back button is pressed. Its scene's path and its texts' and button's names are invented, as no file
    /// names them.
    /// </summary>
    internal class Slot164ScatterWinPopup : BaseSlotPopup
    {
        private const string ScenePath = "slot/popups/scatter_win/scene.object";

        private Button _backButton;

        public Slot164ScatterWinPopup(MachineEnvironment environment)
            : base(environment.Game, environment.ResourceFactory, ScenePath, environment.SlotParams.SceneVersion)
        {
        }

        public void Init(int freeSpinsCount, int slotsCount, int wildReelsCount)
        {
            SetText("free_spins_count", freeSpinsCount);
            SetText("slots_count", slotsCount);
            SetText("wild_reels_count", wildReelsCount);
            _backButton = SceneObject.FindById<Button>("back_button");
            if (_backButton != null)
            {
                _backButton.Clicked += OnBackButtonClicked;
            }
        }

        private void SetText(string id, int value)
        {
            var text = SceneObject.FindById<BitmapTextSceneObject>(id);
            if (text != null)
            {
                text.TextRenderer.Text = value.ToString();
            }
        }

        private void OnBackButtonClicked()
        {
            ShowCompletionSource.TrySetResult(true);
        }

        protected override void Dispose(bool disposing)
        {
            if (_backButton != null)
            {
                _backButton.Clicked -= OnBackButtonClicked;
            }

            base.Dispose(disposing);
        }
    }
}

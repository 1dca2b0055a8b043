namespace ZALVETIA.Machines.Slot.ScatterGameSelector
{
    /// <summary>How a scatter popup is laid out: its scene, its choice buttons (a name pattern with the index) and start button.
    /// Unless given, three choices named `item_N` (the pattern every caller names, the count of the framework's pick; 80's, 92's
    /// and 174's selectors give none: a reading) in the machine's scatter popup's scene (the path every machine's scatter popup
    /// names: 92's and 151's selectors give none).</summary>
    public class ScatterPopupConfigurationDto
    {
        public string ScenePath { get; set; } = "slot/popups/scatter/scene.object";

        public int ButtonCount { get; set; } = 3;

        public string ButtonNamePattern { get; set; } = "item_{0}";

        public string StartButtonNamePattern { get; set; }

        public bool IsShowFromCenter { get; set; }
    }
}

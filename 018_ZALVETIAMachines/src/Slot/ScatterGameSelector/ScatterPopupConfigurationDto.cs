namespace ZALVETIA.Machines.Slot.ScatterGameSelector
{
    /// <summary>How a scatter popup is laid out: its scene, its choice buttons (a name pattern with the index) and start button.</summary>
    public class ScatterPopupConfigurationDto
    {
        public string ScenePath { get; set; }

        public int ButtonCount { get; set; }

        public string ButtonNamePattern { get; set; }

        public string StartButtonNamePattern { get; set; }

        public bool IsShowFromCenter { get; set; }
    }
}

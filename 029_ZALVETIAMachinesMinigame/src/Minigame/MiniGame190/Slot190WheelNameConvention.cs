namespace ZALVETIA.Machines.Minigame.Minigame.MiniGame190
{
    using ZALVETIA.Machines.Slot.Wheel;

    /// <summary>
    /// Соглашение по именам нейминга объектов для колеса бонусов джекпота.
    /// </summary>
    public class Slot190WheelNameConvention : IWheelNameConvention
    {
        /// <inheritdoc />
        public string WheelName { get { return "wheel"; } }

        /// <inheritdoc />
        public string WheelSectorPattern { get { return "jp_panel_{0}"; } }

        /// <inheritdoc />
        public string WheelSectorTextName { get { return "jp_text_{0}"; } }

        /// <inheritdoc />
        public string WheelSectorWinStateName { get { return string.Empty; } }
    }
}

namespace ZALVETIA.Machines
{
    /// <summary>
    /// The player's experience as the machines feed it (the game session's experience controller):
    /// each spin adds its bet times the experience multiplier that the machine's answer reports, and
    /// the new count is told through <see cref="ExperienceChanged"/>. The program holds no
    /// experience bar (only its info tooltip), so no indicator is animated.
    /// </summary>
    public class ExperienceController : IExperienceController
    {
        public double Experience { get; private set; }

        public event ExperienceChangedEvent ExperienceChanged;

        public void Add(double bet, double multiplier)
        {
            Experience += bet * multiplier;
            ExperienceChanged?.Invoke(Experience);
        }

        /// <summary>No experience bar stands to animate.</summary>
        public void AnimateIndicator()
        {
        }
    }
}

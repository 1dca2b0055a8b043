namespace ZALVETIA.Machines
{
    /// <summary>
    /// Receives the new experience count as a double.
    /// </summary>
    public delegate void ExperienceChangedEvent(double count);

    /// <summary>
    /// The player's experience bar as a machine feeds it: each spin's bet times the experience
    /// multiplier the machine reports, and the bar's animation when a spin is requested. The host
    /// that shows the bar hands it in through the game session.
    /// </summary>
    public interface IExperienceController
    {
        void Add(double bet, double multiplier);

        void AnimateIndicator();
    }
}

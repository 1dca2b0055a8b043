namespace ZALVETIA.Machines
{
    /// <summary>
    /// Receives the new experience count as a double.
    /// </summary>
    public delegate void ExperienceChangedEvent(double count);
}

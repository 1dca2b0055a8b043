namespace Melretix.Missions.Models.Boosters
{
    /// <summary>
    /// The mission a booster is activated for.
    /// </summary>
    public class BoosterActivationInfo
    {
        public string MissionId { get; set; }
    }
}

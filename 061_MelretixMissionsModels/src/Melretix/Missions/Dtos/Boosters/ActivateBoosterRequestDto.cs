/*
 * Request body naming the mission a booster is activated for.
 */
namespace Melretix.Missions.Dtos.Boosters
{
    internal class ActivateBoosterRequestDto
    {
        public string missionId;
    }
}

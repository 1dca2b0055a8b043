/*
 * A name and value string pair, held in a mission's list of choices.
 */
namespace Melretix.Missions.Models.Missions
{
    public class Choice
    {
        public string Name { get; set; }
        public string Value { get; set; }
    }
}

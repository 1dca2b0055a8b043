/*
 * Character settings: scene id, idle animation count, and the timing values the idle handler turns
 * into a random interval rounded down by AnimationDuration.
 */
namespace ZALVETIA.Machines.Slot.Slot.Slot450.Features.Character
{
    public class Slot450CharacterConfig
    {
        public string CharacterId { get; set; }
        public int CharacterIdleAnimationCount { get; set; }
        public int AnimationDuration { get; set; }
        public int IdleAnimationMinInterval { get; set; }
        public int IdleAnimationMaxInterval { get; set; }
    }
}

/*
 * Minimal item contract: a settable integer value and an activation method.
 */
namespace ZALVETIA.Machines.Minigame.MiniGame154
{
    public interface IMinigameItem
    {
        int Value { get; set; }
        void Activate();
    }
}

/*
 * Four card states, with None as the default value zero.
 */
namespace ZALVETIA.Machines.Minigame.MiniGame75
{
    internal enum CardState
    {
        None,
        Start,
        NotVisible,
        Restored
    }
}

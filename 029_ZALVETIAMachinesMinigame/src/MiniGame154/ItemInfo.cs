/*
 * Holds an item's id and level amount, with a first iteration of half the amount by integer
 * division, so 7 gives 3.
 */
namespace ZALVETIA.Machines.Minigame.MiniGame154
{
    public class ItemInfo
    {
        public int Id { get; }
        public int LevelAmount { get; }
        public int FirstIteration { get; }

        public ItemInfo(int id, int levelAmount)
        {
            Id = id;
            LevelAmount = levelAmount;
            FirstIteration = levelAmount/2;
        }
    }
}

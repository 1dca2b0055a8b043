/*
 * Result of one pick: the chosen item id, its index, and the remaining ids.
 */
namespace ZALVETIA.Machines.Minigame.Fluent.Core.Data
{
    public class Choice 
    {
        public string ChoosenItem {get;set;}

        public int ChoosenItemIndex { get; set; }

        public string[] OtherItems { get; set; }
    }
}

/*
 * Supplies the scene object ids, state names and suffixes the mini game expects. Item objects are
 * named by formatting ItemPattern with a slot index, e.g. item_4. TextFieldIds returns a new list
 * on each read, so changes made to it are not kept.
 */
using System.Collections.Generic;

namespace ZALVETIA.Machines.Slot.Slot.Slot197.Minigame
{
    class Slot197MiniGameNameConvention : IAutoPlayMiniGameNameConvention
    {
        public string GameObjectId => "mystery_mini_game";
        public string FieldObjectId => "field";
        public string ItemPattern => "item_{0}";
        public string TitleObjectId => "win_title";
        public string JackpotTitleStateId => "jackpot";
        public string FreeSpinsStateId => "freespins";
        public string CoinsStateId => "coins";
        public string MinorStateId => "minor";
        public string MajorStateId => "major";
        public string GrandStateId => "grand";
        public string StaticSuffixId => "_static";
        public string LastSuffixId => "_last";
        public string WinSuffixId => "_win";
        public IList<string> TextFieldIds => new List<string>
        {
            "coins_value",
            "freespins_count"
        };
    }
}

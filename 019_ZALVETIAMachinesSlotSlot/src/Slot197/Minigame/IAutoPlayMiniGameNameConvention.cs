/*
 * Read-only string names for the auto-play mini game: object ids for field, game and title, state
 * ids for coins, free spins, grand, major, minor and jackpot title, three suffixes, an item
 * pattern and a list of text field ids.
 */
using System.Collections.Generic;

namespace ZALVETIA.Machines.Slot.Slot.Slot197.Minigame
{
    interface IAutoPlayMiniGameNameConvention
    {
        string CoinsStateId { get; }
        string FieldObjectId { get; }
        string FreeSpinsStateId { get; }
        string GameObjectId { get; }
        string GrandStateId { get; }
        string ItemPattern { get; }
        string JackpotTitleStateId { get; }
        string LastSuffixId { get; }
        string MajorStateId { get; }
        string MinorStateId { get; }
        string StaticSuffixId { get; }
        string TitleObjectId { get; }
        string WinSuffixId { get; }

        IList<string> TextFieldIds { get; }
    }
}

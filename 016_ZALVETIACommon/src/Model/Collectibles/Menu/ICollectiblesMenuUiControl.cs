using System;

namespace ZALVETIA.Common.Model.Collectibles.Menu
{
    /// <summary>
    /// The collectibles album's drop-down menu: what the player picks in it.
    /// </summary>
    public interface ICollectiblesMenuUiControl
    {
        event Action PrologueButtonClicked;
        event Action TheStoryButtonClicked;
        event Action HowToPlayButtonClicked;
        event Action RecentChestButtonClicked;
    }
}

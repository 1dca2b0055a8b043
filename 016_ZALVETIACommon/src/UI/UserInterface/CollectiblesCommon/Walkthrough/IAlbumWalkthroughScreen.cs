using System;

namespace ZALVETIA.Common.UI.UserInterface.CollectiblesCommon.Walkthrough
{
    /// <summary>
    /// The album's walkthrough: its steps' buttons, the reward it names and the items counted.
    /// </summary>
    public interface IAlbumWalkthroughScreen
    {
        event Action GotItClicked;

        event Action CollectClicked;

        event Action NextClicked;

        event Action DoneClicked;

        void SetReward(long reward);

        void UpdateItemsAmount(string itemsAmount, int newItemsAmount);
    }
}

/*
 * Declares the view contract for the duplicate collectibles page. A caller pushes values through
 * mostly write-only properties and calls named state methods. Two events report the convert button
 * press and the end of the opening animation. Most methods follow an Element_State pattern, for
 * example the BigChest pairs for chests 0 through 8 in dis and en forms, star levels 1 to 5,
 * points boxes for 3 or 4 chests, and progress sound up or down.
 */
using System;
using System.Collections.Generic;

namespace ZALVETIA.Common.UserInterface.Collectibles.DuplicatePage
{
    public interface ICollectiblesDuplicatePageUiControl
    {
        event Action ConvertButtonClicked;

        event Action InitialAnimationFinished;

        TimeSpan TimeLeft { set; }

        /// <summary>
        /// Balance is the only property here with a getter, so callers can read it back as well as
        /// set it.
        /// </summary>
        int Balance { get; set; }

        int BigChestPrice { set; }

        int MinimumStarsToConvert { set; }

        float Progress { set; }

        int ProgressBalance { set; }

        string ChestName { set; }

        void ConvertBtn_Up();

        void ConvertBtn_Dis();

        void ContentPage_Timer();

        void ContentAnim_Hide();

        void BigChest_Chest0dis();

        void BigChest_Chest1dis();

        void BigChest_Chest2dis();

        void BigChest_Chest3dis();

        void BigChest_Chest4dis();

        void BigChest_Chest5dis();

        void BigChest_Chest6dis();

        void BigChest_Chest7dis();

        void BigChest_Chest8dis();

        void PriceBoxstars_Active();

        void PriceBoxstars_Inactive();

        void MainItemValue_Active();

        void MainItemValue_Inactive();

        /// <summary>
        /// Each en method pairs with the dis method of the same chest index, so the nine indices 0
        /// to 8 each have both forms.
        /// </summary>
        void BigChest_Chest0en();

        void BigChest_Chest1en();

        void BigChest_Chest2en();

        void BigChest_Chest3en();

        void BigChest_Chest4en();

        void BigChest_Chest5en();

        void BigChest_Chest6en();

        void BigChest_Chest7en();

        void BigChest_Chest8en();

        void MainItemAnim_ShowItem();

        void ContentAnim_Show();

        void PointsBox_3chests();

        void PointsBox_4chests();

        void ContentPage_Enabled();

        void ContentPage_Minimum();

        void Stars_1Stars();

        void Stars_2Stars();

        void Stars_3Stars();

        void Stars_4Stars();

        void Stars_5Stars();

        int TotalCount { set; }

        int Count { set; }

        /// <summary>
        /// AddChests takes the concrete chest class, not the chest interface declared alongside it,
        /// so callers must pass that implementation.
        /// </summary>
        void AddChests(List<CollectiblesDuplicatePageChestUiControl> chestItems);

        void FinishAnimation();

        void ProgressSound_Increase();

        void ProgressSound_Decreases();
    }
}

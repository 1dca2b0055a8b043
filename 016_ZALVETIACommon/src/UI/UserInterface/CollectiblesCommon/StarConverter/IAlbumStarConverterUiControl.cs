/*
 * Album star converter control that the owner drives through setters and calls while listening to
 * ConvertClicked and ChestPointClicked. Chest points, cards and tooltips are addressed by an
 * integer index or card number. The holder scaling and chest point state changes return Tasks and
 * take a CancellationToken. The control is IDisposable, so its owner disposes it.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Evtero.Scene.V3;
using Evtero.Scene.V3.Widgets;
using Slots.Common.API.Model.Collectibles;

namespace ZALVETIA.Common.UI.UserInterface.CollectiblesCommon.StarConverter
{
    public interface IAlbumStarConverterUiControl: IDisposable
    {
        event Action ConvertClicked;
        event Action<int> ChestPointClicked;

        void StarConverterAnimation();
        void UpdateSoundState(bool play);
        void SetProgressBarFillSound(bool isEnabled);

        void ShowMinStarsTooltip();
        
        /// <summary>
        /// CountOfFilledPointHolders is the only readable value here, while ConvertPrice,
        /// MinStarsAmount and Progress are write-only.
        /// </summary>
        int CountOfFilledPointHolders { get; set; }
        int ConvertPrice { set; }
        int MinStarsAmount { set; }
        float Progress { set; }
        IList<ContainerNode> ChestContainers { get; }
        void UpdateConvertButtonState(bool isEnabled);
        void SetChestPointTooltipInfo(ChestInfo chestInfo);
        /// <summary>
        /// Takes the point index, the number of chests and an Up or Down placement.
        /// </summary>
        void ShowChestPointTooltip(int index, int countOfChests, ChestPointTooltipPosition position);
        Task ScaleUpChestPointHolder(int index, CancellationToken cancellationToken);
        Task ScaleDownChestPointHolder(int index, CancellationToken cancellationToken);
        void HideAllChestPointTooltips();

        void PlayNewItemSound();

        void SetCardRarityLevel(int cardNumber, int rarityLevel, bool isCollected, bool isNew);

        Task SetChestPointStateAsync(int index, bool isActive, CancellationToken cancellationToken);
        void SetChestPointPrice(int chestPointIndex, int price);

        void SetCardHolderState(int cardNumber, bool isNew, bool isCollected);
        ContainerNode GetCardImageHolder(int cardNumber);
        ButtonNode GetCardButton(int cardNumber);
        
        void ShowTimerTooltip();
        void HideTimerTooltip();

        /// <summary>
        /// SetChestPointsCount and GetChestPointsPositions each take a count. The second returns a
        /// list of floats for the count it is given.
        /// </summary>
        void SetChestPointsCount(int count);
        List<float> GetChestPointsPositions(int count);
    }
}

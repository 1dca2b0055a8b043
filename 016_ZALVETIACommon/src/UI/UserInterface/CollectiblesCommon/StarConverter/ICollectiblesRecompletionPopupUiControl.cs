/*
 * Recompletion popup control that raises CloseClicked and ClaimClicked, takes a write-only star
 * balance and a chest UiControl, and can be hidden.
 */
using System;
using Slots.Common.Screen;

namespace ZALVETIA.Common.UI.UserInterface.CollectiblesCommon.StarConverter
{
    public interface ICollectiblesRecompletionPopupUiControl: IDisposable
    {
        event Action CloseClicked;
        event Action ClaimClicked;
        
        
        int StarsBalance { set; }

        bool Hidden { get; set; }
        
        void SetChestType(UiControl chestUiControl);
    }
}

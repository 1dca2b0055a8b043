/*
 * Declares an energy-boost display driven mostly by write-only setters for multipliers, hour texts
 * and downgrade info, plus show, hide and highlight calls.
 */
using System;
using Evtero.Scene.V3;

namespace ZALVETIA.Common.UI.UserInterface.Popups.Buy.Coins
{
    public interface IEnergyBoostControl : IDisposable
    {
        AbstractNode Root { get; } 

        int CurrentMultiplier { set; }
        int NextMultiplier { set; }
        /// <summary>
        /// ActualProgress is the only progress value that can be read back; EstimatedProgress is
        /// write-only.
        /// </summary>
        float ActualProgress { get; set; }
        float EstimatedProgress { set; }
        string CurrentHoursValue { set; }
        string NextHoursValue { set; }
        int DowngradeMultiplier { set; }
        string DowngradeTime { set; }

        void ShowCurrentMultiplier();
        void HideCurrentMultiplier();
        
        void ShowDowngradeLabel();
        void HideDowngradeLabel();
        
        void ShowNextMultiplier();
        void HideNextMultiplier();
        
        void HighlightNextMultiplier();
    }
}

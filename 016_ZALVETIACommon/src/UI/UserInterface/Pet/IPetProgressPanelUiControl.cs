/*
 * Pet progress panel view. It raises relegation and bar-wheel click events and exposes holders for
 * default milestones, pass milestones and tooltips. It takes updates pushed by the caller:
 * progress, the relegation line, jackpot and diamond counts, booster time and wheel state.
 */
using System;
using Evtero.Scene.V3;
using Slots.Common.Models;
using Slots.Common.Screen;
using System.Threading.Tasks;
using System.Threading;
using SmartContent.Common;

namespace ZALVETIA.Common.UI.UserInterface.Pet
{
    public interface IPetProgressPanelUiControl
    {
        event Action OnRelegationClicked;
        event Action OnBarWheelClicked;

        UiControl UiControl { get; }
        ContainerNode DefaultMilestonesHolder { get; }
        ContainerNode PassMilestonesHolder { get; }
        ContainerNode TooltipHolder { get; }

        void Show();
        void ShowGlow();

        void HideRibbon();
        void ShowRibbon();
        void RibbonOff();

        void ShowBoosterBackground(bool value);
        /// <summary>
        /// Progress can be set two ways: SetProgress returns at once, while SetProgressAsync
        /// returns a task tied to the disposal token.
        /// </summary>
        void SetProgress(float value);
        Task SetProgressAsync(float value, CancellationToken disposeToken);

        void UpdateJackpotsNumber(int jackpotsNumber);

        void ShowBoostTimer();
        void HideBoostTimer();

        void UpdateBoosterTime(TimeSpan time);

        void SetRelegationLine(float value);

        void HideBoosterIndicator();

        void SetWheelStateDefault();
        void SetWheelStateSweetPass();
        void UpdateDiamondsNumber(int diamondsNumber);
        void ShowParticlesGlow();
    }
}

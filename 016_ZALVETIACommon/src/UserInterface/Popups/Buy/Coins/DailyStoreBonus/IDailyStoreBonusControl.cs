/*
 * Declares a disposable daily store bonus control that shows a bonus amount, reflects the pressed
 * and collected steps, and raises a collect click event.
 */
using System;
using JetBrains.Annotations;

namespace ZALVETIA.Common.UserInterface.Popups.Buy.Coins.DailyStoreBonus
{
    public interface IDailyStoreBonusControl : IDisposable
    {
        void ShowDailyStoreBonus(long amount);

        void CollectDailyStoreBonusPressed();

        void DailyStoreBonusCollected();

       /// <summary>
       /// NotNull on the event is a static-analysis annotation only.
       /// </summary>
       [NotNull]
       event Action CollectDailyBonusClicked;
    }
}

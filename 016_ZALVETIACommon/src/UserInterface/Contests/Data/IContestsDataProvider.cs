/*
 * Declares a disposable source of contest data that raises an event with each winning history item
 * it reports.
 */
using System;
using Slots.Common.API.Model.Contests;

namespace ZALVETIA.Common.UserInterface.Contests.Data
{
    public interface IContestsDataProvider : IDisposable
    {
        event Action<WinningHistoryItem> WinnerEvent;
    }
}

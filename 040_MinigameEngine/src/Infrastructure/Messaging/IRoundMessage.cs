/*
 * Declares the data a round receives: totals, selected and other values, picks, selection
 * arguments, states and dynamic actions, plus the ISharingMessage share flag it inherits.
 */
using Evtero.Actions;
using System.Collections.Generic;

namespace MinigameEngine.Infrastructure.Messaging
{
    public interface IRoundMessage : IMessageCore, ISharingMessage
    {
        long TotalWin { get; set; }
        long SelectedValue { get; set; }
        IEnumerable<object> OtherValues { get; set; }
        IEnumerable<object> AllValues { get; set; }
        int Picks { get; set; }
        bool SetPicksManually { get; set; }
        SelectionEventArgs SelectionArgs { get; set; }
        object GetPropertyValue(string paramName);
        void SetValue(string key, object value);
        void ApplySelection(int index);
        object GetSelection();
        /// <summary>
        /// Only a getter is declared, so through this interface callers can change entries but
        /// cannot replace the dictionary.
        /// </summary>
        Dictionary<string, AbstractAction> DynamicActions { get; }
        IEnumerable<string> States { get; set; }
        bool IsRemoveFromDelayRounds { get; set; }
    }

    public interface ISharingMessage
    {
        bool IsShare { get; set; }
    }
}

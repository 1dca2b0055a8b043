using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using ZALVETIA.Common.UI.UserInterface.Popups.Jackpot;

namespace ZALVETIA.Machines.Shared.Popups.Jackpot.Factory
{
    /// <summary>
    /// The machine's jackpot popup factories by their types: a type registered twice is made by the last registered
    /// (a machine's own factory over the shared one); a type none makes throws.
    /// </summary>
    public class JackpotPopupFactoryAggregator : IJackpotPopupFactoryAggregator
    {
        private readonly IEnumerable<IJackpotPopupFactory> _factories;

        public JackpotPopupFactoryAggregator(IEnumerable<IJackpotPopupFactory> factories)
        {
            _factories = factories;
        }

        public Task<JackpotPopup> CreatePopupAsync(string popupType, CancellationToken token)
        {
            var factory = _factories.LastOrDefault(f => f.PopupType == popupType)
                ?? throw new InvalidOperationException($"No jackpot popup factory for the type {popupType}");
            return factory.CreatePopupAsync(token);
        }
    }
}

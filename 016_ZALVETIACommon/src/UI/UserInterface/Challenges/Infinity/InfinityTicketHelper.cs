/*
 * Fills a ticket's value and amount text fields from an optional package, then invokes the state
 * action keyed by the package type, falling back to the dictionary's first entry.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ZALVETIA.Common.UserInterface.LotteryTickets.Models;
using JetBrains.Annotations;
using Evtero.Scene.V3;
using Slots.Common.API.Model.LotteryTickets;
using Slots.Common.Utils;

namespace ZALVETIA.Common.UI.UserInterface.Challenges.Infinity
{
    public class InfinityTicketHelper
    {
        public static void InitTicketsFor([NotNull] AbstractTextRendererNode valueTextField,
                                          [NotNull] AbstractTextRendererNode amountTextField,
                                          [CanBeNull] Package ticketPackage,
                                          Dictionary<TicketType, Action> states)
        {
            valueTextField.TextRenderer.Text = GetTicketValueString(ticketPackage);
            amountTextField.TextRenderer.Text = GetTicketAmountString(ticketPackage);

            // Without a package the type stays 0, so the lookup uses TicketType value 0.
            TicketType ticketType = 0;
            if (ticketPackage != null)
                ticketType = (TicketType)(int)ticketPackage.PackageTypeId;

            InitTicketState(ticketType, states);
        }
        
        private static void InitTicketState(TicketType ticketType, IReadOnlyDictionary<TicketType, Action> states)
        {
            // First() throws on an empty dictionary, so states needs at least one entry.
            var defaultState = states.First().Value;

            // A missing key, or a key mapped to null, leaves ticketState null, so the default
            // action runs instead.
            states.TryGetValue(ticketType, out var ticketState);
            (ticketState ?? defaultState).Invoke();
        }

        /// <summary>
        /// A null package shows 0 for both value and amount.
        /// </summary>
        private static string GetTicketValueString(Package ticketPackage) => (ticketPackage?.TotalValue ?? 0).ToShortNotation();
        private static string GetTicketAmountString(Package ticketPackage) => (ticketPackage?.TotalQuantity ?? 0).ToString();
    }
}

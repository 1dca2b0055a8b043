/*
 * Finds the panel under the footer's root and wires every button beneath it whose id is auto_spin_
 * followed by a number. A click on one of those buttons calls Choose with that number. The panel
 * is hidden once construction ends. IsShown tracks the last Show or Hide and is read by
 * AutoSpinPanelController. Choose hides the panel and sends Start with the count through the event
 * aggregator.
 */
using System.Collections.Generic;
using System.Linq;
using Evtero.Scene.V3;
using Evtero.Scene.V3.Widgets;
using Slots.Common;
using Slots.Common.SlotUi.Footer;
using ZALVETIA.Machines.Slot.Events.AutoSpinEvents;

namespace ZALVETIA.Machines.Slot.Footer.AutoSpin
{
    /// <summary>
    /// The footer's auto spins panel (the node auto_spin_panel): a button for each number of auto spins, named
    /// auto_spin_N; a chosen number starts that many auto spins and closes the panel.
    /// </summary>
    public class AutoSpinPanelView
    {
        public const string PanelId = "auto_spin_panel";
        public const string ButtonPrefix = "auto_spin_";

        private readonly AbstractNode _panel;
        private readonly IEventAggregator _eventAggregator;

        public AutoSpinPanelView(ISlotFooter slotFooter, IEventAggregator eventAggregator)
        {
            _eventAggregator = eventAggregator;
            // With no footer, root or panel this is null, so no buttons are wired, Counts stays
            // empty and Show leaves IsShown false.
            _panel = slotFooter?.RootComponent?.FindById<AbstractNode>(PanelId);
            foreach (var button in Buttons(_panel))
            {
                // For example, id "auto_spin_25" leaves "25", which parses to 25, while
                // "auto_spin_max" fails to parse and is neither listed nor wired.
                if (long.TryParse(button.Id.Substring(ButtonPrefix.Length), out var count))
                {
                    Counts.Add(count);
                    // The lambda captures count, and each loop pass has its own count, so each
                    // button starts its own number of spins.
                    button.Clicked += () => Choose(count);
                }
            }
            Hide();
        }

        /// <summary>The numbers of auto spins the panel offers.</summary>
        public List<long> Counts { get; } = new List<long>();

        public bool IsShown { get; private set; }

        public void Show()
        {
            SetShown(_panel != null);
        }

        public void Hide()
        {
            SetShown(false);
        }

        /// <summary>Starts count auto spins.</summary>
        public void Choose(long count)
        {
            Hide();
            _eventAggregator.SendMessage(new Start(count));
        }

        private void SetShown(bool shown)
        {
            IsShown = shown;
            if (_panel != null)
            {
                _panel.Visible = shown;
            }
        }

        private static IEnumerable<ButtonNode> Buttons(AbstractNode node)
        {
            if (node == null)
            {
                return Enumerable.Empty<ButtonNode>();
            }
            // Descendants of each child come before the child itself, so Counts follows this
            // depth-first order of the scene tree.
            return node.Children.SelectMany(child => Buttons(child)
                .Concat(child is ButtonNode button && button.Id != null && button.Id.StartsWith(ButtonPrefix) ? new[] { button } : new ButtonNode[0]));
        }
    }
}

/*
 * Drives the Slot85 footer's win display. On a Win message it either sets the win value directly
 * or, when KingOfGrillUtils.IsWinGrill holds, animates the digits of the centred win text through
 * an ActionActivator ticked by the game's frame pulse. Load must run before Initialize, because
 * the activator is built from the stored Game, and until Initialize runs the digit animation is
 * skipped. A SpinPressed message cuts a running digit animation short and resets the shown win to
 * zero.
 */
using System;
using ZALVETIA.Machines.Slot.Events.FooterEvents;
using static ZALVETIA.Machines.Slot.Events.SlotEvents;
using ZALVETIA.Machines.Slot.Footer;
using ZALVETIA.Machines.Slot.Factory;
using ZALVETIA.Machines.Slot.SlotCommon;
using Evtero;
using Evtero.Actions;
using Evtero.Actions.Interval;
using Evtero.Ext;
using Slots.Common;
using Slots.Common.SlotUi.Footer;
using Slots.Common.Utils;
using SlotEvents = ZALVETIA.Machines.Slot.Events.SlotEvents;

namespace ZALVETIA.Machines.Slot.Slot.Slot85
{
    internal class KingOfGrillFooterComponent : FooterWithGameStateMachine, IListener<SpinPressed>
    {
        private const int DigitsAnimateDuration = 1500;
        private KingOfGrillFooter _kingOfGrillFooter;
        private ActionActivator _actionActivator;
        private Game _game;

        public override void Load(LoadContext context)
        {
            base.Load(context);
            _game = context.Game;
        }

        public override void Initialize()
        {
            base.Initialize();
            _actionActivator = new ActionActivator(_game.FramePulse);
        }

        private void StartDigitAnimation(AbstractAction abstractAction)
        {
            // Returns silently if Initialize has not yet created the activator or if the helper
            // produced no action.
            if (abstractAction == null || _actionActivator == null)
                return;
            _actionActivator.Action = abstractAction;
            // Declared before it is assigned so the handler can unsubscribe itself: it stops the
            // activator once and leaves no handler on the action.
            Action v = null;
            v = () =>
            {
                _actionActivator.Stop();
                abstractAction.Done -= v;
            };
            abstractAction.Done += v;
            _actionActivator.Start();
        }

        protected override SpinStopFooter CreateFooter(LoadContext context, ISlotFooter footerScene)
        {
            _kingOfGrillFooter = PostConstructionFactory
                .Create(() => new KingOfGrillFooter(context.ResponseWrapper.AutoSpinEnabled, context.EventAggregator), footerScene);
            return _kingOfGrillFooter;
        }

        public override void Handle(SlotEvents.Win message)
        {
            if (KingOfGrillUtils.IsWinGrill)
            {
                AbstractIntervalAction action = ActionHelpers.GetAnimateTextLabelDigitAction(_kingOfGrillFooter.TotalWinCenter, message.Count, DigitsAnimateDuration);
                StartDigitAnimation(action);
            }
            else
            {
                _footer.SetWin(message.Count, message.FreeSpinsAmount);
            }
        }

        public void Handle(SpinPressed message)
        {
            if (_actionActivator != null && _actionActivator.Started)
            {
                _actionActivator.Stop();
                _footer.SetWin(0, 0);
            }
        }
    }
}

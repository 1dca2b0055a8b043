/*
 * On each CollapseIconsEvent, scales every icon from the icon model to zero width or back to full
 * width over the event's duration. All icons run in one parallel action. Icons are collected once
 * during Initialize, and a cancelled environment makes the handler do nothing.
 */
using System.Collections.Generic;
using ZALVETIA.Machines.Slot.Components;
using ZALVETIA.Machines.Slot.SlotCommon.Slot144.SlotEvents;
using Evtero.Actions;
using Evtero.Actions.Interval;
using Evtero.Components;
using ReelsEngine.BaseGame;
using Slots.Common;
using Slots.Common.Utils.AnimatePropertyActions;

namespace ZALVETIA.Machines.Slot.Slot.Slot144
{
    internal class Slot144CollapseIconsComponent : ListenerSlotComponent, IListener<CollapseIconsEvent>
    {
        /// <summary>
        /// One activator for all collapse and expand runs, stopped on Deinitialize.
        /// </summary>
        private ActionActivator _collapseIconActivator;
        private readonly List<GameComponent> _allIcons = new List<GameComponent>();

        public override void Initialize()
        {
            base.Initialize();
            _collapseIconActivator = new ActionActivator(((GameEnvironment) MachineEnvironment).Game.FramePulse);
            InitAllIcons();
        }

        private void InitAllIcons()
        {
            // Probes icon ids 0 to 29 and keeps only those the icon model returns non-null for.
            for (var i = 0; i<30; i++)
            {
                var icon = ((GameEnvironment) MachineEnvironment).IconModel.Icon(i, false, 0);
                if (icon!=null)
                {
                    _allIcons.Add(icon);
                }
            }
        }

        private AbstractIntervalAction GetCollapseAction(GameComponent icon, int duration)
        {
            // Only X scales, from 1 to 0, so icons narrow horizontally while keeping their height;
            // GetExpandAction reverses this.
            return new ScaleAction(icon, duration, new Evtero.Vector2D(1, 1), new Evtero.Vector2D(0, 1));
        }

        private AbstractIntervalAction GetExpandAction(GameComponent icon, int duration)
        {
            return new ScaleAction(icon, duration, new Evtero.Vector2D(0, 1), new Evtero.Vector2D(1, 1));
        }

        public void Handle(CollapseIconsEvent message)
        {
            // The event is ignored once cancellation has been requested.
            if (MachineEnvironment.CancellationTokenSource.IsCancellationRequested)
            {
                return;
            }
            var actionsList = new List<AbstractIntervalAction>();
            foreach (var icon in _allIcons)
            {
                if (message.Hide)
                {
                    actionsList.Add(GetCollapseAction(icon, message.Duration));
                }
                else
                {
                    actionsList.Add(GetExpandAction(icon, message.Duration));
                }
            }

            // Assigning a new action replaces any earlier one on the same activator, so a new
            // event takes over from a running collapse or expand.
            _collapseIconActivator.Action = new ParallelInterval(actionsList);
            _collapseIconActivator.Start();
        }

        public override void Deinitialize()
        {
            base.Deinitialize();
            // The null-conditional covers deinitialization without a prior Initialize.
            _collapseIconActivator?.Stop();
        }
    }
}

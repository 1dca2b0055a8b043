/*
 * A component that updates a list of child components each frame while it is Active. It subscribes
 * to the game's frame pulse on creation and starts inactive, so nothing is updated until Active is
 * set. Each child is updated with its parent's transform and colour correction. Dispose removes
 * the subscription and clears the list.
 */
using System;
using Evtero;
using Evtero.Components;
using Evtero.Ext;
using ReelsEngine.V2ToV3Migration;

namespace ZALVETIA.Machines.Slot.MoveToEvteroOrHelpers
{
    public class TickableObject : GameComponent
    {
        /// <summary>
        /// Holds only references for updating; adding a child here does not change the child's
        /// parent.
        /// </summary>
        protected ComponentCollection<GameComponent> _components;

        public TickableObject(Game game)
            : base(game)
        {
            _components = new ComponentCollection<GameComponent>(0);

            // The subscription lasts until Dispose(true); without it, the object would keep
            // getting pulses.
            Game.FramePulse.FramePulsate += OnPulsate;

            Active = false;
        }

        public void AddChild(GameComponent child)
        {
            _components.Add(child);
        }

        public void RemoveChild(GameComponent child)
        {
            _components.Remove(child);
        }

        public void RemoveChildren()
        {
            _components.RemoveAll();
        }

        private void OnPulsate(float dt)
        {
            // dt is taken as milliseconds. The frame id and total time come from the game at the
            // moment of the pulse.
            var time = new GameTime(Game.GameTime.FrameId, Game.TotalTime, TimeSpan.FromMilliseconds(dt));
            Update(time);
        }

        public override void Update(GameTime time)
        {
            if (!Active)
            {
                return;
            }
            foreach (var child in _components.All)
            {
                var parent = child.GetParent();
                // Children without a parent are skipped, since the update needs the parent's
                // transform and colour models.
                if (parent != null)
                {
                    child.Update(time, parent.GetTransformModel(), parent.GetColorCorrectionModel());
                }
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                Game.FramePulse.FramePulsate -= OnPulsate;
                _components.RemoveAll();
            }
            base.Dispose(disposing);
        }
    }
}

/*
 * Animates the quick hit icons when the reels stop. When the stop state is entered, the spin's
 * view is scanned reel by reel, line by line, and the cells whose icon is in the quick hit list
 * are kept, up to the maximum. Each kept cell's stopped entity starts "anim" and is recorded. When
 * the next request state is entered, the recorded entities stop that animation and the record is
 * emptied.
 */
using System.Collections.Generic;
using System.Linq;
using Evtero.Entities;
using ReelsEngine.BaseGame.ReelNetAPI;
using ZALVETIA.Machines.Slot.Components;

namespace ZALVETIA.Machines.Slot.Slot.Slot144
{
    /// <summary>
    /// Machine 144's quick hits: as the reels stop, the quick hit icons the spin shows, counted up to the most that pay
    /// (in reel order), play their "anim" together until the next spin starts (a reading of its builder's arguments).
    /// </summary>
    internal class Slot144QuickHitAnimationComponent : SlotComponent
    {
        private const string Animation = "anim";

        private readonly int _maxQuickHits;
        private readonly int[] _quickHitIcons;
        /// <summary>
        /// Only OnStop fills this and only OnSpin empties it, so each spin stops exactly the
        /// entities its stop started.
        /// </summary>
        private readonly List<Entity> _animated = new List<Entity>();

        public Slot144QuickHitAnimationComponent(int maxQuickHits, int[] quickHitIcons)
        {
            _maxQuickHits = maxQuickHits;
            _quickHitIcons = quickHitIcons;
        }

        public override void Subscribe()
        {
            base.Subscribe();
            GameStateMachine.Stop.ParamedEntered += OnStop;
            GameStateMachine.MakeRequest.ParamedEntered += OnSpin;
        }

        public override void Unsubscribe()
        {
            if (GameStateMachine != null)
            {
                GameStateMachine.Stop.ParamedEntered -= OnStop;
                GameStateMachine.MakeRequest.ParamedEntered -= OnSpin;
            }

            base.Unsubscribe();
        }

        private void OnStop(SpinResponse current, SpinResponse previous)
        {
            var engine = MachineEnvironment.ReelEngine;
            // Cells are ordered by reel, then by line. With 3 lines, a max of 2 and quick hits at
            // (0,2), (1,0) and (2,1), only (0,2) and (1,0) animate. A max of zero or less animates
            // nothing.
            var cells = current.ViewReels.SelectMany((reel, reelIndex) => reel.Select((icon, line) => (icon, reelIndex, line)))
                .Where(cell => _quickHitIcons.Contains(cell.icon))
                .Take(_maxQuickHits);
            foreach (var cell in cells)
            {
                var entity = engine.GetStopedEntity(cell.reelIndex, cell.line);
                // The cap is applied before this check, so a cell with no stopped entity still
                // counts toward the maximum.
                if (entity != null)
                {
                    engine.StartAnimation(entity, Animation);
                    _animated.Add(entity);
                }
            }
        }

        private void OnSpin(SpinResponse current, SpinResponse previous)
        {
            foreach (var entity in _animated)
            {
                MachineEnvironment.ReelEngine.StopAnimation(entity, Animation);
            }

            // The list is emptied so a later spin does not stop these entities again.
            _animated.Clear();
        }
    }
}

/*
 * Shows the wild when the reels stop. On entering the stop state, the wild id is chosen by whether
 * free spins are on. If no cell holds that wild, nothing happens. Otherwise the other icons are
 * told to collapse, each wild cell is substituted by the animated wild playing "anim", and the
 * activator waits out the duration before calling EndShow. EndShow removes the marked substitutes
 * and sends the expand event. If a new request is entered while a show is still running, the wait
 * is cut short and EndShow runs at once.
 */
using System.Linq;
using Evtero.Actions;
using Evtero.Actions.Interval;
using ReelsEngine.BaseGame;
using ReelsEngine.BaseGame.ReelNetAPI;
using ZALVETIA.Machines.Slot.Components;
using ZALVETIA.Machines.Slot.ReelEngineExtentions;
using ZALVETIA.Machines.Slot.SlotCommon.Slot144.SlotEvents;

namespace ZALVETIA.Machines.Slot.Slot.Slot144
{
    /// <summary>
    /// Machine 144's wild's show: as the reels stop on its wild (wildIconId; freeSpinsWildIconId in free spins), its
    /// cells show the animated wild (wildAnimationIconId, playing "anim") while the other icons collapse for the duration
    /// (CollapseIconsEvent, which its collapse component plays), then the icons expand and the wild is itself again
    /// (a reading of its builder's arguments).
    /// </summary>
    internal class Slot144WildIconAnimationComponent : SlotComponent
    {
        private readonly int _wildIconId;
        private readonly int _wildAnimationIconId;
        private readonly int _freeSpinsWildIconId;
        private readonly int _duration;
        /// <summary>
        /// Created in Initialize from the game's frame pulse, so OnStop and OnSpin depend on
        /// Initialize having run first. Deinitialize stops it so no pending EndShow fires
        /// afterwards.
        /// </summary>
        private ActionActivator _activator;
        /// <summary>
        /// This is true from the start of a show until EndShow runs. OnSpin checks it so a show the
        /// timer has already ended does not send a second expand event.
        /// </summary>
        private bool _isShowing;

        public Slot144WildIconAnimationComponent(int wildIconId, int wildAnimationIconId, int freeSpinsWildIconId, int duration)
        {
            _wildIconId = wildIconId;
            _wildAnimationIconId = wildAnimationIconId;
            _freeSpinsWildIconId = freeSpinsWildIconId;
            _duration = duration;
        }

        public override void Initialize()
        {
            base.Initialize();
            _activator = new ActionActivator(MachineEnvironment.Game.FramePulse);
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

        public override void Deinitialize()
        {
            _activator?.Stop();
            base.Deinitialize();
        }

        private void OnStop(SpinResponse current, SpinResponse previous)
        {
            // In free spins the free-spins wild id is searched for and replaced; otherwise the
            // regular wild id is.
            var wild = MachineEnvironment.SlotState.IsFreespins ? _freeSpinsWildIconId : _wildIconId;
            var cells = current.ViewReels.SelectMany((reel, reelIndex) => reel.Select((icon, line) => (icon, reelIndex, line)))
                .Where(cell => cell.icon == wild).ToList();
            if (cells.Count == 0)
            {
                return;
            }

            _isShowing = true;
            // The collapse is sent with the same duration that the activator waits below, so the
            // icons collapse for as long as the wild shows.
            MachineEnvironment.EventAggregator.SendMessage(new CollapseIconsEvent(_duration, true));
            foreach (var cell in cells)
            {
                MachineEnvironment.ReelEngine.SubstituteEntity(cell.reelIndex, cell.line, wild, _wildAnimationIconId, true, "anim");
            }

            // Assigning a new sequence replaces any action the activator held before it is
            // started.
            _activator.Action = new SequenceInterval(new EmptyIntervalAction(_duration), new FuncIntervalAction(EndShow));
            _activator.Start();
        }

        private void OnSpin(SpinResponse current, SpinResponse previous)
        {
            if (_isShowing)
            {
                // The activator is stopped first so the pending EndShow in the sequence cannot run
                // again after this call.
                _activator.Stop();
                EndShow();
            }
        }

        private void EndShow()
        {
            _isShowing = false;
            MachineEnvironment.ReelEngine.EntitiesEngine.RemoveEntitiesByFilter(SubstituteSystem.SubstituteMarker);
            MachineEnvironment.EventAggregator.SendMessage(new CollapseIconsEvent(_duration, false));
        }
    }
}

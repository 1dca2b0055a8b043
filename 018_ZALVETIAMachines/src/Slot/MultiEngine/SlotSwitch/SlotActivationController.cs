/*
 * Switches one game mode of a multi-engine slot on or off. It posts the mode's active or inactive
 * state event to each of the mode's scene parts and sets the Active flag of each of its reel
 * engines to match. The synchronous path posts the events first and then sets the engines. The
 * async path sets the engines first and returns a task that completes when all scene state events
 * have finished. The shorter constructors wrap a single scene part or engine into the lists the
 * main constructor keeps.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Evtero.Components;
using Evtero.Ext;
using ReelsEngine;
using ReelsEngine.V2ToV3Migration;

namespace ZALVETIA.Machines.Slot.MultiEngine.SlotSwitch
{
    /// <summary>
    /// One game mode of a multi-engine slot: its scene parts get the active or inactive state, its
    /// reel engines play or rest.
    /// </summary>
    public class SlotActivationController
    {
        private readonly IReadOnlyList<GameComponent> _sceneObjects;

        public int Mode { get; }

        public IReadOnlyList<ReelEngine> ReelEngines { get; }

        public string ActiveState { get; }

        public string InactiveState { get; }

        public SlotActivationController(int mode, IReadOnlyList<GameComponent> sceneObjects,
            IReadOnlyList<ReelEngine> engines, string activeState, string inactiveState)
        {
            Mode = mode;
            // A null list of scene parts becomes an empty one, so switching then changes only the
            // engines.
            _sceneObjects = sceneObjects ?? new GameComponent[0];
            ReelEngines = engines;
            ActiveState = activeState;
            InactiveState = inactiveState;
        }

        /// <summary>A mode shown by one scene part.</summary>
        public SlotActivationController(int mode, GameComponent sceneObject, IList<ReelEngine> engines,
            string activeState, string inactiveState)
            : this(mode, new[] { sceneObject }, engines.ToList(), activeState, inactiveState)
        {
        }

        /// <summary>A mode of one scene part and one reel engine.</summary>
        public SlotActivationController(int mode, GameComponent sceneObject, ReelEngine engine, string activeState,
            string inactiveState)
            : this(mode, new[] { sceneObject }, new[] { engine }, activeState, inactiveState)
        {
        }

        /// <summary>
        /// MultiModeSlotSwitcherBase deactivates every other mode before it calls this on the mode
        /// asked for.
        /// </summary>
        public virtual void Activate() => SetActive(true);

        public virtual void Deactivate() => SetActive(false);

        public virtual Task ActivateAsync(CancellationToken token) => SetActiveAsync(true, token);

        public virtual Task DeactivateAsync(CancellationToken token) => SetActiveAsync(false, token);

        private void SetActive(bool isActive)
        {
            foreach (var sceneObject in _sceneObjects)
                sceneObject.PostStateMachineEvent(isActive ? ActiveState : InactiveState);
            SetEnginesActive(isActive);
        }

        private Task SetActiveAsync(bool isActive, CancellationToken token)
        {
            // Engines change at once, before any scene state plays, so the mode's reels already
            // play or rest while its scene parts animate.
            SetEnginesActive(isActive);
            var state = isActive ? ActiveState : InactiveState;
            // The task completes only when every scene part's event has finished; with no scene
            // parts it is complete at once.
            return Task.WhenAll(_sceneObjects.Select(o => o.PostStateMachineEventAsync(state)));
        }

        private void SetEnginesActive(bool isActive)
        {
            // MultiEngineUtils reads Active to leave a resting engine out of its spin and stop
            // actions.
            foreach (var engine in ReelEngines)
                engine.Active = isActive;
        }
    }
}

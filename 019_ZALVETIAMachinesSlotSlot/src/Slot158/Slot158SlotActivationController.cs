/*
 * Switches one slot mode on or off. It posts the active or inactive state event to its own scene
 * objects and sets Active on every reel engine it was given.
 */
using ZALVETIA.Machines.Slot.MultiEngine.SlotSwitch;
using Evtero.Ext;
using Evtero.Scene.V2;
using ReelsEngine;
using System.Collections.Generic;

namespace ZALVETIA.Machines.Slot.Slot.Slot158
{
    internal class Slot158SlotActivationController : SlotActivationController
    {
        private readonly IReadOnlyList<SceneObject> _sceneObjects;

        public Slot158SlotActivationController(int mode, IReadOnlyList<SceneObject> sceneObjects,
            IReadOnlyList<ReelEngine> engines, string activeState, string inactiveState)
            : base(mode, null, engines, activeState, inactiveState)
        {
            _sceneObjects = sceneObjects;
        }

        public override void Activate() => SetActive(true);

        public override void Deactivate() => SetActive(false);

        private void SetActive(bool isActive)
        {
            foreach (SceneObject sceneObject in _sceneObjects)
            {
                sceneObject.PostStateMachineEvent(isActive ? ActiveState : InactiveState);
            }

            foreach (ReelEngine engine in ReelEngines)
            {
                engine.Active = isActive;
            }
        }
    }
}

/*
 * Builds one anticipation activator per anticipation icon and publishes the list to
 * MachineEnvironment.AnticipatorActivator. Each activator pairs a board activator with an
 * activator over the per-column "reel_{j}_anticipation_1" objects. Every object found is added to
 * the tickable component.
 */
using System.Collections.Generic;
using Evtero.Components;
using Evtero.Scene.V2;
using ReelsEngine;
using MigrationExt = ReelsEngine.V2ToV3Migration.GameComponentExtensions;
using V2ToV3Migration = ReelsEngine.V2ToV3Migration;
using ZALVETIA.Machines.Slot.SlotCommon;
using Slots.Common.API.Model.Machine;

namespace ZALVETIA.Machines.Slot.Slot.Slot97
{
    internal class HalloweenAnticipatorsActivatorComponent : AnticipatorsActivatorComponent
    {
        public override void ProcessEnvironment()
        {
            var activators = new List<IReelAnimationActivator>(_anticipationIcons.Length);
            var bwin = MigrationExt.BfSearch<SceneObject>(_slotScene, "anticipation_1");
            _tickable.AddChild(bwin);

            for (var i = 0; i < _anticipationIcons.Length; i++)
            {
                var bonuses = new SceneObject[_slotColumns];
                var boards = new SceneObject[_slotColumns];
                for (var j = 0; j < _slotColumns; j++)
                {
                    // Every column gets the same "anticipation_1" object, so the board activator
                    // drives one shared object whichever reel it is asked about.
                    boards[j] = bwin;
                    bonuses[j] = MigrationExt.BfSearch<SceneObject>(_slotScene, $"reel_{j}_anticipation_1");
                    _tickable.AddChild(bonuses[j]);
                }

                // The composite drives the shared board and the column's own object together.
                activators.Add(new CompositeReelAnimationActivator(new AnticipatorActivator(boards), new AnticipatorActivator(bonuses)));
            }

            MachineEnvironment.AnticipatorActivator = activators;
        }
    }
}

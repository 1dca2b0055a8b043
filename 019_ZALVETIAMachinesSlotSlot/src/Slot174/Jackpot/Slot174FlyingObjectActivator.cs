/*
 * Defines the flying-object activator for this machine. It passes fixed scene version 3 and the
 * object, holder and target names to the shared base activator, and it turns off rotation for
 * every flying object.
 */
using ContentSystem.Scenes;
using ZALVETIA.Machines.Slot.Slot.Slot125;
using System.Collections.ObjectModel;
using Slots.Common;
using Slots.Common.Machines;
using ReelsEngine;
using ReelsEngine.V2ToV3Migration;
using Evtero;
using Evtero.Components;

namespace ZALVETIA.Machines.Slot.Slot.Slot174.Jackpot
{
    internal class Slot174FlyingObjectActivator : Slot125FlyingObjectActivatorBase
    {
        public Slot174FlyingObjectActivator(GameComponent scene, Game game, IResourceFactory resourceFactory, ReadOnlyCollection<ReelEngine> reelEngines, string flyObjectName, string flyHolderName, string flyTargetName) 
            : base(scene, game, resourceFactory, reelEngines, flyObjectName, SceneVersion.Version3, flyHolderName, flyTargetName)
        {

        }

        /// <summary>
        /// Every flying object gets a rotation of 0, whatever its engine, reel or line.
        /// </summary>
        protected override float GetRotation(GameComponent flyObject, int engineIndex, int reelIndex, int lineIndex)
        {
            return 0; 
        }
    }
}

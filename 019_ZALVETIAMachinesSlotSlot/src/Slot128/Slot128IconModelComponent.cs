/*
 * Makes the symbol icon model component build a Slot128IconModel from its icons scene, its scene,
 * the slot parameters and the configured animation name.
 */
using Evtero.Scene.V2;
using ReelsEngine;
using ZALVETIA.Machines.Slot.SlotCommon;

namespace ZALVETIA.Machines.Slot.Slot.Slot128
{
    internal class Slot128IconModelComponent : SymbolIconModelComponent
    {
        protected override IIconModel IconModel(IIconNameConvention nameConvention)
        {
            return new Slot128IconModel(_icons as Evtero.Scene.V2.SceneObject, _scene as SceneObject, nameConvention, _slotParams, _slotParams.ResourceConvention.AnimationName);
        }
    }
}

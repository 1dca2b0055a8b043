/*
 * Slot68 variant of the progressive game that, after the base class creates its scene, repositions
 * that scene with Utils.CenterSceneFullPosition.
 */
using ZALVETIA.Machines.Shared;
using ZALVETIA.Machines.Slot.SlotCommon;
using Evtero.Scene.V2;
using Slots.Common.Machines;
using System;
using ContentSystem.Scenes;

namespace ZALVETIA.Machines.Slot.Slot.Slot68
{
    public class Slot68ProgressiveGame : ProgressiveGame
    {
        public Slot68ProgressiveGame(int prizesQuantity)
            : base(prizesQuantity)
        { }

        public override void Create(IResourceFactory resourceFactory, String nameScene, Double baseWin, SceneVersion version)
        {
            base.Create(resourceFactory, nameScene, baseWin, version);
            Utils.CenterSceneFullPosition(Scene, null);
        }
    }
}

/*
 * Measures the horizontal spacing between two scene containers, looked up by id, and gives it as
 * the distance from one reel to the next. Both lookups are deferred with Lazy, so the scene must
 * be loaded before the first GetSlotReelOffset call. After that first call the found containers
 * are cached.
 */
using ReelsEngine.V2ToV3Migration;
using System;
using ZALVETIA.Machines.Slot.Scene;
using Evtero.Scene.V3;

namespace ZALVETIA.Machines.Slot.Slot.Slot424.StickyIcons;

public class Slot424ReelOffsetProvider
{
    private readonly Lazy<ContainerNode> _iconHolder1;
    private readonly Lazy<ContainerNode> _iconHolder2;

    public Slot424ReelOffsetProvider(string iconHolder1Path, string iconHolder2Path, ISlotSceneProvider sceneProvider)
    {
        _iconHolder1 = new Lazy<ContainerNode>(() => sceneProvider.SlotScene.FindById<ContainerNode>(iconHolder1Path));
        _iconHolder2 = new Lazy<ContainerNode>(() => sceneProvider.SlotScene.FindById<ContainerNode>(iconHolder2Path));
    }

    public float GetSlotReelOffset()
    {
        // Second holder's X minus first holder's X, so the result is negative when the second
        // holder sits to the left of the first.
        return _iconHolder2.Value.TransformModel.Position.X - _iconHolder1.Value.TransformModel.Position.X;
    }
}

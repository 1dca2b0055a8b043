namespace ZALVETIA.Machines.Slot.Slot.Slot65
{
    /// <summary>The slot scene's form by its id (the scenes' versions' values).</summary>
    internal enum SceneID
    {
        SlotV3 = (int)ContentSystem.Scenes.SceneVersion.V3
    }
}

namespace WD
{
    /// <summary>The game's core types that Slot414's slot parameters name (a prefab set for each).</summary>
    public enum ECoreType
    {
        WMS_ES_M2,
        WMS_NW_M2
    }
}

namespace ReelsEngine.BaseGame.Config.ScatterGameSelector
{
    /// <summary>A machine's own regular scatter's section of its settings (Slot174Config's; no file reads a field of it).</summary>
    public class RegularScatterConfig
    {
    }
}

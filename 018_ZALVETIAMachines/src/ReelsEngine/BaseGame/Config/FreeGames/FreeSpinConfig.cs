namespace ReelsEngine.BaseGame.Config.FreeGames
{
    /// <summary>A machine's own free spins' section of its settings (Slot174Config's; no file reads a field of it).</summary>
    public class FreeSpinConfig
    {
    }
}

namespace ZALVETIA.Common.UI.UserInterface.ExternalBonusGame
{
    /// <summary>What an external bonus game's screen closes with (its modal popup's result; null where it was cancelled).</summary>
    public class ExternalBonusGameScreenResult
    {
    }
}

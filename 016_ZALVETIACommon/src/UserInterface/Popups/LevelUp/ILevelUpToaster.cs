namespace ZALVETIA.Common.UserInterface.Popups.LevelUp
{
    /// <summary>
    /// A toaster shown on a level up, such as the one that tells of a machine it unlocked.
    /// </summary>
    public interface ILevelUpToaster
    {
    }
}

using System.Threading.Tasks;

namespace ZALVETIA.Common.Utils
{
    /// <summary>
    /// Asks the player whether to leave the game; true when the game is to exit.
    /// </summary>
    public interface IApplicationExit
    {
        Task<bool> PromptExit();
    }
}

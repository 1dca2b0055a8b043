using System.Threading.Tasks;
using ZALVETIA.Common.Utils;

namespace ZALVETIA.Android.Common
{
    /// <summary>
    /// The exit of a game with no back button to leave by: no prompt is shown, and the game stays.
    /// </summary>
    internal class ApplicationExitWithoutBackButton : IApplicationExit
    {
        public Task<bool> PromptExit()
        {
            return Task.FromResult(false);
        }
    }
}

using System.Threading.Tasks;
using Telrania.Purchases.EPayments.Models;
using Telrania.Purchases.EPayments.Pras.Models;

namespace Telrania.Purchases.EPayments.Pras
{
    /// <summary>
    /// Checking, preloading and performing an app update are separate calls; PreloadUpdate can
    /// fetch the package before PerformUpdate applies it.
    /// </summary>
    public interface IPrasAppUpdateManager
    {
        /// <summary>
        /// No parameters; the result tells the caller whether an update is available before trying
        /// one.
        /// </summary>
        Task<CheckAppUpdateResponse> CheckAppUpdate();
        /// <summary>
        /// Applies the app update.
        /// </summary>
        /// <param name="userConfirmation"> A flag indicating if the update should be performed immediately or show a confirmation dialog.
        ///     If set to false, an update won't be performed if a confirmation dialog is required.</param>
        /// <returns></returns>
        Task<CommonResponse> PerformUpdate(bool userConfirmation);
        
        /// <summary>
        /// Downloads the app update package if necessary.
        /// </summary>
        /// <returns></returns>
        Task<CommonResponse> PreloadUpdate();
    }
}

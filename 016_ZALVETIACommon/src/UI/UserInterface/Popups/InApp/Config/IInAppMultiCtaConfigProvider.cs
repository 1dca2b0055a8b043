/*
 * Asynchronously yields an InAppLayoutConfig for a given number of CTAs.
 */
using System.Threading.Tasks;

namespace ZALVETIA.Common.UI.UserInterface.Popups.InApp.Config
{
    public interface IInAppMultiCtaConfigProvider
    {
        Task<InAppLayoutConfig> GetMultiCtaLayoutAsync(int ctaAmount);
    }
}

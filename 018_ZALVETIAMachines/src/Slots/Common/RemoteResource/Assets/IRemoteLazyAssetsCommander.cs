using System.Threading;
using System.Threading.Tasks;
using Slots.Common.Screen;

namespace Slots.Common.RemoteResource.Assets
{
    /// <summary>
    /// The remote assets a feature loads when it is first shown (a package of its own): a control made from their
    /// scenes, null where the package is not at hand.
    /// </summary>
    public interface IRemoteLazyAssetsCommander
    {
        Task<T> CreateAsync<T>(string assetsName, CancellationToken token, params object[] args) where T : UiControl;
    }
}

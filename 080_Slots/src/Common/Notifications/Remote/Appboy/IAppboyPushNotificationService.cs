using System;
using System.Threading.Tasks;

namespace Slots.Common.Notifications.Remote.Appboy
{
    /// <summary>
    /// The marketing push service: set up with the device's push token and the player's alias.
    /// </summary>
    public interface IAppboyPushNotificationService : IDisposable
    {
        /// <summary>
        /// Ends true once the service is set up.
        /// </summary>
        Task<bool> Initialize();
    }
}

/*
 * Extends popup with a typed close event and a way to tie closing to a cancellation token.
 */
using System;
using System.Threading;
using JetBrains.Annotations;

namespace ZALVETIA.Common.UserInterface.Popups
{
    public interface IPopup<T> : IPopup
    {
        event Action<T> Close;

        /// <summary>
        /// Disposing the returned CancellationTokenRegistration unregisters its callback from the
        /// token.
        /// </summary>
        CancellationTokenRegistration SetCloseToken(CancellationToken cancellationToken);
    }
}

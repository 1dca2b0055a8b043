/*
 * Callbacks that report installation tracking success, or the exception when it fails.
 */
using System;

namespace UserService.Observers
{
    public interface IInstallationTrackingObserver
    {
        void OnSuccess();

        void OnException(Exception exception);
    }
}

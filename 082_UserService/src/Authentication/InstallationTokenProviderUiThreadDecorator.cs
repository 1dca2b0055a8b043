/*
 * Forwards each installation token call to the wrapped provider by starting it on the given
 * TaskScheduler, intended for the UI thread. Each call then awaits with ConfigureAwaitSafe(false),
 * so the continuation does not need that scheduler. The wrapped provider's own logging and error
 * swallowing still apply inside.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Melretix.Threading.Tasks;

namespace UserService.Authentication
{
    public class InstallationTokenProviderUiThreadDecorator : IInstallationTokenProvider
    {
        private readonly TaskScheduler _uiTaskScheduler;
        private readonly IInstallationTokenProvider _installationTokenProvider;

        public InstallationTokenProviderUiThreadDecorator(TaskScheduler uiTaskScheduler, IInstallationTokenProvider installationTokenProvider)
        {
            _uiTaskScheduler = uiTaskScheduler;
            _installationTokenProvider = installationTokenProvider;
        }

        public async Task<string> GetInstallationToken()
        {
            // The outer task's result is the inner provider's Task<string>, hence the double
            // await: the first waits for the delegate to run on the scheduler, the second for the
            // token itself.
            return await await Task.Factory.StartNewSafe(new Func<Task<string>>(_installationTokenProvider.GetInstallationToken), CancellationToken.None, TaskCreationOptions.None, _uiTaskScheduler).ConfigureAwaitSafe(false);
        }

        public async Task StoreInstallationToken(string installationToken)
        {
            // The lambda captures installationToken so that the value is carried to the call made
            // on the scheduler.
            await Task.Factory.StartNewSafe(new Func<Task>(() => _installationTokenProvider.StoreInstallationToken(installationToken)), CancellationToken.None, TaskCreationOptions.None, _uiTaskScheduler).ConfigureAwaitSafe(false);
        }

        public async Task RemoveInstallationToken()
        {
            await Task.Factory.StartNewSafe(new Func<Task>(_installationTokenProvider.RemoveInstallationToken), CancellationToken.None, TaskCreationOptions.None, _uiTaskScheduler).ConfigureAwaitSafe(false);
        }
    }
}

/*
 * Keeps an installation token in secure storage under a fixed key, together with an in-memory
 * copy. Get reads storage only while the copy is null or empty. Store and Remove write to storage
 * first and update the copy only when that write succeeds. Every storage exception is logged and
 * swallowed, and all three methods return completed tasks, so the work runs synchronously on the
 * calling thread.
 */
using System;
using System.Threading.Tasks;
using ClientLibraries.Common.Logger;
using SecureStorage;

namespace UserService.Authentication
{
    public class InstallationTokenProvider : IInstallationTokenProvider
    {
        private readonly ISecureStorage _secureStorage;
        private readonly ILogger _logger;
        private string _installationToken;

        public const string InstallationTokenStorageKey = "UserService.InstallationToken";

        public InstallationTokenProvider(ISecureStorage secureStorage, ILogger logger)
        {
            _secureStorage = secureStorage;
            _logger = logger;
        }

        public Task<string> GetInstallationToken()
        {
            // A missing or empty stored token, or a failed read, leaves the copy without a value,
            // so storage is read again on the next call.
            if (string.IsNullOrEmpty(_installationToken))
            {
                try
                {
                    _installationToken = _secureStorage.Get(InstallationTokenStorageKey);
                    // Turns an empty stored value into null, so a successful read never yields an
                    // empty string.
                    _installationToken = string.IsNullOrEmpty(_installationToken) ? null : _installationToken;
                }
                catch (Exception ex)
                {
                    _logger.Log(LogLevel.Error, $"Failed to get InstallationToken from SecureStorage. Error: {ex.Message}");
                }
            }

            return Task.FromResult(_installationToken);
        }

        public Task StoreInstallationToken(string installationToken)
        {
            try
            {
                _secureStorage.Set(InstallationTokenStorageKey, installationToken);
                // Assigned after the write, so a failed write keeps the previously cached token.
                _installationToken = installationToken;
            }
            catch (Exception ex)
            {
                _logger.Log(LogLevel.Error, $"Failed to set InstallationToken to SecureStorage. Error: {ex.Message}");
            }

            return Task.CompletedTask;
        }

        public Task RemoveInstallationToken()
        {
            try
            {
                _secureStorage.Remove(InstallationTokenStorageKey);
                _installationToken = null;
            }
            catch (Exception ex)
            {
                _logger.Log(LogLevel.Error, $"Failed to remove InstallationToken from SecureStorage. Error: {ex.Message}");
            }

            return Task.CompletedTask;
        }
    }
}

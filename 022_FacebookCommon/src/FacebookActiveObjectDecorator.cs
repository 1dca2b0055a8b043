/*
 * Forwards each platform call through Task.Factory.StartNew on the given scheduler, so the
 * platform method itself starts there, and hands back the platform's own task.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Facebook.Common.Model;

namespace Facebook.Common
{
    /// <summary>
    /// Runs each call of a platform's Facebook SDK on the given scheduler (the SDK's thread).
    /// </summary>
    public class FacebookActiveObjectDecorator : IFacebookPlatform
    {
        private readonly IFacebookPlatform _platform;
        private readonly TaskScheduler _scheduler;

        public FacebookActiveObjectDecorator(IFacebookPlatform platform, TaskScheduler scheduler)
        {
            _platform = platform;
            _scheduler = scheduler;
        }

        public Task<FacebookUser> Login(string[] permissions, bool ignoreCachedToken) => Run(() => _platform.Login(permissions, ignoreCachedToken));

        public Task<FacebookUser> GetMe(string[] userFields) => Run(() => _platform.GetMe(userFields));

        public Task Logout() => Run(_platform.Logout);

        /// <summary>
        /// Unwrap makes the result follow the task the call returns; without it, the caller would
        /// see the call finish as soon as it had merely started its work.
        /// </summary>
        private Task<T> Run<T>(Func<Task<T>> call) => Task.Factory.StartNew(call, CancellationToken.None, TaskCreationOptions.None, _scheduler).Unwrap();

        private Task Run(Func<Task> call) => Task.Factory.StartNew(call, CancellationToken.None, TaskCreationOptions.None, _scheduler).Unwrap();
    }
}

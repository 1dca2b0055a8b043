namespace ElleZo
{
    using System;
    using System.Threading;
    using System.Threading.Tasks;

    /// <summary>
    /// Runs every call of the decorated ElleZo on one task scheduler, one call after another: a
    /// call starts when the previous one has ended, whatever its outcome, so two sign-in widgets
    /// never stand open at once.
    /// </summary>
    public class ElleZoActiveObjectDecorator : IElleZo
    {
        private readonly IElleZo _elleZo;
        private readonly TaskScheduler _taskScheduler;
        private readonly object _sync = new object();
        private Task _last = Task.CompletedTask;

        public ElleZoActiveObjectDecorator(IElleZo elleZo, TaskScheduler taskScheduler)
        {
            _elleZo = elleZo;
            _taskScheduler = taskScheduler;
        }

        public Task<ElleZoId> Authenticate()
        {
            return Enqueue(() => _elleZo.Authenticate());
        }

        public Task<ElleZoId> OpenCustomPage(string pageId, string payload)
        {
            return Enqueue(() => _elleZo.OpenCustomPage(pageId, payload));
        }

        public Task Logout()
        {
            return Enqueue(async () =>
            {
                await _elleZo.Logout();
                return null;
            });
        }

        private Task<ElleZoId> Enqueue(Func<Task<ElleZoId>> call)
        {
            lock (_sync)
            {
                var next = _last.ContinueWith(_ => call(), CancellationToken.None, TaskContinuationOptions.DenyChildAttach, _taskScheduler).Unwrap();
                _last = next;
                return next;
            }
        }
    }
}

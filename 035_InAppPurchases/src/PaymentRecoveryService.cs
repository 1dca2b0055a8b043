/*
 * Runs the payment service's recovery, either on demand through Run or when the service raises
 * RequestingRecovery. Only one recovery task exists at a time, and callers arriving while it runs
 * await that same task. The task repeats recovery, waiting the configured number of seconds
 * between rounds, as long as the service asks for a retry and continuous recovery is enabled.
 * Dispose unsubscribes and cancels the shared token, which ends any wait or round in progress.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using XLog;

namespace InAppPurchases
{
    public class PaymentRecoveryService : IPaymentRecoveryService
    {
        private static readonly Logger Log = LogManager.Default.GetLogger("Payments");

        private readonly IPaymentService _paymentService;
        private readonly PaymentRecoverySettings _settings;
        private readonly object _syncObj = new object();
        
        private readonly CancellationTokenSource _disposeTokenSource;
        private readonly CancellationToken _disposeToken;
        private Task _recoveryTask;

        public PaymentRecoveryService(IPaymentService paymentService, PaymentRecoverySettings settings)
        {
            _paymentService = paymentService;
            _settings = settings;
            _disposeTokenSource = new CancellationTokenSource();
            _disposeToken = _disposeTokenSource.Token;
            _paymentService.RequestingRecovery += OnRequestingRecovery;
        }

        public void Dispose()
        {
            _paymentService.RequestingRecovery -= OnRequestingRecovery;
            _disposeTokenSource.Cancel(false);
        }

        public async Task Run(bool afterDelay = false)
        {
            var initialized = await _paymentService.Initialize();
            // Nothing runs when the service fails to initialize.
            if (!initialized) return;

            var taskRef = _recoveryTask;
            // Double-checked lock: the cheap read skips locking when a task exists, and the
            // re-read inside the lock keeps two callers from starting two tasks. A caller that
            // joins an existing task has its afterDelay ignored.
            if (taskRef == null)
            {
                lock (_syncObj)
                {
                    taskRef = _recoveryTask;
                    if (taskRef == null)
                    {
                        taskRef = _recoveryTask = RunRecovery(afterDelay);
                        // Clears the slot when the task finishes, so the next Run starts a fresh
                        // recovery.
                        taskRef.ContinueWith(t => _recoveryTask = null,
                            TaskContinuationOptions.ExecuteSynchronously);
                    }
                }
            }
            else
            {
                Log.Warn("Another recovery flow in process its result will be returned.");
            }

            await taskRef;
        }

        private async void OnRequestingRecovery(bool afterDelay)
        {
            Log.Info("Triggering recovery flow.");
            await Run(afterDelay);
        }

        private async Task RunRecovery(bool initialAfterDelay)
        {
            var token = _disposeToken;
            var afterDelay = initialAfterDelay;
            try
            {
                token.ThrowIfCancellationRequested();

                while (true)
                {
                    token.ThrowIfCancellationRequested();

                    if (afterDelay)
                    {
                        // The interval is in seconds. For example, 30 gives a 30000 ms delay,
                        // which Dispose can cut short through the token.
                        await Task.Delay(_settings.ContinuousRecoveryInterval*1000, token);
                    }

                    token.ThrowIfCancellationRequested();

                    var retry = await RunRecovery(token);
                    // Stops after the first round unless that round asked for a retry and
                    // continuous recovery is on. Later rounds always wait first.
                    if (!retry || !_settings.ContinuousRecoveryEnabled) break;
                    Log.Info(
                        $"Continuous recovery is enabled. " +
                        $"Scheduling to run recovery flow again in {_settings.ContinuousRecoveryInterval} seconds.");
                    afterDelay = true;
                }
            }
            catch (OperationCanceledException)
            {
                Log.Info("Recovery cancelled.");
            }
        }

        private async Task<bool> RunRecovery(CancellationToken token)
        {
            Log.Info("Recovery flow started.");
            try
            {
                var retry = await _paymentService.RunRecovery(token);
                Log.Info("Recovery flow completed." + (retry ? " Should retry." : string.Empty));
                return retry;

            }
            catch (OperationCanceledException)
            {
                throw;
            }
            catch (Exception e)
            {
                Log.Error("Recovery flow failed.", e);
                // Any other failure is logged and counted as a retry, so continuous recovery tries
                // again. Cancellation is rethrown so the outer loop ends quietly.
                return true;
            }
        }
    }
}

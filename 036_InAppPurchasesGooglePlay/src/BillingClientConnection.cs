/*
 * Keeps one Play Billing client connected on demand and hands out its adapter through a task. The
 * constructor builds the client and starts connecting. The state listener's setup and disconnect
 * callbacks move _state between Disconnected, Connecting and Connected, and they complete the
 * current TaskCompletionSource. GetClient reconnects when the state is Disconnected and returns
 * the pending or completed task, so concurrent callers await the same attempt. After Dispose the
 * state is Disposed, callbacks only log, and GetClient throws.
 */
using System;
using System.Threading.Tasks;
using Android.App;
using Android.BillingClient.Api;
using InAppPurchases.GooglePlay.Adapters;
using InAppPurchases.GooglePlay.Extension;
using InAppPurchases.GooglePlay.MetronomeEvents;
using Melretix.Metronome.Abstractions;
using XLog;

namespace InAppPurchases.GooglePlay
{
    class BillingClientConnection : IDisposable
    {
        private static readonly Logger Log = LogManager.Default.GetLogger(nameof(BillingClientConnection));

        public enum ConnectionState
        {
            Disconnected,
            Connecting,
            Connected,
            Disposed,
        }

        readonly BillingClientStateListener _billingClientStateListener;
        readonly PurchaseUpdatedListener _purchaseListener;
        BillingClientAdapter _adapter;
        global::Android.BillingClient.Api.BillingClient _client;
        /// <summary>
        /// Replaced on each connection attempt in StartConnection; callers holding an earlier task
        /// keep that task's outcome, success or failure.
        /// </summary>
        TaskCompletionSource<BillingClientAdapter> _connectionTcs;
        /// <summary>
        /// Read without the lock in GetClient and in the callbacks; only the Disconnected to
        /// Connecting transition is guarded by _syncStart.
        /// </summary>
        ConnectionState _state = ConnectionState.Disconnected;
        readonly object _syncStart = new object();

        public BillingClientConnection(Activity activity)
        {
            _purchaseListener = new PurchaseUpdatedListener();
            _purchaseListener.PurchaseUpdated += OnPurchaseUpdated;

            _client = global::Android.BillingClient.Api.BillingClient.NewBuilder(activity)
                .SetListener(_purchaseListener)
                .EnablePendingPurchases()
                .Build();

            // The adapter is given the same purchase listener the client was built with.
            _adapter = new BillingClientAdapter(activity, _client, _purchaseListener);

            // Handlers are attached before StartConnection so the setup result of the first
            // attempt is not missed.
            _billingClientStateListener = new BillingClientStateListener();
            _billingClientStateListener.BillingServiceDisconnected += OnBillingServiceDisconnected;
            _billingClientStateListener.BillingSetupFinished += OnBillingSetupFinished;

            StartConnection();
        }

        /// <summary>
        /// Callers arriving while Connecting or Connected get the same task. Only a Disconnected
        /// state starts a new attempt, which replaces _connectionTcs before it is returned.
        /// </summary>
        public Task<BillingClientAdapter> GetClient()
        {
            if (_state == ConnectionState.Disposed)
            {
                throw new ObjectDisposedException("BillingClientConnection is disposed.");
            }

            if (_state == ConnectionState.Disconnected)
            {
                Log.Info("Restarting connection to billing service");
                StartConnection();
            }

            return _connectionTcs.Task;
        }

        public void Dispose()
        {
            Log.Info("Dispose");

            if (_state == ConnectionState.Disposed)
            {
                Log.Warn("Dispose called after disposed.");
                return;
            }

            // Set before EndConnection so any disconnect or setup callback raised afterwards takes
            // the disposed branch.
            _state = ConnectionState.Disposed;

            _client.EndConnection();

            _purchaseListener.PurchaseUpdated -= OnPurchaseUpdated;

            _client = null;
            _adapter = null;
            _billingClientStateListener.BillingServiceDisconnected -= OnBillingServiceDisconnected;
            _billingClientStateListener.BillingSetupFinished -= OnBillingSetupFinished;
        }

        private void OnBillingServiceDisconnected()
        {
            if (_state != ConnectionState.Disposed)
            {
                Log.Info("Billing service disconnected");

                // The pending task is left as it is; the next GetClient call sees Disconnected and
                // starts a new attempt with a fresh task.
                _state = ConnectionState.Disconnected;
            }
            else
            {
                Log.Warn("OnBillingServiceDisconnected called after dispose.");
            }
        }

        private void OnBillingSetupFinished(BillingResult billingResult)
        {
            Log.Info($"OnBillingSetupFinished {billingResult.ToDebugString()}");

            if (_state == ConnectionState.Disposed)
            {
                Log.Error("OnBillingSetupFinished called after dispose.");
                return;
            }

            // Published for every setup result, successful or not, but not after disposal.
            MetronomeManager.Publish(new BillingClientSetupFinished(billingResult));

            if (billingResult.ResponseCode == BillingResponseCode.Ok)
            {
                Log.Info("Billing client connected");

                _state = ConnectionState.Connected;
                // TrySet methods return false rather than throwing if the task is already
                // completed.
                _connectionTcs.TrySetResult(_adapter);
            }
            else
            {
                Log.Warn("Failed connect to billing service");

                // Example: a non-Ok code faults the current task for every awaiting caller, and
                // the following GetClient call retries from Disconnected with a new task.
                _state = ConnectionState.Disconnected;
                _connectionTcs.TrySetException(new BillingClientException($"Failed to start billing service connection. ResponseCode: {billingResult.ResponseCode}"));
            }
        }

        private void StartConnection()
        {
            if (_state == ConnectionState.Disconnected)
            {
                lock (_syncStart)
                {
                    // Checked again inside the lock so two concurrent callers cannot both create a
                    // task and start the client.
                    if (_state == ConnectionState.Disconnected)
                    {
                        Log.Info("Start connection to billing service");

                        _state = ConnectionState.Connecting;

                        // RunContinuationsAsynchronously keeps awaiting callers from running
                        // inline on the thread that completes the task in the setup callback.
                        _connectionTcs = new TaskCompletionSource<BillingClientAdapter>(TaskCreationOptions.RunContinuationsAsynchronously);
                        // Besides logging, reading t.Exception marks the fault as observed.
                        _connectionTcs.Task.ContinueWith(t =>
                        {
                            Log.Warn($"Connection to BillingService have failed with exception. [{t.Exception}].");
                        }, TaskContinuationOptions.OnlyOnFaulted);

                        _client.StartConnection(_billingClientStateListener);
                    }
                }
            }
            else
            {
                Log.Warn($"Trying to start connection in state {_state}");
            }
        }

        /// <summary>
        /// Purchase updates are only logged here.
        /// </summary>
        private void OnPurchaseUpdated(BillingClientResult billingClientResult)
        {
            Log.Info($"Purchases updated in state = {_state}, billingClientResult = {billingClientResult}");
        }
    }
}

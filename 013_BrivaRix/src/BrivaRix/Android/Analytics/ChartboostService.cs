/*
 * Wraps the shared Chartboost SDK instance so that Android activity lifecycle events and
 * interstitial display reach it only when it is configured. OnCreate must run first, because it
 * sets IsEnabled from the app id and signature and then fetches and configures the shared
 * instance. While the service is disabled, every other method returns early, and OnBackPressed
 * returns false. Each SDK call sits in a try/catch that logs the exception under the calling
 * method's name and does not rethrow it.
 */
using System;
using Android.App;
using Com.Chartboost.Sdk;
using XLog;

namespace BrivaRix.Android.Analytics
{
    public class ChartboostService
    {
        private static readonly Logger Log = LogManager.Default.GetLogger(nameof(ChartboostService));

        /// <summary>
        /// Assigned only in OnCreate, so it stays null until OnCreate has run with a non-empty id
        /// and signature.
        /// </summary>
        private Chartboost _chartboost;

        public bool IsEnabled { get; set; }

        public void OpenSession()
        {
            if (!IsEnabled)
            {
                return;
            }

            try
            {
                _chartboost.StartSession();
            }
            catch (Exception e)
            {
                Log.Error(nameof(OpenSession), e);
            }
        }

        public void OnStop(Activity activity)
        {
            if (!IsEnabled)
            {
                return;
            }

            try
            {
                _chartboost.OnStop(activity);
            }
            catch (Exception e)
            {
                Log.Error(nameof(OnStop), e);
            }
        }

        public void OnStart(Activity activity)
        {
            if (!IsEnabled)
            {
                return;
            }

            try
            {
                _chartboost.OnStart(activity);
                // After forwarding the start event, OnStart also starts a session, so callers do
                // not need to call OpenSession separately after OnStart.
                OpenSession();
            }
            catch (Exception e)
            {
                Log.Error(nameof(OnStart), e);
            }
        }

        public void OnDestroy(Activity activity)
        {
            if (!IsEnabled)
            {
                return;
            }

            try
            {
                _chartboost.OnDestroy(activity);
            }
            catch (Exception e)
            {
                Log.Error(nameof(OnDestroy), e);
            }
        }

        /// <summary>
        /// Returns the SDK's own answer about the back press, and false when the service is
        /// disabled or the call throws.
        /// </summary>
        public bool OnBackPressed()
        {
            if (!IsEnabled)
            {
                return false;
            }

            try
            {
                return _chartboost.OnBackPressed();
            }
            catch (Exception e)
            {
                Log.Error(nameof(OnBackPressed), e);
                return false;
            }
        }

        public void ShowAds()
        {
            if (!IsEnabled)
            {
                return;
            }

            try
            {
                // The null-conditional operator makes this call do nothing if _chartboost was
                // never assigned.
                _chartboost?.ShowInterstitial();
            }
            catch (Exception e)
            {
                Log.Error(nameof(ShowAds), e);
            }
        }

        public void OnCreate(Activity activity, string appId, string appSignature)
        {
            // Both values must be non-empty for the service to be enabled. For example, an app id
            // with an empty signature leaves IsEnabled false, so every later call returns at once.
            IsEnabled = !string.IsNullOrEmpty(appId) && !string.IsNullOrEmpty(appSignature);
            if (!IsEnabled)
            {
                return;
            }

            try
            {
                _chartboost = Chartboost.SharedChartboost();
                _chartboost.AppID = appId;
                _chartboost.AppSignature = appSignature;
                _chartboost.ImpressionsUseActivities = true;
                _chartboost.OnCreate(activity, appId, appSignature, null);
            }
            catch (Exception e)
            {
                Log.Error(nameof(OnCreate), e);
            }
        }
    }
}

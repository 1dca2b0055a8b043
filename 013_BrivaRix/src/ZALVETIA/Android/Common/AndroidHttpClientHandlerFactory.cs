/*
 * Creates the HTTP message handler for Android, choosing the handler type by the device's SDK
 * level. The managed HttpClientHandler is used below API level 21, and the native
 * AndroidClientHandler is used from level 21 up.
 */
using System.Net.Http;
using Android.OS;
using Core.Http;
using Xamarin.Android.Net;
using XLog;

namespace ZALVETIA.Android.Common
{
    public class AndroidHttpClientHandlerFactory : IHttpMessageHandlerFactory
    {
        private static readonly Logger Log = LogManager.Default.GetLogger(nameof(AndroidHttpClientHandlerFactory));

        public bool IsProxySupported => true;

        public event System.Action<string> HandlerTypeChanged = c => { };

        public HttpMessageHandler Create()
        {
            Log.Info("Creating new AndroidHttpClientHandlerFactory");

            // For example, a device on API 19 gets HttpClientHandler, while a device on API 21 or
            // later gets AndroidClientHandler.
            if ((int)Build.VERSION.SdkInt < 21)
            {
                return new HttpClientHandler();
            }

            return new AndroidClientHandler();
        }

        public void SetHandlerType(string handlerType)
        {
        }
    }
}

/*
 * Connects WebView file-upload requests to a system file picker. OnShowFileChooser and the
 * Java-exported openFileChooser both store the WebView's callback and start an activity for result
 * with request code FileUploadResult. The hosting activity is expected to pass the picked value to
 * SetUploadResult, which hands it to the stored callback once and then clears it. Starting a new
 * picker first answers any still-pending callback with null.
 */
using System;
using Android.App;
using Android.Content;
using Android.Webkit;
using XLog;

namespace Browser.Ng.Android.WebClient
{
    internal class CustomWebChromeClient : WebChromeClient
    {
        /// <summary>
        /// Request code the hosting activity must match when routing its activity result to
        /// SetUploadResult.
        /// </summary>
        public const int FileUploadResult = 100;
        private static readonly Logger Log = LogManager.Default.GetLogger(nameof(CustomWebChromeClient));
        private readonly Activity _activity;
        /// <summary>
        /// Holds at most one pending callback; cleared once it is answered or when starting the
        /// picker fails.
        /// </summary>
        private IValueCallback _uploadCallBack;

        public CustomWebChromeClient(Activity activity)
        {
            _activity = activity;
        }

        public override bool OnShowFileChooser(
            WebView webView,
            IValueCallback? filePathCallback,
            FileChooserParams? fileChooserParams
        )
        {
            Log.Info("Start new intent to choose file");

            // Answers an earlier unanswered request with null before the new callback replaces it.
            SetUploadResult(null);
            _uploadCallBack = filePathCallback!;
            var intent = fileChooserParams!.CreateIntent();

            try
            {
                _activity.StartActivityForResult(intent, FileUploadResult);
            }
            catch (Exception ex)
            {
                Log.Error("Could not choose file", ex);
                _uploadCallBack = null;
                // Returning false tells WebView no chooser was shown; the callback is dropped
                // without being invoked.
                return false;
            }

            return true;
        }

        /// <summary>
        /// Exported to Java under this name so WebView can call it by name.
        /// </summary>
        [Java.Interop.Export("openFileChooser")]
        public void openFileChooser(
            IValueCallback uploadMsg,
            Java.Lang.String acceptType,
            Java.Lang.String capture
        )
        {
            SetUploadResult(null);
            _uploadCallBack = uploadMsg;

            var intent = new Intent(Intent.ActionGetContent);
            try
            {
                intent.AddCategory(Intent.CategoryOpenable);
                intent.SetType("*/*");
                _activity.StartActivityForResult(Intent.CreateChooser(intent, "File Chooser"), FileUploadResult);
            }
            catch (Exception)
            {
                // If the picker cannot be started the callback is dropped without being invoked.
                _uploadCallBack = null;
            }
        }

        /// <summary>
        /// A null value is passed on as well, which answers the callback with no file.
        /// </summary>
        public void SetUploadResult(Java.Lang.Object value)
        {
            if (_uploadCallBack != null)
            {
                _uploadCallBack.OnReceiveValue(value);
                _uploadCallBack = null;
            }
        }
    }
}

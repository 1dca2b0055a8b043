/*
 * Shows a yes/no exit dialog and returns the answer as a Task<bool>. Yes completes the task with
 * true, while No or cancelling the dialog completes it with false. Each callback is a
 * DialogEventListener wrapping a TrySetResult call.
 */
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using ZALVETIA.Common.Utils;

namespace ZALVETIA.Android.Common
{
    internal class AndroidApplicationExit : IApplicationExit
    {
        private readonly Context _context;

        public AndroidApplicationExit(Context context)
        {
            _context = context;
        }

        public Task<bool> PromptExit()
        {
            var tcs = new TaskCompletionSource<bool>();
            var alert = new AlertDialog.Builder(_context);
            alert.SetMessage(ApplicationExitHelper.MessageText);
            alert.SetTitle(ApplicationExitHelper.TitleText);
            // TrySetResult keeps a second callback, such as a cancel after a click, from throwing
            // once the task is complete.
            alert.SetPositiveButton(ApplicationExitHelper.YesText, new DialogEventListener(() => tcs.TrySetResult(true)));
            alert.SetNegativeButton(ApplicationExitHelper.NoText, new DialogEventListener(() => tcs.TrySetResult(false)));
            alert.SetCancelable(true);
            alert.SetOnCancelListener(new DialogEventListener(() => tcs.TrySetResult(false)));
            alert.Create().Show();
            // The task completes only when the user acts on the dialog; there is no timeout.
            return tcs.Task;
        }
    }
}

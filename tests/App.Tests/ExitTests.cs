/*
 * Checks that AndroidApplicationExit asks before leaving. PromptExit shows an alert dialog on the
 * activity and returns a task that stays pending until the dialog is answered. The task gives true
 * for the positive button, and false for the negative button or a cancel.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using ZALVETIA.Android.Common;
using ZALVETIA.Common.Utils;

namespace App.Tests
{
    public class ExitTests
    {
        /// <summary>
        /// Single fails if no dialog, or more than one, is showing for this activity, so each
        /// earlier prompt must have closed once answered.
        /// </summary>
        private static AlertDialog Shown(Activity activity) =>
            Dialog.Showing.OfType<AlertDialog>().Single(d => d.Context == activity);

        [Fact]
        public async Task ExitIsAskedAndOnlyYesLeavesTheGame()
        {
            var activity = new Activity();
            IApplicationExit exit = new AndroidApplicationExit(activity);

            var leave = exit.PromptExit();
            // The task stays pending while the dialog waits for an answer.
            Assert.False(leave.IsCompleted);
            Shown(activity).GetButton((int)DialogButtonType.Positive).PerformClick();
            Assert.True(await leave.WaitAsync(TimeSpan.FromSeconds(5)));

            var stay = exit.PromptExit();
            Shown(activity).GetButton((int)DialogButtonType.Negative).PerformClick();
            Assert.False(await stay.WaitAsync(TimeSpan.FromSeconds(5)));

            var back = exit.PromptExit();
            Shown(activity).Cancel();
            Assert.False(await back.WaitAsync(TimeSpan.FromSeconds(5)));
        }
    }
}

/*
 * Android game type that runs the shared game's termination and then calls the kill action
 * supplied at construction.
 */
using Slots.Common;
using ZALVETIA.Common.Bootstrapper;
using ZALVETIA.Common.Utils;
using Evtero;
using Evtero.Platform;
using System;
using Core.Utils;

namespace ZALVETIA.Android.Common
{
    public class AndroidSlotsGame : BrivaRixGame
    {
        private readonly Action _killApplication;

        public AndroidSlotsGame(IPlatform platform,
            BootstrapperBase bootstrapper,
            IApplicationExit applicationExit,
            Action killApplication)
            : base(platform, bootstrapper, applicationExit)
        {
            _killApplication = killApplication;
        }

        protected override void OnTerminate()
        {
            // The shared termination runs before the kill action, so it finishes before the
            // application is killed.
            base.OnTerminate();
            _killApplication();
        }
    }
}

/*
 * Declares the slot 398 builder as Slot315Builder with Slot398BuilderModule as its module. It adds
 * no registrations of its own, so its components and their order come from Slot315Builder. The
 * only slot-specific input it supplies is the module type.
 */
using ZALVETIA.Machines.Slot.BootstrapperModules;
using ZALVETIA.Machines.Shared.Popups.Extension.Maas;
using ZALVETIA.Machines.Shared.Popups.Paytable;
using ZALVETIA.Machines.Shared.Popups.StartSlot;
using ZALVETIA.Machines.Shared.Reels.ComponentQueries.ReelsPlayQuery;
using ZALVETIA.Machines.Slot.Footer;
using ZALVETIA.Machines.Shared.Slot.Factory;
using ZALVETIA.Machines.Shared.Slot.Factory.Components;
using ZALVETIA.Machines.Slot.EnvironmentComponents;
using ZALVETIA.Machines.Slot.Slot.Slot317.ClosingAnimations;
using ZALVETIA.Machines.Slot.Slot.Slot317.Module;
using ZALVETIA.Machines.Slot.Slot.Slot317.ReSpins.BeforeAfter;
using ZALVETIA.Machines.Slot.Slot.Slot317.ReSpins.StickyIcons;
using ZALVETIA.Machines.Slot.Slot.Slot317.ReSpins.WinStopAnimation.WildFeaturesReelSpin;
using ZALVETIA.Machines.Slot.Slot.Slot361.Footer;
using ZALVETIA.Machines.Slot.Slot.Slot361.FooterIndicator;
using ZALVETIA.Machines.Slot.Slot.Slot361.Module;
using ZALVETIA.Machines.Slot.Slot.Slot392.Footer;
using ZALVETIA.Machines.Slot.Slot.Slot396.Maas.Module;
using ZALVETIA.Machines.Slot.Slot.Slot398.Footer;
using ZALVETIA.Machines.Slot.Slot.Slot398.ReelEngine;
using ZALVETIA.Machines.Slot.Slot.Slot398.Reel;
using ZALVETIA.Machines.Slot.Slot.Slot398.Reel.Animator;
using ZALVETIA.Machines.Slot.Slot.Slot398.Reel.Behavior;
using ZALVETIA.Machines.Slot.Slot.Slot398.Reel.Behavior.State;
using ZALVETIA.Machines.Slot.Slot.Slot398.Reel.View;
using ZALVETIA.Machines.Slot.Slot.Slot398.SlotSegment.ReelsAnimations.WinAnimations;
using ZALVETIA.Machines.Slot.Slot.Slot398.Window;
using Evtero.Scene.Shared.Reels.Animator;
using Evtero.Scene.Shared.Reels.Behavior;
using Evtero.Scene.V3.Reels.View;
using Evtero.Scene.V3.ReelsEngine;
using Evtero.Scene.V3.ReelsFactory;
using Evtero.Scene.V3.ReelsSkinActivator;
using Evtero.Scene.V3.Window;
using XLog;

namespace ZALVETIA.Machines.Slot.Factory.Components
{
    /// <summary>
    /// Slot 398 builder.
    /// </summary>
    public class Slot398Builder : Slot315Builder<Slot398BuilderModule>
    {
        /// <summary>
        /// Passes the bootstrapper straight to Slot315Builder; no other setup happens here.
        /// </summary>
        public Slot398Builder(SlotBootstrapper bootstrapper) : base(bootstrapper)
        {
        }
    }
}

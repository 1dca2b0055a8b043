/*
 * Builds machine 175's reel stop for every kind of spin. The regular, scatter, free spin and bonus
 * animation components each override CreateSlotStopAction to call Slot175SlotStopAction.Create.
 * Create builds a slot stop action from the environment's reel engine, the response's view reels,
 * the game config's anticipation config and the first anticipator activator. That action makes one
 * Slot175SingleReelStopAction for each reel. Each single reel stop works as the framework's,
 * except that its speed-up is a Slot175ChangeVelocityForReelAction.
 */
using System.Collections.Generic;
using System.Linq;
using Evtero;
using Evtero.Actions.Interval;
using ReelsEngine;
using ReelsEngine.BaseGame.Config;
using ReelsEngine.BaseGame.ReelNetAPI;
using ZALVETIA.Machines.Slot.Actions.Lines.Animations;
using ZALVETIA.Machines.Slot.Actions.Stop;
using ZALVETIA.Machines.Slot.EnvironmentComponents;

namespace ZALVETIA.Machines.Slot.Slot.Slot175.Animations
{
    /// <summary>One of 175's reels stops as the framework's, speeding up through its own velocity action.</summary>
    internal class Slot175SingleReelStopAction : SingleReelStopAction
    {
        /// <summary>
        /// Passes every argument to the base unchanged; this class differs from the framework's
        /// reel stop only in CreateAccelerationAction.
        /// </summary>
        public Slot175SingleReelStopAction(ReelEngine engine, int reelId, IList<int> iconsOnReel, int stopDelay, bool showAnticipation,
            IAnticipationConfig config, bool accelerateReel, IReelSoundModel sounds, IReelAnimationActivator anticipatorActivator)
            : base(engine, reelId, iconsOnReel, stopDelay, showAnticipation, config, accelerateReel, sounds, anticipatorActivator)
        {
        }

        /// <summary>
        /// Returns 175's own velocity action for this reel in place of the base's, taking the
        /// target velocity it is given.
        /// </summary>
        protected override AbstractIntervalAction CreateAccelerationAction(Vector2D velocity)
        {
            // The change of velocity lasts the anticipation config's AcceleratedDuration, the same
            // for every reel.
            return new Slot175ChangeVelocityForReelAction(_engine, _reelId, velocity, _config.AcceleratedDuration);
        }
    }

    /// <summary>175's reels stop on the response, each through <see cref="Slot175SingleReelStopAction"/>.</summary>
    internal class Slot175SlotStopAction : SlotStopAction
    {
        /// <summary>
        /// Keeps all state in the base, where CreateReelStopAction reads it back as Engine,
        /// ViewReels, AnticipationConfig, Sounds and AnticipatorActivator.
        /// </summary>
        public Slot175SlotStopAction(ReelEngine engine, List<List<int>> viewReels, ISpinConfig spinConfig, IAnticipationConfig anticipationConfig,
            IReelSoundModel sounds, IReelAnimationActivator anticipatorActivator)
            : base(engine, viewReels, spinConfig, anticipationConfig, sounds, anticipatorActivator)
        {
        }

        /// <summary>
        /// Called with a reel index. ViewReels[reel] is that reel's icon column from the response,
        /// so the index must be below the response's reel count.
        /// </summary>
        protected override AbstractIntervalAction CreateReelStopAction(int reel, ReelStopParams parameters)
        {
            // Delay, ShowAnticipator and AddAccelerationFromNextReel come from the per-reel
            // parameters; the anticipation config, sounds and activator are the same for all
            // reels.
            return new Slot175SingleReelStopAction(Engine, reel, ViewReels[reel], parameters.Delay, parameters.ShowAnticipator,
                AnticipationConfig, parameters.AddAccelerationFromNextReel, Sounds, AnticipatorActivator);
        }

        /// <summary>The stop of 175's reels on the response.</summary>
        internal static AbstractIntervalAction Create(MachineEnvironment environment, SpinResponse response, ISpinConfig spinConfig,
            IReelSoundModel soundModel)
        {
            // FirstOrDefault means only the first anticipator activator is used. If the
            // environment has none, null goes on to the stop action.
            return new Slot175SlotStopAction(environment.ReelEngine, response.ViewReels, spinConfig,
                environment.GameConfig.AnticipationConfig, soundModel, environment.AnticipatorActivator.FirstOrDefault());
        }
    }

    /// <summary>175's regular spins: its reels stop through <see cref="Slot175SlotStopAction"/>.</summary>
    internal class Slot175RegularSpinAnimationComponent : RegularSpinAnimationComponent
    {
        /// <summary>
        /// The regular spin's config and sound model arrive as parameters and are passed through to
        /// Create unchanged.
        /// </summary>
        protected override AbstractIntervalAction CreateSlotStopAction(SpinResponse response, ISpinConfig spinConfig, IReelSoundModel soundModel)
        {
            return Slot175SlotStopAction.Create(MachineEnvironment, response, spinConfig, soundModel);
        }
    }

    /// <summary>175's scatter spins: its reels stop as its regular spins'.</summary>
    internal class Slot175ScatterAnimationComponent : ScatterAnimationComponent
    {
        protected override AbstractIntervalAction CreateSlotStopAction(SpinResponse response, ISpinConfig spinConfig, IReelSoundModel soundModel)
        {
            // Scatter spins share the regular spin's stop through the same factory.
            return Slot175SlotStopAction.Create(MachineEnvironment, response, spinConfig, soundModel);
        }
    }

    /// <summary>175's free spins: its reels stop as its regular spins' (on the free spins' config and sounds).</summary>
    internal class Slot175FreeSpinAnimationComponent : FreeSpinAnimationComponent
    {
        protected override AbstractIntervalAction CreateSlotStopAction(SpinResponse response, ISpinConfig spinConfig, IReelSoundModel soundModel)
        {
            // The free spins' own spin config and sound model come in as arguments, so only those
            // differ from the regular stop.
            return Slot175SlotStopAction.Create(MachineEnvironment, response, spinConfig, soundModel);
        }
    }

    /// <summary>175's bonus spins: its reels stop as its regular spins'.</summary>
    internal class Slot175BonusAnimationComponent : BonusAnimationComponent
    {
        protected override AbstractIntervalAction CreateSlotStopAction(SpinResponse response, ISpinConfig spinConfig, IReelSoundModel soundModel)
        {
            // Bonus spins also build their stop through Create.
            return Slot175SlotStopAction.Create(MachineEnvironment, response, spinConfig, soundModel);
        }
    }
}

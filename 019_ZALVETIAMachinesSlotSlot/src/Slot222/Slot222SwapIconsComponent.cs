/*
 * Runs after the reels stop. If every icon on the third reel is the first configured wild, each
 * replaceable icon in the result becomes the first Normal landing icon through this sequence: a
 * sound, one substitution per icon with a transition animation, a wait of one transition length, a
 * write of the new id into every stopped entity, and removal of the substitute entities.
 * Afterwards, any multiplier, scatter or jackpot landing icons in the result have their middle
 * positions published in one RocksDeletedEvent. Initialize must run before Run, because it creates
 * the launcher and reads the sound, reel engine and transition length.
 */
namespace ZALVETIA.Machines.Slot.Slot.Slot222
{
    using System.Collections.Generic;
    using System.Linq;
    using ZALVETIA.Machines.Shared.Slot.SlotCommon.Slot222.Config;
    using ZALVETIA.Machines.Slot.Components;
    using ZALVETIA.Machines.Slot.Components.LandingAnimator;
    using ZALVETIA.Machines.Slot.ReelEngineExtentions;
    using ZALVETIA.Machines.Slot.Slot.Slot213.Events;
    using Evtero;
    using Evtero.Actions;
    using Evtero.Actions.Interval;
    using Evtero.Components;
    using ReelsEngine;
    using ReelsEngine.BaseGame;
    using ReelsEngine.Components;
    using Slots.Common.Utils;
    using Evtero.Entities;
    using ReelsEngine.V2ToV3Migration;
    using Slots.Common.API.Model.Machine;
    using ZALVETIA.Machines.Slot.Events;

    public class Slot222SwapIconsComponent : SlotComponent, IRunnerComponent
    {
        private const int MiddleReelIndex = 2;
        /// <summary>
        /// First Normal landing icon id. Every replaced icon becomes this id, and this id's
        /// transition length sets the wait.
        /// </summary>
        private readonly int _substituteIconId;
        private readonly ILandingIconsConfig _landingIconsConfig;
        private readonly ISlot222ReplaceableIcons _replaceableIcons;
        private int _transformationActionDuration;

        private ActionLauncher _actionLauncher;
        private ReelEngine _reelEngine;
        private Index _drawableIndex;
        private ISoundPlayerWrapper _transformationSound;

        public Slot222SwapIconsComponent(
            ILandingIconsConfig landingIconsConfig,
            ISlot222ReplaceableIcons replaceableIcons)
        {
            this._replaceableIcons = replaceableIcons;
            this._landingIconsConfig = landingIconsConfig;
            this._substituteIconId = landingIconsConfig.LandingIcons[LandingIconType.Normal].First();
        }

        public override void Initialize()
        {
            base.Initialize();

            this._transformationSound = this.MachineEnvironment.SoundsScene.FindById<GameComponent>("icon_landing_20_sound").ToSoundWrapper();

            this._actionLauncher = new ActionLauncher(this.MachineEnvironment.Game.FramePulse, this.MachineEnvironment.CancellationTokenSource);
            this._reelEngine = this.MachineEnvironment.ReelEngine;
            this._drawableIndex = this._reelEngine.EntitiesEngine.GetComponentIndex(ComponentNames.DrawableIndex);
            // Milliseconds, truncated to int. This requires the substitute icon to define a
            // "transition" action, or the lookup fails.
            this._transformationActionDuration = (int)this.MachineEnvironment.IconModel.Icon(this._substituteIconId).GetActions()["transition"].DurationInMilliseconds;
        }

        public async void Run(Awaiter<bool> awaiter)
        {
            // The reference is held across the awaited swap, so whoever waits on the awaiter
            // cannot continue until Release below.
            awaiter.AddRef();

            // Index 2 is the third reel. The swap only happens when every icon on it equals the
            // first Wild landing id.
            if (CurrentResponse.ViewReels[2].TrueForAll(x => x == this._landingIconsConfig.LandingIcons[LandingIconType.Wild].First()))
            {
                await this._actionLauncher.StartActionAsync(SwapIcons());
            }

            // Checked after the swap finishes, on the same response.
            var flyingIcons = this.CurrentResponse.FindIcons(this.GetFlyingIconIds());

            if (flyingIcons.Count > 0)
            {
                this.GetFlyParticlesAction(flyingIcons);
            }

            awaiter.Release();
        }

        /// <summary>
        /// Concatenates the multiplier ids, then scatter ids, then jackpot ids.
        /// </summary>
        private List<int> GetFlyingIconIds()
        {
            return _landingIconsConfig.LandingIcons[LandingIconType.Multiplier]
                .Concat(_landingIconsConfig.LandingIcons[LandingIconType.Scatter])
                .Concat(_landingIconsConfig.LandingIcons[LandingIconType.Jackpot]).ToList();
        }

        /// <summary>
        /// Despite its name, this returns nothing and sends one event with the middle screen
        /// position of each flying icon, in the order FindIcons returned them.
        /// </summary>
        private void GetFlyParticlesAction(IList<IconIndex> flyingIconList)
        {
            List<Vector2D> iconPositionList = flyingIconList
                    .Select(i => this._reelEngine.GetIconMiddlePosition(i))
                    .ToList();

            MachineEnvironment.EventAggregator.SendMessage(new RocksDeletedEvent(iconPositionList));
        }

        private AbstractIntervalAction SwapIcons()
        {
            IList<IconIndex> icons = this.CurrentResponse.FindIcons(this._replaceableIcons.ReplaceableIconIds);

            // A zero-length action still gives Run something to await when no replaceable icon
            // landed.
            if (icons.Count == 0)
            {
                return new EmptyIntervalAction(0);
            }

            return GetSwapAnimation(icons);
        }

        private AbstractIntervalAction GetSwapAnimation(IList<IconIndex> iconList)
        {
            var parAnimList = new List<FuncIntervalAction>();
            var seqAnimList = new List<FuncIntervalAction>();

            var soundAction = new FuncIntervalAction(() => this._transformationSound.Play());

            foreach (var icon in iconList)
            {
                // Each lambda captures its own icon, because the foreach variable is per
                // iteration. The substitutions therefore run one after another in result order.
                seqAnimList.Add(new FuncIntervalAction(() => this._reelEngine.SubstituteEntity(icon.Reel, icon.Line, icon.DrawableIndex, this._substituteIconId, true, "transition")));

                // The stopped entity is looked up now, while the animation is built, not when the
                // action runs.
                var entity = this._reelEngine.GetStopedEntity(icon.Reel, icon.Line);

                parAnimList.Add(new FuncIntervalAction(() =>
                {
                    // Writes the substitute id into the stopped entity itself, so the entity
                    // carries the new icon once the substitute entities are removed at the end.
                    entity.Set<int>(this._drawableIndex, this._substituteIconId);
                }));
            }

            var waiter = new EmptyIntervalAction(this._transformationActionDuration);

            var removeSubstitutesAction = new FuncIntervalAction(() => this._reelEngine.EntitiesEngine.RemoveEntitiesByFilter(SubstituteSystem.SubstituteMarker));

            // Order: sound, substitutions in sequence, one transition-length pause, all id writes
            // together, then cleanup. Example: three icons with a 500 ms transition give three
            // substitutions, a single 500 ms pause, then three writes at once.
            return new SequenceInterval(
                soundAction,
                new SequenceInterval(seqAnimList),
                waiter,
                new ParallelInterval(parAnimList),
                removeSubstitutesAction);
        }

        public override void Dispose()
        {
            // Null-conditional because Initialize may never have created the launcher.
            this._actionLauncher?.Dispose();

            base.Dispose();
        }
    }
}

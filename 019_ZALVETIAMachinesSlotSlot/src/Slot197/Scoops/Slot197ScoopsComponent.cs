/*
 * Draws the ice-cream icons on the respin reels and animates the scoops, falling ice creams and
 * wheel prizes for each spin result. Run keeps an awaiter referenced while it plays, in order:
 * falling ice creams, scoops on each winning reel, then prize animations. After that it hides the
 * scoops, pins sticky ice creams, or clears the pinned ones. The fallen-icon list comes in through
 * the IconsReplaced handler and is used up by the next Run or UpdateAsync. UpdateAsync redraws the
 * current ice creams and the sticky ones without any scoop or prize animation.
 */
namespace ZALVETIA.Machines.Slot.Slot.Slot197.Scoops
{
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading.Tasks;

    using Evtero.Entities;
    using Evtero.Ext;
    using Evtero.Scene.V2;

    using ReelsEngine;
    using ReelsEngine.Components;

    using Shared.Slot.SlotCommon;

    using ZALVETIA.Machines.Minigame;
    using ZALVETIA.Machines.Slot.Components;

    using MultiEngine;
    using MultiEngine.ActivityDetectors.ReSpins;

    using ZALVETIA.Machines.Slot.ReelEngineExtentions;

    using WheelFeature;

    using Slots.Common.API.Model.Machine;
    using Slots.Common.Utils;

    using Events = Slots.Common.Events;

    internal class Slot197ScoopsComponent : ListenerSlotComponent, IRunnerComponent, Slots.Common.IListener<Slot197Events.IconsReplaced>, IUpdatableComponent
    {
        /// <summary>
        /// Filled by the IconsReplaced handler, and cleared once Run or UpdateAsync has animated
        /// it.
        /// </summary>
        private readonly List<Slot197FallenIcon> _fallenIcons = new List<Slot197FallenIcon>();

        /// <summary>
        /// Ice-cream icons found in the current response's view, rebuilt at the start of every Run.
        /// </summary>
        private readonly List<ReplaceableIcon> _icecreamList = new List<ReplaceableIcon>();

        /// <summary>
        /// Ice creams pinned on the reels while stickies are active; at most one entry per
        /// position.
        /// </summary>
        private readonly List<ReplaceableIcon> _fixedIcecreams = new List<ReplaceableIcon>();

        private readonly ReplaceableIconFactory _iconFactory = new ReplaceableIconFactory(5);

        private readonly Slot197PrizeStateHelper _helper;

        private readonly Slot197Config _config;

        private Slot197ScoopsController _scoopsController;

        private Slot197PrizeAnimationController _prizeController;

        private readonly IActivityReSpinDetector _detector;

        public Slot197ScoopsComponent(Slot197PrizeStateHelper helper, Slot197Config config, IActivityReSpinDetector detector)
        {
            _helper = helper;
            _config = config;
            _detector = detector;
        }

        private int ReelCount => MachineEnvironment.ReelConfig.ReelCount;

        /// <summary>
        /// The respin engine is the first entry of RespinEngineIndexes; reel stop events are only
        /// observed on that engine.
        /// </summary>
        private ReelEngine RespinEngine => ((MultiEngineMachineEnvironment)MachineEnvironment).MultiReelEngines.ReelEngines[Slot197Constants.RespinEngineIndexes[0]];

        /// <summary>
        /// All three conditions must hold: the sticky index list is non-null and non-empty, and at
        /// least one respin remains.
        /// </summary>
        private bool IsStickyActive => CurrentResponse.StickyIndexes != null && CurrentResponse.StickyIndexes.Count > 0 && CurrentResponse.ReSpinCount > 0;

        public override void Subscribe()
        {
            base.Subscribe();
            RespinEngine.ReelStoped += OnReelStopped;
        }

        public override void Unsubscribe()
        {
            RespinEngine.ReelStoped -= OnReelStopped;
            base.Unsubscribe();
        }

        public override void Initialize()
        {
            base.Initialize();

            _scoopsController = new Slot197ScoopsController(MachineEnvironment.SlotScene as SceneObject, MachineEnvironment.CancellationTokenSource, _config);
            _scoopsController.Initialize();

            _prizeController = new Slot197PrizeAnimationController(MachineEnvironment.SlotScene as SceneObject, MachineEnvironment.CancellationTokenSource);
            _prizeController.Initialize();
        }

        public async void Run(Awaiter<bool> awaiter)
        {
            _icecreamList.Clear();
            _icecreamList.AddRange(GetIcecreams(CurrentResponse.ViewReels).ToList());

            // On the first respin the method returns before AddRef, so the awaiter is never held
            // and no animation plays.
            if (_detector.IsFirstReSpin(CurrentResponse, PreviousResponse))
            {
                return;
            }

            awaiter.AddRef();

            await ShowFallenIcecreamsAsync(_fallenIcons);

            var winReels = GetWinReelIndexes().ToList();
            if (winReels.Any())
            {
                var animations = new List<Task>();
                foreach (var reelIndex in winReels)
                {
                    animations.Add(_scoopsController.ShowScoopAsync(_icecreamList, reelIndex));
                }

                // Continues when all scoop animations have ended.
                await Task.WhenAll(animations);

                animations.Clear();
                foreach (var reelIndex in winReels)
                {
                    var prize = GetWheelPrize(reelIndex);
                    var state = _helper.GetStateFromPrize(prize);
                    animations.Add(_prizeController.ShowAnimationAsync(reelIndex, state, prize.Value.ToShortenedString()));
                }

                // Goes on as soon as any one prize animation completes; the others keep playing
                // while the scoops are hidden.
                await Task.WhenAny(animations);

                HideScoops(winReels, _icecreamList);

                // A win ends the sticky set, so pinned ice creams are forgotten here without
                // calling ClearScoops a second time.
                _fixedIcecreams.Clear();
            }
            else if (IsStickyActive)
            {
                FixIcecreams(_icecreamList);
            }
            else
            {
                ClearFixedIcecreams();
            }

            awaiter.Release();

            // Fallen icons are kept when the run was cancelled, so a later UpdateAsync can still
            // replay them.
            if (!_fallenIcons.IsNullOrEmpty() && !MachineEnvironment.CancellationTokenSource.IsCancellationRequested)
            {
                _fallenIcons.Clear();
                _scoopsController.ClearFallenIcons();
            }
        }

        private void HideScoops(IList<int> winReels, IList<ReplaceableIcon> icecreamList)
        {
            // When cancelled, the scoops stay shown and ScoopsAnimationFinished is not sent.
            if (MachineEnvironment.CancellationTokenSource.IsCancellationRequested)
            {
                return;
            }

            foreach (var reelIndex in winReels)
            {
                _scoopsController.HideScoop(icecreamList, reelIndex);
            }

            // While stickies are active the remaining scoops stay on screen for the next respin.
            if (!IsStickyActive)
            {
                _scoopsController.ClearScoops();
            }

            MachineEnvironment.EventAggregator.SendMessage<Slot197Events.ScoopsAnimationFinished>();
        }

        /// <summary>
        /// Puts the given icon on each fallen ice cream's source cell, waits for the fall
        /// animation, then removes every substituted entity from all active engines. An empty or
        /// null list does nothing.
        /// </summary>
        private async Task ShowFallenIcecreamsAsync(IList<Slot197FallenIcon> fallenList)
        {
            if (fallenList.IsNullOrEmpty())
            {
                return;
            }

            foreach (var icecream in fallenList)
            {
                var substitutedIcon = _iconFactory.Create(icecream.PostionFrom, 14);
                SubstituteIcon(substitutedIcon);
            }

            await _scoopsController.FallAsync(fallenList);

            RemoveSubstitutedIcons();
        }

        /// <summary>
        /// Yields reel indexes lazily. Wheel prizes are offset by one, so reel 0 reads prize entry
        /// 1 and reel 4 reads entry 5.
        /// </summary>
        private IEnumerable<int> GetWinReelIndexes()
        {
            var prizes = CurrentResponse.GetWheelFeature();

            for (var reel = 0; reel < ReelCount; reel++)
            {
                if (prizes[reel + 1].Won)
                {
                    yield return reel;
                }
            }
        }

        private WheelPrize GetWheelPrize(int reel)
        {
            return CurrentResponse.GetWheelFeature()[reel + 1];
        }

        /// <summary>
        /// For each sticky position, an ice cream that fell onto that cell wins over the one in the
        /// view list. First throws InvalidOperationException if neither has an icon at that
        /// position. Positions that are already pinned are skipped, so repeated respins never draw
        /// the same cell twice.
        /// </summary>
        private void FixIcecreams(IList<ReplaceableIcon> iconList)
        {
            foreach (var position in CurrentResponse.StickyIndexes)
            {
                var fallenIcon = _fallenIcons.FirstOrDefault(x => x.PostionTo == position);
                var icon = fallenIcon != null ? _iconFactory.Create(position, fallenIcon.IconId) : iconList.First(x => x.Position == position);

                if (_fixedIcecreams.All(x => x.Position != icon.Position))
                {
                    _fixedIcecreams.Add(icon);
                    _scoopsController.ShowIcecreamOnReel(icon);
                }
            }
        }

        private void SubstituteIcon(ReplaceableIcon substitutedIcon)
        {
            // The engine is chosen as LineId + 1, and only row 0 of ReelId is replaced.
            ReelEngine reelEngine = ((MultiEngineMachineEnvironment)MachineEnvironment).MultiReelEngines.ReelEngines[substitutedIcon.LineId + 1];
            var stopedSubstituteEntity = reelEngine.GetStopedEntity(substitutedIcon.ReelId, 0);
            var index = reelEngine.GetStopedIconIndex(substitutedIcon.ReelId, 0);
            reelEngine.SubstituteEntity(substitutedIcon.ReelId, 0, index, substitutedIcon.IconId, false);
            // The DrawableIndex component is also set on the stopped entity, so the drawn icon
            // matches the substituted id.
            Index stopedDrawableIndicesIndex = reelEngine.EntitiesEngine.GetComponentIndex(ComponentNames.DrawableIndex);
            stopedSubstituteEntity.Set(stopedDrawableIndicesIndex, substitutedIcon.IconId);
        }

        private void RemoveSubstitutedIcons()
        {
            foreach (var engine in ((MultiEngineMachineEnvironment)MachineEnvironment).MultiReelEngines.ReelEngines.Where(engine => engine.Active))
            {
                engine.StopAllAnimations();
                engine.EntitiesEngine.RemoveEntitiesByFilter(SubstituteSystem.SubstituteMarker);
            }
        }

        private void ClearFixedIcecreams()
        {
            if (!_fixedIcecreams.IsNullOrEmpty())
            {
                _fixedIcecreams.Clear();
                _scoopsController.ClearScoops();
            }
        }

        /// <summary>
        /// Walks cells 0 to 19 in row-major order. With five reels, cell 7 maps to reel 7 % 5 = 2
        /// and row 7 / 5 = 1.
        /// </summary>
        private IEnumerable<ReplaceableIcon> GetIcecreams(List<List<int>> viewReels)
        {
            for (int cell = 0; cell < 20; ++cell)
            {
                var reel = cell % ReelCount;
                var position = cell / ReelCount;
                var iconId = viewReels[reel][position];
                if (Slot197Constants.IcecreamIconIds.Contains(iconId))
                {
                    yield return _iconFactory.Create(reel, position, iconId);
                }
            }
        }

        /// <summary>
        /// Replaces any earlier fallen icons rather than adding to them.
        /// </summary>
        public void Handle(Slot197Events.IconsReplaced message)
        {
            _fallenIcons.Clear();
            _fallenIcons.AddRange(message.Icons);
        }

        /// <summary>
        /// Pins icons at the sticky positions whether or not IsStickyActive holds.
        /// </summary>
        public async Task UpdateAsync()
        {
            foreach (var scoop in _icecreamList)
            {
                _scoopsController.ShowIcecreamOnReel(scoop);
            }

            await ShowFallenIcecreamsAsync(_fallenIcons);
            FixIcecreams(_icecreamList);

            _fallenIcons.Clear();
            _scoopsController.ClearFallenIcons();
        }

        /// <summary>
        /// Plays the hit sound only when the stopped reel now holds more ice creams than the same
        /// reel held in the previous response; for example, two now against one before.
        /// </summary>
        private void OnReelStopped(int reelIndex)
        {
            var iconsCount = CurrentResponse.ViewReels[reelIndex].Count(x => Slot197Constants.IcecreamIconIds.Contains(x));
            var prevIconsCount = PreviousResponse.ViewReels[reelIndex].Count(x => Slot197Constants.IcecreamIconIds.Contains(x));
            if (iconsCount > prevIconsCount)
            {
                _scoopsController.PlayHitSound();
            }
        }

        public override void Dispose()
        {
            // Null-conditional because Dispose can run before Initialize has created the
            // controller.
            _scoopsController?.Dispose();
            base.Dispose();
        }
    }
}

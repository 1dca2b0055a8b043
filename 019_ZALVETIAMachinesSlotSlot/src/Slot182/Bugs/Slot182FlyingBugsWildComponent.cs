/*
 * Keeps sticky bug wilds across spins and animates them. When a request's response arrives, every
 * icon id in SubstitutedIconIds is recorded as a ReplaceableIcon and overwritten in ViewReels with
 * a substitute id, so the reels stop on substitutes. On entering Stop, the bugs leave their old
 * sticky cells and move to the new StickyIndexes; after the stop, the recorded ids are written
 * back into ViewReels. Run then animates each recorded icon, swaps the stopped reel entities to
 * the real ids and awaits the change sound. Bug state is cleared on a bet change, a free-spin win
 * or End.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using ZALVETIA.Machines.Shared.Slot.SlotCommon;
using ZALVETIA.Machines.Shared.Slot.SlotCommon.Slot182;
using ZALVETIA.Machines.Slot.Slot.Slot182.ChangeBet;
using ZALVETIA.Machines.Slot.Components;
using ZALVETIA.Machines.Slot.SlotCommon;
using ZALVETIA.Machines.Slot.SlotCommon.Slot134;
using Evtero.Scene.V2;
using ReelsEngine;
using ReelsEngine.BaseGame.GameStateMachine.States;
using ReelsEngine.BaseGame.ReelNetAPI;
using Slots.Common;
using ZALVETIA.Machines.Slot.ReelEngineExtentions;
using Evtero.Utils;
using static ReelsEngine.EventArgs.FreeSpins;
using ZALVETIA.Machines.Slot.Events;
using ReelsEngine.Components;

namespace ZALVETIA.Machines.Slot.Slot.Slot182.Bugs
{
    internal class Slot182FlyingBugsWildComponent : ListenerSlotComponent, IRunnerComponent, IListener<Slot182Events.ChangeBet>, IListener<BonusEndEvents.FreeSpinWin>, IListener<End>
    {
        /// <summary>
        /// Positions taken from the response's StickyIndexes where bugs currently sit; they are
        /// passed to the controller for showing and for leave animations.
        /// </summary>
        private readonly IList<int> _bugsOnReels = new List<int>();
        /// <summary>
        /// Cells directly below a bug spawn icon, each created with icon id 20; rebuilt on every
        /// response.
        /// </summary>
        private readonly IList<ReplaceableIcon> _bugsFromLighter = new List<ReplaceableIcon>();
        /// <summary>
        /// Cells whose real icon id was taken out of ViewReels. Run swaps these cells to the real
        /// ids, and after Stop they are written back into the response.
        /// </summary>
        private readonly IList<ReplaceableIcon> _replaceableIcons = new List<ReplaceableIcon>();
        private readonly ReplaceableIconFactory _iconFactory = new ReplaceableIconFactory(5);
        private IMovableIconsController _bugsController;
        private readonly Slot182Config _slotConfig;
        private readonly RandomIconHelper _randomIconHelper = new RandomIconHelper(4, 8);

        private Slot182ChangeBetHelper _changeBetHelper;
        /// <summary>
        /// Limits BugsFly to the first Stop entry after each MakeRequest entry.
        /// </summary>
        private bool _isBugsFlying;
        /// <summary>
        /// Bet id of the last initial game or completed stop; a different BetManager.BetId at
        /// request time means the bet changed.
        /// </summary>
        private int _lastBetId;

        public Slot182FlyingBugsWildComponent(Slot182Config slotConfig)
        {
            _slotConfig = slotConfig;
        }

        public override void Initialize()
        {
            _changeBetHelper = new Slot182ChangeBetHelper(MachineEnvironment, GameStateMachine);
            _bugsController = new FlyingBugsController(MachineEnvironment.SlotScene as SceneObject, new FlyingBugsNameConvention(), _slotConfig.FlyFromLighterDuration);
            _bugsController.Initialize();
        }

        public override void Subscribe()
        {
            base.Subscribe();
            GameStateMachine.Stop.ParamedEntered += StopOnParamedEntered;
            GameStateMachine.Stop.ParamedEntering += StopOnParamedEntering;
            GameStateMachine.InitGame.ParamedEntered += InitGameParamedEntered;
            GameStateMachine.MakeRequest.ParamedEntered += MakeRequestOnParamedEntered;
            GameStateMachine.MakeRequest.ParamedEntering += MakeRequestOnParamedEntering;
        }

        public override void Unsubscribe()
        {
            if (GameStateMachine != null)
            {
                GameStateMachine.Stop.ParamedEntered -= StopOnParamedEntered;
                GameStateMachine.Stop.ParamedEntering -= StopOnParamedEntering;
                GameStateMachine.InitGame.ParamedEntered -= InitGameParamedEntered;
                GameStateMachine.MakeRequest.ParamedEntered -= MakeRequestOnParamedEntered;
                GameStateMachine.MakeRequest.ParamedEntering -= MakeRequestOnParamedEntering;
            }
            base.Unsubscribe();
        }

        public bool IsActive(List<int> stickies)
        {
            // A null or empty list means there are no sticky bugs.
            return stickies != null && stickies.Count != 0;
        }

        private void InitGameParamedEntered(SpinResponse current, SpinResponse previous)
        {
            // After a restore, a bet that differs from the restored one raises the change-bet
            // popup.
            _lastBetId = current.Bet.Id;
            if (MachineEnvironment.BetManager.BetId != _lastBetId)
                _changeBetHelper.SetPopupUprise();

            if (!IsActive(current.StickyIndexes))
                return;

            // Each restored sticky cell becomes a bug on the reels and a replaceable icon with id
            // 13, to be swapped in by a later Run.
            foreach (var position in current.StickyIndexes)
            {
                _bugsOnReels.Add(position);
                _replaceableIcons.Add(_iconFactory.Create(position, 13));
            }
        }

        private void MakeRequestOnParamedEntering(SpinResponse current, SpinResponse previous)
        {
            // A bet change since the last stop drops all bugs before this spin starts.
            if (MachineEnvironment.BetManager.BetId != _lastBetId)
                RemoveBugs(); 

            // current may be null here, so the null-conditional makes IsActive return false; the
            // controller shows whatever is left in _bugsOnReels, which is empty after a bet
            // change.
            if (IsActive(current?.StickyIndexes))
                _bugsController.ShowIconsOnPosition(_bugsOnReels);

            _isBugsFlying = false;
        }

        private void MakeRequestOnParamedEntered(SpinResponse current, SpinResponse previous)
        {
            // The order matters: DetectLighterBugs still sees the unsubstituted ViewReels and the
            // replaceable icons from the previous response, because SetRandomIcons clears and
            // rebuilds them afterwards.
            DetectLighterBugs(current.ViewReels);
            SetRandomIcons(current, _replaceableIcons);
        }

        private void StopOnParamedEntering(SpinResponse current, SpinResponse previous)
        {
            if (!_isBugsFlying)
            {
                _isBugsFlying = true;
                BugsFly(current);
            }
        }

        private void StopOnParamedEntered(SpinResponse current, SpinResponse previous)
        {
            // The real ids are restored into the response only once the reels have stopped on the
            // substitutes.
            UpateViewReels(current, _replaceableIcons);
            _lastBetId = current.Bet.Id;
            // Recording the bet here makes the next request compare against the bet that was
            // actually spun.
            _changeBetHelper.ResetPopupUprise();
        }

        public async void Run(Awaiter<bool> awaiter)
        {
            // AddRef before the await and Release after it keep the awaiter pending until the
            // landing finishes, even though the method is async void.
            awaiter.AddRef();
            await BugsLandingAsync();
            awaiter.Release();
        }

        private void SetRandomIcons(SpinResponse current, IList<ReplaceableIcon> icons)
        {
            // Modifies the response's ViewReels in place. Example: id 19 at reel 2, row 1 is
            // recorded as (2, 1, 19) and the cell becomes 3.
            icons.Clear();
            var viewReels = current.ViewReels;

            for (int reelIndex = 0; reelIndex < viewReels.Count; reelIndex++)
            {
                var reel = viewReels[reelIndex];
                for (int iconIndex = 0; iconIndex < reel.Count; iconIndex++)
                {
                    var icon = reel[iconIndex];
                    if (Slot182Constants.SubstitutedIconIds.Contains(icon))
                    {
                        icons.Add(_iconFactory.Create(reelIndex, iconIndex, icon));
                        reel[iconIndex] = GetSubstituteIcon(icon);
                    }
                }
            }
        }

        private int GetSubstituteIcon(int icon)
        {
            // A fixed table covers five ids, for example 16 becomes 0; any other substituted id
            // gets an id from _randomIconHelper, so it can differ between calls.
            switch (icon)
            {
                case 19:
                    return 3;
                case 15:
                    return 0;
                case 17:
                    return 1;
                case 16:
                    return 0;
                case 18:
                    return 1;
                default:
                    return _randomIconHelper.GetRandomIcon();
            }
        }

        private void BugsFly(SpinResponse current)
        {
            // Lighter bugs get their additional animation, and the old sticky cells play leave
            // before the list is refilled.
            _bugsController.ShowAdditionalAnimation(_bugsFromLighter.Select(x => x.Position).ToList());
            _bugsController.ShowLeaveAnimation(_bugsOnReels);
            _bugsOnReels.Clear();
            if (!IsActive(current.StickyIndexes))
                return;
            // Cells already taken by a lighter bug get no move animation but are still stored as
            // bugs. With no stickies, the list stays empty.
            foreach (var position in current.StickyIndexes)
            {
                if(_bugsFromLighter.All(x => x.Position != position))
                  _bugsController.ShowMoveAnimation(position);
                _bugsOnReels.Add(position);
            }
        }

        private void DetectLighterBugs(List<List<int>> viewReels)
        {
            _bugsFromLighter.Clear();
            for (int reel = 0; reel < viewReels.Count; reel++)
            {
                var viewReel = viewReels[reel];
                for (int line = 0; line < viewReel.Count; line++)
                {
                    var icon = viewReel[line];
                    if (!(Slot182Constants.BugsSpawnIconIds.Contains(icon) || icon == 20))
                        continue;
                    // Spawn icons on the bottom row are skipped because there is no cell below
                    // them.
                    if (line + 1 >= viewReel.Count)
                        continue;
                    // The cell below becomes a lighter bug unless a replaceable icon is recorded
                    // there with an id other than 2. Example: a spawn icon at reel 1, row 0 with
                    // nothing recorded at (1, 1) adds a bug at (1, 1).
                    var replaceableIcon = _replaceableIcons.FirstOrDefault(x => x.LineId == line + 1 && x.ReelId == reel);
                    if (replaceableIcon == null ||
                        replaceableIcon.IconId == 2)
                        _bugsFromLighter.Add(_iconFactory.Create(reel, line + 1, 20));
                }
            }
        }

        private async Task BugsLandingAsync()
        {
            // Move animations stop even when there is nothing to replace.
            _bugsController.StopMoveAnimations();
            if (_replaceableIcons.Count == 0)
                return;
            foreach (var substitutedIcon in _replaceableIcons)
            {
                _bugsController.ShowChangeAnimation(substitutedIcon);
                SubstituteIcon(substitutedIcon);
            }
            // The substitute entities are removed only after the change sound has been awaited, so
            // the change animations have played before they are cleared.
            await _bugsController.PlayChangeSoundAsync();
            RemoveSubstitutedIcons();
        }

        private void UpateViewReels(SpinResponse current, IList<ReplaceableIcon> icons)
        {
            foreach (var substitutedIcon in icons)
            {
                // Each recorded ReelId and LineId must be inside the response's ViewReels, or the
                // indexing throws.
                current.ViewReels[substitutedIcon.ReelId][substitutedIcon.LineId] = substitutedIcon.IconId;
            }
        }

        private void SubstituteIcon(ReplaceableIcon substitutedIcon)
        {
            var reelEngine = MachineEnvironment.ReelEngine;
            // The entity is fetched before SubstituteEntity runs, so it is the one that was
            // stopped in this cell; it then also gets the new id in its DrawableIndex component.
            var entity = reelEngine.GetStopedEntity(substitutedIcon.ReelId, substitutedIcon.LineId);

            var oldIconIndex = reelEngine.GetStopedIconIndex(substitutedIcon.ReelId, substitutedIcon.LineId);
            reelEngine.SubstituteEntity(substitutedIcon.ReelId, substitutedIcon.LineId, oldIconIndex, substitutedIcon.IconId);

            var drawableIndex = reelEngine.EntitiesEngine.GetComponentIndex(ComponentNames.DrawableIndex);
            entity.Set(drawableIndex, substitutedIcon.IconId);
        }

        private void RemoveSubstitutedIcons()
        {
            MachineEnvironment.ReelEngine.StopAllAnimations();
            // Stops all reel animations and removes every entity carrying
            // SubstituteSystem.SubstituteMarker.
            MachineEnvironment.ReelEngine.EntitiesEngine.RemoveEntitiesByFilter(SubstituteSystem.SubstituteMarker);
        }

        public void Handle(Slot182Events.ChangeBet message)
        {
            // The helper is given the current number of bugs on the reels along with the
            // change-bet action.
            _changeBetHelper.ProcessChangeBet(message.ChangeBetAction, _bugsOnReels.Count);
        }

        public void Handle(BonusEndEvents.FreeSpinWin message)
        {
            RemoveBugs();
        }

        public void Handle(End message)
        {
            RemoveBugs();
        }

        private void RemoveBugs()
        {
            // Lighter bugs are not cleared here because DetectLighterBugs rebuilds them on every
            // response.
            _replaceableIcons.Clear();
            _bugsOnReels.Clear();
        }

        public override void Dispose()
        {
            // The controller is disposed only if it implements IDisposable.
            if (_bugsController is IDisposable disposable)
            {
                disposable.Dispose();
            }
            base.Dispose();
        }
    }
}

/*
 * Shows overlay icons that stay fixed on top of reel positions and plays their landing and win
 * animations. InitializeIconsAsync hooks the reel-stop listener, creates overlays for the given
 * cells and attaches them to the holder at once. Later StickIconsAsync calls only create overlays,
 * and each one is attached when its reel stops. Clear unhooks the listener, detaches every overlay
 * and empties the list, so the controller can be initialized again. The highlight and win actions
 * animate the overlays and play the landing sound once per action.
 */
using ZALVETIA.Machines.Shared;
using ZALVETIA.Machines.Shared.Slot;
using ZALVETIA.Machines.Shared.Slot.Common;
using ZALVETIA.Machines.Slot.Slot.Slot212.DanceBoard.DanceBoardFeatures;
using Evtero;
using Evtero.Actions;
using Evtero.Actions.Interval;
using Evtero.Components;
using Evtero.Ext;
using Evtero.Scene.V3;
using ReelsEngine;
using ReelsEngine.BaseGame;
using Slots.Common.Utils;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace ZALVETIA.Machines.Slot.Slot.Slot212
{
    public class Slot212StickyIconController : IStickyIconsController
    {
        private readonly ContainerNode _holder;
        private readonly SoundPlayerNode _landingSound;
        private readonly IReelsConfig _reelsConfig;
        private readonly SlotUiControlFactory _controlFactory;
        private readonly IDictionary<int, int> _overlayIconMapping;
        /// <summary>
        /// Holds at most one overlay per reel and line pair, in the order they were created.
        /// </summary>
        private readonly IList<Slot212OverlayIcon> _icons = new List<Slot212OverlayIcon>();
        private readonly IEventListener<int> _reelStopListener;

        public Slot212StickyIconController(ContainerNode holder, SoundPlayerNode landingSound, IReelsConfig reelsConfig,
            SlotUiControlFactory controlFactory, IDictionary<int, int> overlayIconMapping, IEventListener<int> reelStopListener)
        {
            _holder = holder;
            _landingSound = landingSound;
            _reelsConfig = reelsConfig;
            _controlFactory = controlFactory;
            _overlayIconMapping = overlayIconMapping;
            _reelStopListener = reelStopListener;
        }

        /// <summary>
        /// Runs with the index of the reel that just stopped. It attaches that reel's overlays not
        /// yet marked as sticked and starts their landing animation on the frame pulse.
        /// </summary>
        private void OnEvent(int reel)
        {
            var icons = _icons.Where(i => i.Reel == reel && !i.IsSticked).ToList();
            StickIcons(icons);
            foreach (var icon in icons)
            {
                icon.FramePulse.StartActionAsync(icon.GetLandingAction());
            }
        }

        public async Task InitializeIconsAsync(IList<IconIndex> icons)
        {
            _reelStopListener.OnEvent += OnEvent;
            await CreateIconsAsync(icons);
            // Overlays present at initialization are marked not new, so GetHighlightAction skips
            // them.
            _icons.ForEach(i => i.IsNew = false);
            StickIcons(_icons);
        }

        private async Task CreateIconsAsync(IList<IconIndex> icons)
        {
            foreach (var icon in icons)
            {
                // A cell that already has an overlay is skipped, so repeated or overlapping lists
                // add no duplicates.
                if (!_icons.Any(i => i.Line == icon.Line && i.Reel == icon.Reel))
                {
                    // The drawable index must be a key of the mapping, or the dictionary lookup
                    // throws, and the mapped value is used as the control's resource name.
                    var drawableIndex = _overlayIconMapping[icon.DrawableIndex];
                    var iconControl = await _controlFactory.CreateAndInitializeAsync<Slot212OverlayIcon>(drawableIndex.ToString());
                    iconControl.Reel = icon.Reel;
                    iconControl.Line = icon.Line;
                    var position = _reelsConfig.SymbolSize * new Vector2D(icon.Reel, icon.Line);
                    iconControl.TransformModel.Position = position;
                    _icons.Add(iconControl);
                }
            }
        }

        private void StickIcons(IList<Slot212OverlayIcon> icons)
        {
            foreach (var icon in icons)
            {
                _holder.AddChild(icon);
            }
        }

        /// <summary>
        /// This only creates overlays; they reach the holder later, when their reel-stop event
        /// arrives.
        /// </summary>
        public Task StickIconsAsync(IList<IconIndex> icons)
        {
            return CreateIconsAsync(icons);
        }

        public void Clear()
        {
            _reelStopListener.OnEvent -= OnEvent;
            foreach (var icon in _icons)
            {
                // The removal here has to match the AddChild calls in StickIcons, because the list
                // is cleared right after.
                _holder.RemoveChild(icon, ComponentRemoveMode.SetDirty);
            }
            _icons.Clear();
        }

        public AbstractIntervalAction GetHighlightAction()
        {
            // An empty selection returns a zero-length action, so no landing sound plays.
            var icons = _icons.Where(i => i.IsNew).ToList();
            if (icons.Count == 0)
                    return new EmptyIntervalAction(0);
            return new ParallelInterval(CreateWinAction(icons));
        }

        public AbstractIntervalAction GetWinAction()
        {
            return new ParallelInterval(CreateWinAction(_icons));
        }

        private void PlayLandingSound()
        {
            _landingSound.Stop();
            _landingSound.Play();
        }

        /// <summary>
        /// The list holds one animation per icon, plus a landing-sound call when there is at least
        /// one icon, run in parallel by the callers. Building the action clears IsNew, so an icon
        /// is highlighted once at most.
        /// </summary>
        private IReadOnlyList<AbstractIntervalAction> CreateWinAction(IList<Slot212OverlayIcon> icons)
        {
            var actions = new List<AbstractIntervalAction>(icons.Count);
            foreach (var i in icons)
            {
                i.IsNew = false;
                actions.Add(i.GetAnimAction());
            }
            if (icons.Count > 0)
                actions.Add(new FuncIntervalAction(PlayLandingSound, true));
            return actions;
        }
    }
}

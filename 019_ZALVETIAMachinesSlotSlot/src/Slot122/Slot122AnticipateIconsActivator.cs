/*
 * Adds a custom anticipation animation to selected icons in a game that runs several reel engines
 * side by side. Each call first checks whether the icon, or its complex super-symbol index, is in
 * the configured list. It then works out which engine owns the icon by scanning each engine's
 * scatter and wild lists. Using that engine's current view reels, it turns the reported position
 * into a row index and starts or stops the named animation on the cached entity there. One set of
 * previous parameters is kept, so that only one anticipated icon is animated at a time.
 */
using System.Collections.Generic;
using ZALVETIA.Machines.Slot.MultiEngine;
using ZALVETIA.Machines.Slot.SlotCommon.Slot94;
using Evtero.Actions.Interval;
using ReelsEngine;
using ReelsEngine.BaseGame;
using ReelsEngine.V2ToV3Migration;

namespace ZALVETIA.Machines.Slot.Slot.Slot122
{
    /// <summary>
    /// Each instance serves one engine's icon list; the activator component creates one per engine
    /// and adds it to that engine's composite activator.
    /// </summary>
    internal class Slot122AnticipateIconsActivator : IReelAnimationActivator
    {
        /// <summary>
        /// Icon indexes allowed to animate; an icon also qualifies when its complex super-symbol
        /// index is in this list.
        /// </summary>
        private readonly List<int> _iconsIndexes;

        private readonly MultiEngineMachineEnvironment _gameEnvironment;

        private readonly string _animationName;

        private readonly int _countRows;

        /// <summary>
        /// Parameters of the icon now animating, or null when none is; Stop always clears it.
        /// </summary>
        private IReelActivatorParameters _previousParameters;

        public Slot122AnticipateIconsActivator(List<int> iconsIndexes, MultiEngineMachineEnvironment gameEnvironment, string animationName)
        {
            _iconsIndexes = iconsIndexes;
            _gameEnvironment = gameEnvironment;
            _animationName = animationName;
            // Stored from the reel config's line count but not read anywhere in this class.
            _countRows = _gameEnvironment.ReelConfig.LineCount;
        }

        #region Private members

        /// <summary>
        /// Returns the ComplexIndex of the super symbol for the first engine whose scatter list
        /// holds this icon, or -1 when no engine lists it as a scatter; -1 then simply fails the
        /// membership check in Start and Stop.
        /// </summary>
        private int GetComplexIndex(int iconIndex)
        {
            for (int i = 0; i < _gameEnvironment.MultiSlotParams.Params.Count; i++)
            {
                var currentParams = _gameEnvironment.MultiSlotParams.Params[i];
                if (currentParams.ScatterIcons.Exists((x) => x.IconIndex == iconIndex))
                {
                    return currentParams.SuperSymbols.Find((x) => x.Index == iconIndex).ComplexIndex;
                }
            }

            return -1;
        }

        #endregion

        #region IReelAnimationActivator implementation

        public ReelEngine Engine { get; set; }

        public void Deinitialize()
        {
        }

        public void Start(int reelNumber, int iconPosition, int iconIndex, int animationNumber)
        {
            // Icons that match neither through their complex index nor directly are ignored, so
            // other activators in the composite still handle them.
            if (!_iconsIndexes.Contains(GetComplexIndex(iconIndex)) && !_iconsIndexes.Contains(iconIndex))
            {
                return;
            }

            // The incoming position is replaced by the row at which the owning engine's view reel
            // matches it; see FixIconPosition.
            int fixedIconPosition = FixIconPosition(reelNumber, iconIndex, iconPosition);
            var parameters = new ReelActivatorParameters(reelNumber, fixedIconPosition, iconIndex, animationNumber);

            // An animationNumber of -2 keeps the previous icon running; any other value stops it
            // first, and because Stop clears _previousParameters, the new icon then starts.
            if (_previousParameters != null && animationNumber != -2)
            {
                Stop(_previousParameters.ReelNumber, _previousParameters.IconPosition, _previousParameters.IconIndex, _previousParameters.AnimationNumber);
            }

            var icon = GetReelEngine(iconIndex).EntityCache[parameters.ReelNumber, parameters.IconPosition];
            if (icon != null)
            {
                // This is only true when nothing was animating or the previous icon was just
                // stopped; after a -2 call the new parameters are recorded but no second animation
                // starts.
                if (_previousParameters == null)
                {
                    GetReelEngine(iconIndex).StartAnimation(icon, _animationName);
                }
            }

            _previousParameters = parameters;
        }

        /// <summary>
        /// Uses the same icon filter and position remapping as Start, so a Start and Stop with the
        /// same arguments reach the same cached entity.
        /// </summary>
        public void Stop(int reelNumber, int iconPosition, int iconIndex, int animationNumber)
        {
            if (!_iconsIndexes.Contains(GetComplexIndex(iconIndex)) && !_iconsIndexes.Contains(iconIndex))
            {
                return;
            }

            int fixedIconPosition = FixIconPosition(reelNumber, iconIndex, iconPosition);

            var icon = GetReelEngine(iconIndex).EntityCache[reelNumber, fixedIconPosition];
            if (icon != null)
            {
                GetReelEngine(iconIndex).StopAnimation(icon, _animationName);
            }

            _previousParameters = null;
        }

        /// <summary>
        /// Returns the length in milliseconds of the icon's action stored under the animation name,
        /// taken from the animated icon of the owning engine's model; 0 when that icon or action is
        /// missing.
        /// </summary>
        public float AnimationDuration(int reelNumber, int iconPosition, int iconIndex, int animationNumber)
        {
            var iconModel = GetIconModel(iconIndex);

            var icon = iconModel.Icon(iconIndex, true, reelNumber);
            if (icon != null)
            {
                AbstractIntervalAction action;
                if (icon.GetActions().TryGetValue(_animationName, out action))
                {
                    return action.DurationInMilliseconds;
                }
            }

            return 0;
        }

        #endregion

        /// <summary>
        /// Picks the icon model of the first engine whose scatter or wild list holds the icon,
        /// falling back to engine 0 when none does.
        /// </summary>
        private IIconModel GetIconModel(int iconIndex)
        {
            int iModel = 0;

            for (int i = 0; i < _gameEnvironment.MultiSlotParams.Params.Count; ++i)
            {
                var currentParams = _gameEnvironment.MultiSlotParams.Params[i];
                if (!(currentParams.ScatterIcons.Exists((x) => x.IconIndex == iconIndex) || currentParams.WildIcons.Exists((x) => x.IconIndex == iconIndex)))
                {
                    continue;
                }

                iModel = i;
                break;
            }

            return _gameEnvironment.MultiIconModels[iModel];
        }

        /// <summary>
        /// Same engine search as GetIconModel, returning that engine's ReelEngine, with engine 0 as
        /// the fallback.
        /// </summary>
        private ReelEngine GetReelEngine(int iconIndex)
        {
            int iEngine = 0;

            for (int i = 0; i < _gameEnvironment.MultiSlotParams.Params.Count; ++i)
            {
                var currentParams = _gameEnvironment.MultiSlotParams.Params[i];

                if (!(currentParams.ScatterIcons.Exists((x) => x.IconIndex == iconIndex) || currentParams.WildIcons.Exists((x) => x.IconIndex == iconIndex)))
                {
                    continue;
                }

                iEngine = i;
                break;
            }

            return _gameEnvironment.MultiReelEngines.ReelEngines[iEngine];
        }

        /// <summary>
        /// Scans the owning engine's current view reel and returns the first row whose value equals
        /// either the given position or the icon index. For example, with a reel of [5, 9, 7] and
        /// position 9 the result is 1; when nothing matches, the result is row 0.
        /// </summary>
        private int FixIconPosition(int reelNumber, int iconIndex, int iconPosition)
        {
            int fixedIconPosition = 0;
            int iEngine = GetEngineIndex(iconIndex);
            List<int> reels = _gameEnvironment.MultiResponseHolder.SubViewReels[iEngine][reelNumber];
            for (int i = 0; i < reels.Count; ++i)
            {
                if (reels[i] == iconPosition || reels[i] == iconIndex)
                {
                    fixedIconPosition = i;
                    break;
                }
            }

            return fixedIconPosition;
        }

        /// <summary>
        /// The same search again, returning only the engine index; FixIconPosition uses it to pick
        /// that engine's view reels.
        /// </summary>
        private int GetEngineIndex(int iconIndex)
        {
            int iEngine = 0;

            for (int i = 0; i < _gameEnvironment.MultiSlotParams.Params.Count; ++i)
            {
                var currentParams = _gameEnvironment.MultiSlotParams.Params[i];

                if (!(currentParams.ScatterIcons.Exists((x) => x.IconIndex == iconIndex) || currentParams.WildIcons.Exists((x) => x.IconIndex == iconIndex)))
                {
                    continue;
                }

                iEngine = i;
                break;
            }

            return iEngine;
        }
    }
}

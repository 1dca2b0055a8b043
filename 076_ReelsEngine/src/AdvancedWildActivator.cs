/*
 * Plays and stops wild-symbol animations at reel positions, using a per-reel array of wild
 * components. Start and Stop run only when the icon index is in the wild list, is positive and the
 * reel is in range. Each then may add one to the index, picks a component from that reel's array
 * and sends string events to a child's state machine, which it finds through the name convention.
 * Start also attaches an uninitialized component to the holder and moves it to the icon's row.
 * AnimationDuration reads the length of the matching state, and subclasses hook in through
 * OnStarted, OnStoped and the virtual flags.
 */
using System.Linq;
using System.Collections.Generic;
using Evtero;
using Evtero.Components;
using Evtero.Events;
using Evtero.Ext;
using ReelsEngine.V2ToV3Migration;
using Evtero.Fsm;

namespace ReelsEngine
{
    public class AdvancedWildActivator : IReelAnimationActivator
    {
        /// <summary>
        /// An animation number equal to this selects the "cycle" state name instead of the name
        /// convention. It also skips the vertical move in Start unless IsNeedOffsetAllTime is true.
        /// </summary>
        public static int CycleAnimation = int.MaxValue;

        /// <summary>
        /// Indexed first by reel, then by the slot GetWildIndex picks; null entries at either level
        /// are skipped.
        /// </summary>
        protected GameComponent[][] _wilds;
        protected IReelAnimationNameConvention _nameConvention;
        protected readonly IEnumerable<IconDescr> _wildIndexes;
        protected Vector2D _symbolSize;
        /// <summary>
        /// _symbolSize and _animIconHolder are set only by the second constructor, and Start reads
        /// both.
        /// </summary>
        protected GameComponent _animIconHolder;

        /// <summary>
        /// When true, Start, Stop and AnimationDuration add one to iconIndex after the wild-list
        /// check. For example, icon 3 passes the check, and names and events are then built from 4.
        /// </summary>
        protected virtual bool IsNeedIncrement
        {
            get { return true; }
        }

        protected virtual bool IsNeedOffsetAllTime
        {
            get { return false; }
        }

        public AdvancedWildActivator(GameComponent[][] wilds, IReelAnimationNameConvention nameConvention, IEnumerable<IconDescr> wildIndexes)
        {
            if (nameConvention == null)
            {
                // A null convention falls back to WildNameConvention, so _nameConvention is never
                // null after construction.
                nameConvention = new WildNameConvention();
            }

            _wilds = wilds;
            _nameConvention = nameConvention;
            _wildIndexes = wildIndexes;
        }

        public AdvancedWildActivator(GameComponent[][] wilds, Vector2D symbolSize, GameComponent animIconHolder, IEnumerable<IconDescr> wildIndexes, IReelAnimationNameConvention nameConvention)
            : this(wilds, nameConvention, wildIndexes)
        {
            _symbolSize = symbolSize;
            _animIconHolder = animIconHolder;
        }

        #region IReelAnimationActivator Members

        public ReelEngine Engine { get; set; }

        /// <summary>
        /// Detaches every non-null wild from its parent but keeps the arrays, so a later Start sees
        /// these objects again.
        /// </summary>
        public void Deinitialize()
        {
            for (int i = 0; i < _wilds.Length; ++i)
            {
                if (_wilds[i] != null)
                {
                    for (int j = 0; j < _wilds[i].Length; ++j)
                    {
                        if (_wilds[i][j] != null)
                        {
                            var p = _wilds[i][j].GetParent();
                            if (p != null)
                            {
                                p.RemoveChild(_wilds[i][j]);
                            }
                        }
                    }
                }
            }
        }

        protected virtual void OnStarted(int reelNum, int iconPosition, int iconIndex, int animationNum)
        {
        }

        protected virtual void OnStoped(int reelNum, int iconPosition, int iconIndex, int animationNum)
        {
        }

        /// <summary>
        /// Returns slot 0 for a positive index, since the index is already positive when Start and
        /// Stop call it. It returns slot 1 for zero or negative only if the array has two or more
        /// entries, and 0 otherwise.
        /// </summary>
        protected virtual int GetWildIndex(GameComponent[] wilds, int iconIndex, int iconPosition)
        {
            int id = iconIndex > 0 ? 0 : 1;
            if (id < wilds.Length)
            {
                return id;
            }
            
            return 0;
        }

        protected virtual void SetIconDrawOrder(int iconIndex, GameComponent iconObject)
        {
        }

        public virtual void Start(int reelNum, int iconPosition, int iconIndex, int animationNum)
        {
            if (_wildIndexes.Any(p=> p.IconIndex == iconIndex) && reelNum < _wilds.Length && iconIndex > 0)
            {
                if (IsNeedIncrement)
                {
                    ++iconIndex;
                }

                // The name is chosen before the reel-array null check, so an unused name is
                // discarded when the reel has no wilds.
                string animName = (animationNum == CycleAnimation) ? "cycle" : _nameConvention.GetStartStateName(animationNum);

                if (_wilds[reelNum] == null)
                {
                    return;
                }

                int wildIndex = GetWildIndex(_wilds[reelNum], iconIndex, iconPosition);
                var wildObject = _wilds[reelNum][wildIndex];
                if (wildObject != null)
                {
                    // On first use the wild is added under the holder. Draw order gets iconIndex -
                    // 1, which is the unincremented index when IsNeedIncrement is true.
                    if (!wildObject.IsInitialized)
                    {
                        _animIconHolder.AddChild(wildObject);
                        SetIconDrawOrder(iconIndex - 1, wildObject);
                    }

                    if (animationNum != CycleAnimation || IsNeedOffsetAllTime)
                    {
                        // The Y position is the row times the symbol height, with X kept. For
                        // example, a height of 150 at position 2 gives a Y of 300.
                        float yOffset = _symbolSize.Y * iconPosition;
                        wildObject.GetTransformModel().Position = new Vector2D(wildObject.GetTransformModel().Position.X, yOffset);
                    }

                    // If no child matches the icon name, no events are sent, but OnStarted still
                    // runs.
                    var child = wildObject.FindById<GameComponent>(_nameConvention.GetIconName(iconIndex));
                    if (child != null)
                    {
                        StartWildAnim(child, animName, iconIndex);
                    }
                }

                // Runs even when the slot or child is null, but not when the reel's array was
                // null, since that case returned early.
                OnStarted(reelNum, iconPosition, iconIndex, animationNum);
            }
        }

        protected virtual void StartWildAnim(GameComponent wildObject, string animName, int iconIndex)
        {
            // Sends three events in order: a reset to "default", the plain name, then the indexed
            // name. For example, CycleAnimation with index 4 sends "default", "cycle", then
            // "cycle_4".
            wildObject.GetStateMachine().SendEvent(new ParamEvent<string>("default"));
            wildObject.GetStateMachine().SendEvent(new ParamEvent<string>(animName));
            wildObject.GetStateMachine().SendEvent(new ParamEvent<string>(string.Format("{0}_{1}", animName, iconIndex)));
        }

        public virtual void Stop(int reelNum, int iconPosition, int iconIndex, int animationNum)
        {
            if (_wildIndexes.Any(p => p.IconIndex == iconIndex) && reelNum < _wilds.Length && iconIndex > 0)
            {
                if (IsNeedIncrement)
                {
                    ++iconIndex;
                }

                if (_wilds[reelNum] == null)
                {
                    return;
                }

                int wildIndex = GetWildIndex(_wilds[reelNum], iconIndex, iconPosition);
                var wildObject = _wilds[reelNum][wildIndex];
                if (wildObject != null)
                {
                    var child = wildObject.FindById<GameComponent>(_nameConvention.GetIconName(iconIndex));
                    if (child != null)
                    {
                        // Stop only resets the child to "default"; the wild stays attached and
                        // positioned.
                        child.GetStateMachine().SendEvent(new ParamEvent<string>("default"));
                    }
                }

                OnStoped(reelNum, iconPosition, iconIndex, animationNum);
            }
        }

        /// <summary>
        /// Unlike Start and Stop, this has no positive-index check, and the increment happens only
        /// when the reel is in range.
        /// </summary>
        public float AnimationDuration(int reelNumber, int iconPosition, int iconIndex, int animationNumber)
        {
            if (_wildIndexes.Any(p => p.IconIndex == iconIndex))
            {
                string animName = (animationNumber == CycleAnimation) ? "cycle" : _nameConvention.GetStartStateName(animationNumber);                

                if (reelNumber < _wilds.Length)
                {
                    if (IsNeedIncrement)
                    {
                        ++iconIndex;
                    }

                    var wildArray = _wilds[reelNumber];
                    if (wildArray == null)
                    {
                        // A reel without wilds borrows the first non-null reel's array. If all are
                        // null, First throws InvalidOperationException.
                        wildArray = _wilds.First(w => w != null);
                    }

                    if (wildArray != null)
                    {
                        // Always inspects slot 0 rather than calling GetWildIndex. If no named
                        // child is found, it uses the slot object itself.
                        var child = wildArray[0] != null ? wildArray[0].FindById<GameComponent>(_nameConvention.GetIconName(iconIndex)) : null;
						if (child == null) 
						{
							child = wildArray [0];
						}
                        if (child != null)
                        {
                            // It tries the plain state name first, then "name_index". It returns
                            // that state's enter-action duration, or 0 when any lookup fails.
                            var state = child.GetStateMachine().FindStateById<BaseState>(animName) ??
                                child.GetStateMachine().FindStateById<BaseState>(animName + "_" + iconIndex);
                            if (state != null)
                            {
                                return state.EnterAction.DurationInMilliseconds;
                            }
                        }
                    }
                }
            }

            return 0f;
        }

        #endregion
    }
}

/*
 * Builds the timed animation that carries domino icons from the reels to a domino panel.
 * GetFlyingAction turns icon tuples into a sequence of per-icon actions and stops once the panel's
 * current path is full, flagging that a popup is needed. Each per-icon action flies a reused
 * flying object to the slot centre. It then either flies on to a panel slot, where the panel gains
 * a domino, or makes the object disappear.
 */
namespace ZALVETIA.Machines.Slot.Slot.Slot164.DominoFeature
{
    using System.Collections.Generic;
    using Evtero;
    using Evtero.Scene.V2;
    using Evtero.Actions.Interval;
    using Evtero.Actions;
    using Slots.Common.Utils.AnimatePropertyActions;
    using System.Linq;
    using Evtero.Ext;
    using System;
    using MoveToObject = Evtero.Ext.MoveToObject;
    using ReelsEngine.V2ToV3Migration;

    internal class DominoAnimationProvider
    {
        /// <summary>
        /// Durations in milliseconds: 300 for the leg to the slot centre, 330 for the leg to the
        /// panel, and 500 for the pause at the centre between them.
        /// </summary>
        private const int FirstPartFlyingDuration = 300;
        private const int FlyingDuration = 330;
        private const int FlyingWaitingDuration = 500;

        private readonly DominoPanel _dominoPanel;
        private readonly List<SceneObject> _flyingObjects;
        private readonly SceneObject _slotCenterTarget;

        /// <summary>
        /// One scale per path, looked up by the panel's PathIndex, so PathIndex must stay between 0
        /// and 4; a domino grows from MiddleScaleFactor to this value while it flies to the panel.
        /// </summary>
        private readonly List<Vector2D> EndScaleFactors = new List<Vector2D>
        {
            new Vector2D(1, 1), new Vector2D(1, 1), new Vector2D(0.82f, 0.82f), new Vector2D(0.82f, 0.82f), new Vector2D(0.7f, 0.7f) 
        };

        private readonly Vector2D StartScaleFactor = new Vector2D(0.36f, 0.36f);
        private readonly Vector2D MiddleScaleFactor = new Vector2D(1, 1);

        private readonly Vector2D DefaultPosition = new Vector2D(-1000, -1000);

        private System.Random _random = new Random();
        private readonly Slot164SharedDataStorage _sharedDataStorage;

        public DominoAnimationProvider(DominoPanel panel, List<SceneObject> flyingObjects, SceneObject slotCenterTarget, Slot164SharedDataStorage sharedDataStorage)
        {
            _dominoPanel = panel;
            _flyingObjects = flyingObjects;
            _slotCenterTarget = slotCenterTarget;
            _sharedDataStorage = sharedDataStorage;
        }

        /// <summary>
        /// For each tuple, Item1 is the start position, Item2 an index into DominoIds and Item3
        /// whether the icon flies on to the panel. needShowPopup is only ever set to true here,
        /// never reset, and an empty list returns a zero-length action without touching it.
        /// </summary>
        public AbstractIntervalAction GetFlyingAction(List<Tuple<Vector2D, int, bool>> iconsData, ref bool needShowPopup)
        {
            if (iconsData.Count == 0)
            {
                return new EmptyIntervalAction(0);
            }

            var singleDominoActions = new List<AbstractIntervalAction>();
            var flyingObjectsCount = 0;
            // Read once while building, before any action runs, because the panel increments only
            // happen later during playback.
            var coveredIconsCount = _dominoPanel.ActiveDominos;

            for (var i = 0; i < iconsData.Count; i++)
            {
                var index = i;
                var flyingObjectIndex = flyingObjectsCount;
                // The last DominoIds index gets the last flying object and every other index the
                // first; because the actions play one after another, the same object can be
                // reused.
                var flyingObject = iconsData[index].Item2 == _sharedDataStorage.DominoIds.Count - 1 ? _flyingObjects.Last() : _flyingObjects.First();
                // The target slot is the covered count plus the number of earlier icons that
                // reached the panel; with 3 covered and icons [true, false, true], the targets are
                // 3, 4 and 4, since the second icon only disappears.
                singleDominoActions.Add(GetSingleDominoAction(flyingObject, iconsData[index], flyingObjectIndex + coveredIconsCount));
                if (iconsData[index].Item3)
                {
                    flyingObjectsCount++;
                }

                // Continuing that example with a path of 5 items, the third icon brings the total
                // to 5, so the popup flag is set, the caller's list is emptied and any later icons
                // are dropped; the icon that filled the path is still animated.
                if (coveredIconsCount + flyingObjectsCount >= _sharedDataStorage.PathsItemsCount[_dominoPanel.PathIndex])
                {
                    needShowPopup = true;
                    iconsData.Clear();
                    break;
                }
            }

            return new SequenceInterval(singleDominoActions);
        }

        /// <summary>
        /// Starts by placing and showing the object, then a 300 ms linear move to the slot centre
        /// while the landing event fires, then a 500 ms pause, and then appends one of two endings.
        /// </summary>
        private AbstractIntervalAction GetSingleDominoAction(SceneObject flyingObject, Tuple<Vector2D, int, bool> startPosition, int currentIndex)
        {
            var createObject = new List<AbstractIntervalAction>
            {
                new FuncIntervalAction(() =>
                {
                    flyingObject.TransformModel.Position = startPosition.Item1;
                    flyingObject.PostStateMachineEvent("show");
                    // The last DominoIds index keeps whatever faces the object already shows;
                    // other indices set both halves from the DominoIds pair.
                    if (startPosition.Item2 != _sharedDataStorage.DominoIds.Count - 1)
                    {
                        SetFlyingObjectState(flyingObject, _sharedDataStorage.DominoIds[startPosition.Item2].Item1, _sharedDataStorage.DominoIds[startPosition.Item2].Item2, IsNeedInvert(startPosition));
                    }
                }),

                new ParallelInterval(
                    new MoveToObject(flyingObject, _slotCenterTarget)
                    {
                        DurationInMilliseconds = FirstPartFlyingDuration
                    }
                    .WithInterpolateFunction(Vector2D.LinearInterpolation),
                    new FuncIntervalAction(() =>
                    {
                        flyingObject.PostStateMachineEvent("landing");
                    })),

                new EmptyIntervalAction(FlyingWaitingDuration)
            };

            // Panel ending: move, rotate from 0 to the slot's angle and scale over 330 ms, then
            // hide and reset the transform so the next use starts clean, then add the domino to
            // the panel, then wait 100 ms plus the panel's own delay.
            if (startPosition.Item3)
            {
                createObject.AddRange(new List<AbstractIntervalAction>
                {
                    new ParallelInterval(
                        new MoveToObject(flyingObject, _dominoPanel.GetTargetItem(currentIndex))
                        {
                            
                            DurationInMilliseconds = FlyingDuration
                        }
                        .WithInterpolateFunction(Vector2D.LinearInterpolation),
                        new RotateAction(flyingObject, FlyingDuration, 0, _dominoPanel.GetTargetAngle(currentIndex)),
                        new ScaleAction(flyingObject, FlyingDuration, MiddleScaleFactor, EndScaleFactors[_dominoPanel.PathIndex]),
                        new FuncIntervalAction(() =>
                        {
                            flyingObject.PostStateMachineEvent("flying");
                        })),

                    new FuncIntervalAction(() =>
                    {
                        flyingObject.PostStateMachineEvent("hide");
                        flyingObject.TransformModel.Position = DefaultPosition;
                        flyingObject.TransformModel.Angle = 0;
                        flyingObject.TransformModel.Scale = Vector2D.One;
                    }),

                    new FuncIntervalAction(() =>
                    {
                        if (startPosition.Item2 != _sharedDataStorage.DominoIds.Count - 1)
                        {
                            _dominoPanel.IncrementActiveDominos(_sharedDataStorage.DominoIds[startPosition.Item2].Item1, _sharedDataStorage.DominoIds[startPosition.Item2].Item2, IsNeedInvert(startPosition));
                        }
                        else
                        {
                            // The last DominoIds index adds a domino whose halves are both the
                            // panel's NextDominoState.
                            _dominoPanel.IncrementActiveDominos(_dominoPanel.NextDominoState, _dominoPanel.NextDominoState, IsNeedInvert(startPosition));
                        }
                    }),

                    new EmptyIntervalAction(100), _dominoPanel.GetIncrementPanelDelayAction()
                });
            }
            else
            {
                // Non-panel ending: wait for the disappear event to finish, then park the object
                // off-screen; rotation and scale are never changed on this path, so they need no
                // reset.
                createObject.AddRange(new List<AbstractIntervalAction>
                {
                    flyingObject.PostStateMachineEventAndWait("disappear"),
                    new FuncIntervalAction(() =>
                    {
                        flyingObject.TransformModel.Position = DefaultPosition;
                    })
                });
            }

            return new SequenceInterval(createObject);
        }

        public AbstractIntervalAction GetPanelIncrementAction()
        {
            return _dominoPanel.IncrementPanelState();
        }

        /// <summary>
        /// True only when NextDominoState is not 0 and differs from the second number of the icon's
        /// DominoIds pair; with NextDominoState 3 and pair (3, 5) it returns true, with pair (5, 3)
        /// false.
        /// </summary>
        private bool IsNeedInvert(Tuple<Vector2D, int, bool> startPosition)
        {
            if (_dominoPanel.NextDominoState != 0)
            {
                if (_dominoPanel.NextDominoState != _sharedDataStorage.DominoIds[startPosition.Item2].Item2)
                {
                    return true;
                }
                else return false;
            }
            else return false;
        }

        /// <summary>
        /// Swaps the two numbers when asked, so (3, 5) inverted shows 5 on the top slice and 3 on
        /// the bottom, and sends each number as text to its slice's state machine.
        /// </summary>
        private void SetFlyingObjectState(SceneObject flyingObject, int top, int bottom, bool isNeedInvert)
        {
            if (isNeedInvert)
            {
                var temp = bottom;
                bottom = top;
                top = temp;
            }

            var topPart = flyingObject.FindById<SceneObject>("domino_slice_up");
            var bottomPart = flyingObject.FindById<SceneObject>("domino_slice_down");
            topPart.PostStateMachineEvent(top.ToString());
            bottomPart.PostStateMachineEvent(bottom.ToString());
        }
    }
}

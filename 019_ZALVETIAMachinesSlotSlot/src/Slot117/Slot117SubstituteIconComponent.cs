/*
 * Plays a feature after a spin stops. If the spin has win lines and reel 2 shows icon 16 (handled
 * as the lady), it collects every cell holding an icon from 18 to 26. For each such cell, a fly
 * object travels from the lady to the cell, which then explodes and has its entity's draw index
 * changed; afterwards the lady collapses and transforms. With no such cells she only transforms.
 * Load stores the cancellation source and Initialize reads clip durations and scene nodes, and
 * both must run before Run. Run holds the awaiter with AddRef while a popup is open, and releases
 * it when the built action reports Done or when a wait is canceled.
 */
namespace ZALVETIA.Machines.Slot.Slot.Slot117
{
    using ZALVETIA.Machines.Slot.Components;
    using ZALVETIA.Machines.Slot.SlotCommon;
    using global::ReelsEngine;
    using Evtero;
    using Evtero.Actions;
    using Evtero.Actions.Interval;
    using Evtero.Entities;
    using Evtero.Ext;
    using Evtero.Scene.V3;
    using ReelsEngine.BaseGame;
    using ReelsEngine.BaseGame.GameStateMachine.States;
    using ReelsEngine.BaseGame.ReelNetAPI;
    using ReelsEngine.Components;
    using ReelsEngine.V2ToV3Migration;
    using Slots.Common;
    using Slots.Common.Events;
    using Slots.Common.Utils.AnimatePropertyActions;
    using System;
    using System.Collections.Generic;
    using System.Threading;
    using Index = Evtero.Entities.Index;

    /// <summary>
    /// Компонент замены иконок
    /// </summary>
    internal class Slot117SubstituteIconComponent : SlotComponent, IRunnerComponent
    {
        /// <summary>
        /// Длительность анимации облетания иконок
        /// </summary>
        private const int FLY_DURATION = 600;

        /// <summary>
        /// Длительность анимации масштаба при проигрывания "губ"
        /// </summary>
        private const float LIPS_SCALE_DURATION = 542f;

        /// <summary>
        /// Смещение первого барабана
        /// </summary>
        private Vector2D _iconsOffset;

        /// <summary>
        /// Смещение для расчёта цетра иконки
        /// </summary>
        private Vector2D _iconsCenterOffset;

        /// <summary>
        /// Смещение девочки
        /// </summary>
        private Vector2D _girlOffset;

        /// <summary>
        /// Объект анимации облетания иконок
        /// </summary>
        private ControlNode _flyItem;

        /// <summary>
        /// Объект анимации взрыва
        /// </summary>
        private ControlNode _boomObject;

        /// <summary>
        /// Индекс компонента позиции
        /// </summary>
        private Index _positionIndex;

        /// <summary>
        /// Индекс компонента индекса отрисовки
        /// </summary>
        private Index _drawIdx;

        /// <summary>
        /// Список позиций замещённых иконок
        /// </summary>
        private List<Tuple<int, int, int>> _iconsPositions = new List<Tuple<int, int, int>>();

        /// <summary>
        /// Длительность анимаций в состоянии "wild"
        /// </summary>
        private int[] _wildDuration = new int[3];

        /// <summary>
        /// Длительность анимаций в состоянии "collapse"
        /// </summary>
        private int[] _collapseDuration = new int[3];

        /// <summary>
        /// Длительность анимации "lips"
        /// </summary>
        private int _lipsDuration;

        /// <summary>
        /// Длительность анимации "land"
        /// </summary>
        private int _landDuration;

        /// <summary>
        /// Длительность анимации "transform"
        /// </summary>
        private int _transformDuration;

        /// <summary>
        /// Токен отмены
        /// </summary>
        private CancellationTokenSource _cancellationTokenSource;

        /// <summary>
        /// Активатор действий
        /// </summary>
        private ActionActivator _actionActivator;

        public override void Load(LoadContext context)
        {
            // Kept so that every timer wait in Run can be canceled through the load context's
            // token; Load must therefore run before Run.
            _cancellationTokenSource = context.CancellationTokenSource;
        }

        /// <summary>
        /// Инициализация
        /// </summary>
        public override void Initialize()
        {
            // The clip durations and the lips placeholder offset are read from the model of icon
            // 16, the icon Run treats as the lady, so the timing follows that asset's own actions.
            var girlIcon = MachineEnvironment.IconModel.Icon(16, true, 0);
            _girlOffset = girlIcon.BfSearch<ContainerNode>("lips_placeholder").TransformModel.Position;

            var actions = girlIcon.GetActions();

            // Three entries each, one per row, so the lady row used to index these arrays must be
            // 0, 1 or 2.
            for (int i = 0; i < 3; i++)
            {
                _wildDuration[i] = (int)actions[$"wild{i}"].DurationInMilliseconds;
                _collapseDuration[i] = (int)actions[$"collapse_{i}"].DurationInMilliseconds;
            }

            _lipsDuration = (int)actions["lips"].DurationInMilliseconds;
            _landDuration = (int)actions[string.Empty].DurationInMilliseconds;
            _transformDuration = (int)actions["transform"].DurationInMilliseconds;

            _flyItem = MachineEnvironment.SlotScene.BfSearch<ControlNode>("fly_object_1");
            _boomObject = MachineEnvironment.SlotScene.BfSearch<ControlNode>("transform_explosion");

            // The icons holder position is the origin for cell coordinates, and half of one
            // symbol's bounds is the offset from a cell's corner to its centre.
            var iconsHolder = MachineEnvironment.SlotScene.BfSearch<ControlNode>("icons_holder");

            _iconsOffset = iconsHolder.TransformModel.Position;

            var symbolSize = iconsHolder.BfSearch<ControlNode>("slot_start").BoundingRect.Size();

            _iconsCenterOffset = new Vector2D(symbolSize.Width * 0.5f, symbolSize.Height * 0.5f);

            // Component indexes used later to read an entity's position and to set its draw index.
            _positionIndex = MachineEnvironment.ReelEngine.EntitiesEngine.GetComponentIndex(ComponentNames.Position);
            _drawIdx = MachineEnvironment.ReelEngine.EntitiesEngine.GetComponentIndex(ComponentNames.DrawableIndex);

            // One activator is reused across runs; each run replaces its action before starting
            // it.
            _actionActivator = new ActionActivator(MachineEnvironment.SlotScene.Game.FramePulse, null);
        }

        /// <summary>
        /// Запуск
        /// </summary>
        /// <param name="awaiter">Накопитель ожидаемого времени выполнения</param>
        public async void Run(Awaiter<bool> awaiter)
        {
            // OperationCanceledException from the timer waits is caught below. If it is thrown
            // after AddRef, the popup is closed and Release is called for this run.
            bool addedRef = false;
            try
            {
                var spinResponse = GameStateMachine.Stop.CurrentResponse;

                // With no win lines, or no icon 16 on reel 2, the run ends before AddRef, so the
                // awaiter is not held.
                if (spinResponse.WinLines.Count == 0 || !CheckFeature())
                {
                    return;
                }

                // Must be filled before the branch below, which depends on whether any cell
                // qualified.
                SetSubstituteIconsIndexes(spinResponse.ViewReels);

                awaiter.AddRef();
                addedRef = true;

                MachineEnvironment.EventAggregator.SendMessage<Events.SlotEvents.PopupIsOpened>();

                // The lady is the first row of reel 2 that holds icon 16; CheckFeature has already
                // confirmed one exists, so the index is not -1.
                int line = GetLadyRowIndex();
                var lady = GetEntity(2, line);

                MachineEnvironment.ReelEngine.StartAnimation(lady, string.Empty, null);

                // Every wait uses the load token, so a cancel throws here and the catch below
                // closes the popup and releases the reference.
                await GameTimer.Wait(_landDuration, null, _cancellationTokenSource.Token);

                AbstractIntervalAction action;

                // With substitute cells the lady serves each cell and then collapses and
                // transforms; without any she only transforms.
                if (_iconsPositions.Count > 0)
                {
                    MachineEnvironment.ReelEngine.StartAnimation(lady, "default", null);
                    MachineEnvironment.ReelEngine.StartAnimation(lady, $"wild{line}", null);

                    // The wait is 10 ms shorter than the wild clip for this row, so cycle starts
                    // just before wild ends.
                    await GameTimer.Wait(_wildDuration[line] - 10, null, _cancellationTokenSource.Token);

                    MachineEnvironment.ReelEngine.StartAnimation(lady, "cycle", null);

                    action = GetSubstituteAction();
                }
                else
                {
                    action = GetLadyTransformAction(lady);
                }

                _actionActivator.Action = action;
                // Done is subscribed before Start, so the handler is in place even if the action
                // finishes at once; the handler closes the popup and releases the awaiter.
                Evtero.Ext.Utils.EventUtils.SubscribeFireOnceEvent(
                    handler => action.Done += handler,
                    handler => action.Done -= handler,
                    () =>
                    {
                        MachineEnvironment.EventAggregator.SendMessage<Events.SlotEvents.PopupIsClosed>();

                        awaiter.Release();
                    });

                _actionActivator.Start();
            }
            catch (OperationCanceledException)
            {
                if (addedRef)
                {
                    MachineEnvironment.EventAggregator.SendMessage<Events.SlotEvents.PopupIsClosed>();

                    awaiter.Release();
                }
            }
        }

        /// <summary>
        /// Получить действие замены иконок
        /// </summary>
        private AbstractIntervalAction GetSubstituteAction()
        {
            var path = new List<AbstractIntervalAction>();

            // The lady entity and her position are read once, when the sequence is built, not when
            // each step runs.
            int ladyLine = GetLadyRowIndex();
            var lady = GetEntity(2, ladyLine);

            var ladyPosition = lady.Get<Vector2D>(_positionIndex);

            // Cells are visited in the order SetSubstituteIconsIndexes stored them: reel by reel,
            // and top row first within a reel.
            foreach (var iconPos in _iconsPositions)
            {
                int reel = iconPos.Item1;
                int line = iconPos.Item2;

                path.Add(new FuncIntervalAction(() =>
                {
                    // The fly object starts at the lady's X plus the offsets, but at a Y of one
                    // symbol height plus offsets rather than the lady's own Y.
                    _flyItem.TransformModel.Position = new Vector2D(ladyPosition.X + _iconsOffset.X + _girlOffset.X, MachineEnvironment.ReelConfig.SymbolSize.Y + _iconsOffset.Y + _girlOffset.Y);
                }, true));

                // The lady swaps her cycle for lips, alongside a wait of half the lips duration
                // before the flight step.
                path.Add(new ParallelInterval(
                    new FuncIntervalAction(() => MachineEnvironment.ReelEngine.StopAnimation(lady, "cycle"), true),
                    new FuncIntervalAction(() => MachineEnvironment.ReelEngine.StartAnimation(lady, "lips"), true),
                    new EmptyIntervalAction(_lipsDuration / 2)));

                // The flight ends at the target cell's centre from GetPosition and moves linearly
                // over 600 ms, while the object scales from 0.2 to 1 over 542 ms. The nested wait
                // restarts cycle on the lady 40 ms before the full lips duration has passed.
                var flyAction = new MoveToPositionAction(_flyItem, GetPosition(reel, line), FLY_DURATION).WithInterpolateFunction(Vector2D.LinearInterpolation);

                path.Add(new ParallelInterval(
                    flyAction,
                    new ScaleAction(_flyItem, LIPS_SCALE_DURATION, new Vector2D(0.2f, 0.2f), new Vector2D(1f, 1f)),
                    new FuncIntervalAction(() => _flyItem.PostStateMachineEvent("lips"), true),
                    new SequenceInterval(
                        new EmptyIntervalAction(_lipsDuration / 2 - 40),
                        new FuncIntervalAction(() => MachineEnvironment.ReelEngine.StartAnimation(lady, "cycle"), true))
                ));

                // Each cell gets its explosion before the next flight begins.
                path.Add(GetBoomObjectAction(reel, line));
            }

            // The collapse and transform follow only after every cell has been served.
            path.Add(GetLadyFinishAnimation(lady, ladyLine));

            return new SequenceInterval(path);
        }

        /// <summary>
        /// Получить действие анимации "boom"
        /// </summary>
        /// <param name="reel">Индекс барабана</param>
        /// <param name="line">Индекс строки</param>
        private AbstractIntervalAction GetBoomObjectAction(int reel, int line)
        {
            var path = new List<AbstractIntervalAction>();

            path.Add(new FuncIntervalAction(() =>
            {
                _flyItem.PostStateMachineEvent("default");
                // The explosion is placed at the cell's top-left corner, not its centre, through
                // SetPosition, which adds the holder offset. Symbols of 200 by 180 at reel 3, row
                // 1 give (600, 180) plus that offset.
                SetPosition(_boomObject, new Vector2D(MachineEnvironment.ReelConfig.SymbolSize.X * reel, MachineEnvironment.ReelConfig.SymbolSize.Y * line));
            }, true));

            // Alongside the show animation, the entity's draw index becomes 29 after half of the
            // show clip's duration, and the step then waits the other half less 50 ms.
            path.Add(new ParallelInterval(
                new FuncIntervalAction(() => _boomObject.PostStateMachineEvent("show"), true),
                new SequenceInterval(
                    new EmptyIntervalAction(_boomObject.StateMachine.FindStateById("show").EnterAction.DurationInMilliseconds / 2),
                    new FuncIntervalAction(() => GetEntity(reel, line).Set(_drawIdx, 29), true),
                    new EmptyIntervalAction(_boomObject.StateMachine.FindStateById("show").EnterAction.DurationInMilliseconds / 2 - 50))));

            path.Add(new FuncIntervalAction(() =>
            {
                // Runs after the show waits, so animations stop and the explosion is reset only
                // once the draw index has changed.
                MachineEnvironment.ReelEngine.StopAllAnimations();
                _boomObject.PostStateMachineEvent("default");
                var position = new Vector2D(-200, -200);
                // Set directly rather than through SetPosition, so the holder offset is not added
                // to this parking spot.
                _boomObject.TransformModel.Position = position;
            }, true));

            return new SequenceInterval(path);
        }

        /// <summary>
        /// Получить действие анимации "collapse" для девочки
        /// </summary>
        /// <param name="lady">Объект сущности девочки</param>
        /// <param name="ladyLine">Индекс строки, на которой расположена девочка</param>
        private AbstractIntervalAction GetLadyFinishAnimation(Entity lady, int ladyLine)
        {
            var path = new List<AbstractIntervalAction>();

            path.Add(new ParallelInterval(
                new FuncIntervalAction(() =>
                {
                    MachineEnvironment.ReelEngine.StopAnimation(lady, "cycle");
                    // The collapse clip and its wait both use the lady's row, matching the wild
                    // clip chosen in Run.
                    MachineEnvironment.ReelEngine.StartAnimation(lady, $"collapse_{ladyLine}");
                }, true),
                new EmptyIntervalAction(_collapseDuration[ladyLine])

                ));

            path.Add(GetLadyTransformAction(lady));

            return new SequenceInterval(path);
        }

        /// <summary>
        /// Получить действие анимации замены девочки на новую серию
        /// </summary>
        /// <param name="lady">Объект сущности девочки</param>
        private AbstractIntervalAction GetLadyTransformAction(Entity lady)
        {
            // Once the transform duration has passed, the lady gets the same draw index 29 as the
            // substituted icons.
            return new SequenceInterval(
                new ParallelInterval(
                    new FuncIntervalAction(() => MachineEnvironment.ReelEngine.StartAnimation(lady, "transform"), true),
                    new EmptyIntervalAction(_transformDuration)),
                new FuncIntervalAction(() => lady.Set(_drawIdx, 29), true));
        }

        /// <summary>
        /// Получить сущность иконки девочки
        /// </summary>
        /// <param name="reel">Индекс барабана</param>
        /// <param name="line">Индекс строки</param>
        private Entity GetEntity(int reel, int line)
        {
            return MachineEnvironment.ReelEngine.GetStopedEntity(reel, line);
        }

        /// <summary>
        /// Получить позицию иконки
        /// </summary>
        /// <param name="reel">Индекс барабана</param>
        /// <param name="line">Индекс строки</param>
        private Vector2D GetPosition(int reel, int line)
        {
            // Cell centre in scene coordinates: with holder offset (100, 50), symbols of 200 by
            // 180 and a centre offset of (100, 90), reel 1, row 2 gives (400, 500).
            return new Vector2D((_iconsOffset.X + (MachineEnvironment.ReelConfig.SymbolSize.X * reel) + _iconsCenterOffset.X), _iconsOffset.Y + (MachineEnvironment.ReelConfig.SymbolSize.Y * line) + _iconsCenterOffset.Y);
        }

        /// <summary>
        /// Получить позицию объекта девочки
        /// </summary>
        /// <param name="ladyPosition">Позиция девочки</param>
        private Vector2D GetLadyItemPosition(Vector2D ladyPosition)
        {
            return new Vector2D(ladyPosition.X + _girlOffset.X, ladyPosition.Y + _girlOffset.Y);
        }

        /// <summary>
        /// Установить позицию
        /// </summary>
        /// <param name="item">Нода</param>
        /// <param name="position">Позиция</param>
        private void SetPosition(ControlNode item, Vector2D position)
        {
            // The position passed in is relative to the icons holder.
            item.TransformModel.Position = position + _iconsOffset;
        }

        /// <summary>
        /// Проверка запуска компонента
        /// </summary>
        private bool CheckFeature()
        {
            // Only reel 2 is checked, so icon 16 on any other reel does not start the feature.
            return GameStateMachine.Stop.CurrentResponse.ViewReels[2].Contains(16);
        }

        /// <summary>
        /// Получить индекс строки, где расположена девочка
        /// </summary>
        private int GetLadyRowIndex()
        {
            return GameStateMachine.Stop.CurrentResponse.ViewReels[2].IndexOf(16);
        }

        /// <summary>
        /// Установить индексы иконок, которые могут быть заменены
        /// </summary>
        /// <param name="viewReels">Список индексов иконок по барабанам</param>
        private void SetSubstituteIconsIndexes(List<List<int>> viewReels)
        {
            // Cleared on each run so that cells from an earlier spin are not replayed.
            _iconsPositions.Clear();

            for (int reel = 0; reel < viewReels.Count; reel++)
            {
                for (int row = 0; row < viewReels[reel].Count; row++)
                {
                    int iconIndex = viewReels[reel][row];
                    // Ids 18 to 26 inclusive qualify, and each match stores its reel, row and id:
                    // viewReels[0] of [5, 18, 30] adds (0, 1, 18).
                    if (iconIndex >= 18 && iconIndex <= 26)
                    {
                        _iconsPositions.Add(new Tuple<int, int, int>(reel, row, iconIndex));
                    }
                }
            }
        }
    }
}

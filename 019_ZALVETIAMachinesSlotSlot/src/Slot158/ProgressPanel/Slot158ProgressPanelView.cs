/*
 * Slot158 progress panel view. For each progress icon on reel engine 0, it swaps the icon for its
 * substitute and flies a coin to a fly holder. It also shows three progress step markers.
 * Initialize must run first, because it caches the engine, the slot_0 offset, scene objects,
 * sounds and entity component indexes that the other methods read. _currentLoopProgressStep is
 * shared by InitializeProgressSteps, UpdateProgressSteps and SetActiveStates.
 */
using System;
using System.Collections.Generic;
using Evtero;
using Evtero.Actions;
using Evtero.Actions.Interval;
using Evtero.Components;
using Evtero.Entities;
using Evtero.Ext;
using Evtero.Scene.V2;
using ReelsEngine.BaseGame;
using ZALVETIA.Machines.Slot.EnvironmentComponents;
using ZALVETIA.Machines.Slot.Components.ProgressPanel;
using ReelsEngine.BaseGame.ReelNetAPI;
using SceneObject = Evtero.Scene.V2.SceneObject;
using Index = Evtero.Entities.Index;
using MoveToObject = Evtero.Ext.MoveToObject;
using ZALVETIA.Machines.Slot.MultiEngine;
using ZALVETIA.Machines.Slot.ReelEngineExtentions;
using ZALVETIA.Machines.Slot.Slot.Slot129.ProgressPanel;
using Slots.Common;
using static ReelsEngine.V2ToV3Migration.GameComponentExtensions;

namespace ZALVETIA.Machines.Slot.Slot.Slot158.ProgressPanel
{
	internal class Slot158ProgressPanelView(IEventAggregator eventAggregator, int progressionIconId, int progressionSubstituteIconId) : Slot129ProgressPanelView(eventAggregator, progressionIconId, progressionSubstituteIconId)
	{
        private const string ProgressiveStepPointNamePattern = "progress_step{0}";
        private const string ProgressiveStepActiveStateId = "active";
        private const string CoinWinObjectId = "icon_16_sound";
        private const string FlyHolderObjectId = "fly_holder";
        private const string CoinSoundObjectId = "coin_sound";

        /// <summary>
        /// The coin flight in GetFlyBallAction ends at the fly_holder scene object found in
        /// Initialize.
        /// </summary>
        protected override GameComponent TargetTofly
        {
            get { return _flyHolder; }
        }

        /// <summary>
        /// Engine 0 of the multi engine, used for every icon lookup, substitution and position.
        /// </summary>
        private ReelsEngine.ReelEngine _regularReelEngine;
        private MultiEngineMachineEnvironment _machineEnvironment;
        /// <summary>
        /// Scene position of slot_0, added to entity positions to get scene coordinates.
        /// </summary>
        private Vector2D _regularReelSlotPosition;

        /// <summary>
        /// Index into _progressiveSteps. It must stay between 0 and 2, because UpdateProgressSteps
        /// indexes the array with it.
        /// </summary>
        private int _currentLoopProgressStep;

        //Дочерние прогресс сцены основного экрана
        private SceneObject[] _progressiveSteps;
        private SceneObject _flyHolder;
        private SoundSceneObject _coinSound;
        private SoundSceneObject _coinWinSound;

        //Переменные событий
        private Index _iconActionDrawableIndex;
        private Index _iconActionReelIndex;
        private Index _iconActionLineIndex;

        public override void Initialize(ProgressPanelViewParameters parameters)
        {
            base.Initialize(parameters);
            // Throws InvalidCastException unless the environment is a
            // MultiEngineMachineEnvironment.
            _machineEnvironment = (MultiEngineMachineEnvironment)parameters.MachineEnvironment;

            _regularReelEngine = _machineEnvironment.MultiReelEngines.ReelEngines[0];

            _regularReelSlotPosition = ((ZALVETIA.Machines.Slot.EnvironmentComponents.MachineEnvironment)_machineEnvironment).SlotScene.BfSearch("slot_0")
                .GetTransformModel()
                .Position;

            //Изи прогресс
            _flyHolder = ((ZALVETIA.Machines.Slot.EnvironmentComponents.MachineEnvironment)_machineEnvironment).SlotScene.BfSearch(FlyHolderObjectId) as SceneObject;

            //Звуки в полете
            _coinSound = ((ZALVETIA.Machines.Slot.EnvironmentComponents.MachineEnvironment)_machineEnvironment).SlotScene.BfSearch<SoundSceneObject>(CoinSoundObjectId);
            _coinWinSound = ((ZALVETIA.Machines.Slot.EnvironmentComponents.MachineEnvironment)_machineEnvironment).SlotScene.BfSearch<SoundSceneObject>(CoinWinObjectId);

            //Дочерние прогресс сцены основного экрана
            _progressiveSteps = new SceneObject[3];
            for (int i = 0; i < 3; i++)
            {
                // Looks up progress_step0 to progress_step2. The "as" cast yields null for a
                // missing or differently typed object, and posting a step event to it would then
                // fail.
                _progressiveSteps[i] = MachineEnvironment.SlotScene
                    .BfSearch(string.Format(ProgressiveStepPointNamePattern, i)) as SceneObject;
            }

            //Работа с иконками в полете
            _iconActionDrawableIndex = _regularReelEngine.EntitiesEngine.GetComponentIndex(ReelsEngine.Components.ComponentNames.DrawableIndex);
            // Component indexes are cached here so the per-icon actions can read reel and line and
            // write the drawable index without repeated lookups.
            _iconActionReelIndex = _regularReelEngine.EntitiesEngine.GetComponentIndex(ReelsEngine.Components.ComponentNames.ReelIndex);
            _iconActionLineIndex = _regularReelEngine.EntitiesEngine.GetComponentIndex(ReelsEngine.Components.ComponentNames.LineIndex);
        }

        /// <summary>
        /// Empty override, so the base reaction to the win-enter action does not run.
        /// </summary>
        protected override void OnWinEnterActionDone()
        {
        }

        protected override AbstractIntervalAction GetFlyBallAction(ReelsEngine.BaseGame.IconIndex icon, GameComponent progressBall)
        {
            // Finds the stopped entity at the icon's reel and line on engine 0. If there is none,
            // a zero-length action is returned and no coin flies.
            var progressEntity = _regularReelEngine.GetStopedEntity(icon.Reel, icon.Line);

            if(progressEntity != null)
            {
                _animEntities.Add(progressEntity);

                var coinSoundAction = new FuncIntervalAction(() =>
                {
                    // Calling Stop before Play restarts the sound even if an earlier coin is still
                    // playing it.
                    _coinSound.Stop();
                    _coinSound.Play();
                });

                var coinWinSoundAction = new FuncIntervalAction(() =>
                {
                    _coinWinSound.Stop();
                    _coinWinSound.Play();
                });

                // Steps in order: win sound, icon swap, ball placed at the icon's center and
                // shown, flight sound, a 512 ms linear move to the fly holder, and the ball
                // returned to its default state.
                return new SequenceInterval(
                    coinWinSoundAction,
                    GetIconAction(progressEntity),
                    new FuncIntervalAction(() => progressBall.GetTransformModel().Position = GetIconMiddlePosition(progressEntity)),
                    new FuncIntervalAction(() => progressBall.PostStateMachineEvent("show")),
                    coinSoundAction,
                    new MoveToObject(progressBall as SceneObject, TargetTofly as SceneObject) { DurationInMilliseconds = 512 }
                        .WithInterpolateFunction(Vector2D.LinearInterpolation),
                    new FuncIntervalAction(() => progressBall.PostStateMachineEvent("default")));
            }

            return new EmptyIntervalAction(0);
        }

        /// <summary>
        /// Установить прогресс в соответствии с заданным
        /// </summary>
        /// <param name="initialStep">Текущий шаг прогресса</param>
        public void InitializeProgressSteps(int initialStep)
        {
            // Setting the field first makes the next call take its equal-step branch, so
            // initialization only refreshes the markers. For example, initial step 1 leaves step 0
            // active and steps 1 and 2 default.
            _currentLoopProgressStep = initialStep;
            UpdateProgressSteps(_currentLoopProgressStep);
        }
        
        /// <summary>
        /// Обновить прогресс в соответствии с заданным
        /// </summary>
        /// <param name="nextStep">Следующий шаг прогресса</param>
        public void UpdateProgressSteps(int nextStep)
        {
            // On a change, only the marker at the old step gets the win event and the new step is
            // stored. Markers are refreshed only when the same step is passed again.
            if (nextStep != _currentLoopProgressStep)
            {
                _progressiveSteps[_currentLoopProgressStep].PostStateMachineEvent("win");
                _currentLoopProgressStep = nextStep;
            }
            else
            {
                SetActiveStates();
            }
        }

        /// <summary>
        /// Замена иконок прогресса на иконки-заменители
        /// </summary>
        /// <param name="entity">Сущность иконки</param>
        /// <returns></returns>
        protected override AbstractIntervalAction GetIconAction(Entity entity)
        {
            var changeIconAction = new FuncIntervalAction(() =>
            {
                // The engine swaps the progression icon for its substitute at the entity's reel
                // and line. The entity's drawable index is also set, so it draws the substitute.
                _regularReelEngine.SubstituteEntity(entity.Get<int>(_iconActionReelIndex),
                    entity.Get<int>(_iconActionLineIndex), _progressionIconId, _progressionSubstituteIconId);
                entity.Set(_iconActionDrawableIndex, _progressionSubstituteIconId);
            });

            // The start icon action for engine index 0 runs first, then the swap. Last, every
            // entity marked with SubstituteSystem.SubstituteMarker is removed.
            return
                new SequenceInterval(
                    //Иконка на которой лампочка
                    ProgressPanelHelper.GetStartIconAction(_machineEnvironment, 0, entity),
                    //Подмена иконки
                    changeIconAction,
                    //Удаление сущностей полета лампочки
                    new FuncIntervalAction(() =>
                        {
                            _regularReelEngine.EntitiesEngine.RemoveEntitiesByFilter(
                                SubstituteSystem.SubstituteMarker);
                        })
                );
        }

        public override void SetActive(bool isEnable)
        {
            Panel.PostStateMachineEvent(isEnable ? "show" : "hide");
        }

        private Vector2D GetIconMiddlePosition(Entity entity)
        {
            var entityPosition = entity.Get<Vector2D>(_regularReelEngine.EntitiesEngine.GetComponentIndex(ReelsEngine.Components.ComponentNames.Position));
            // Entity positions are relative to slot_0, so the slot position and half the symbol
            // size are added. For example, slot (100, 50), entity (0, 200) and symbol size (180,
            // 160) give (190, 330).
            return _regularReelSlotPosition + entityPosition + Vector2D.Divide(_regularReelEngine.ReelConfig.SymbolSize, 2f);
        }

        public override void BonusFinished(int value, int size, double coins,
            List<ReelsEngine.BaseGame.IconIndex> icons)
        {
            // Only resets the prize object to default. The value, size, coins and icons are not
            // used.
            Prize.PostStateMachineEvent("default");
        }

        private void SetActiveStates()
        {
            for (int i = 0; i < 3; i++)
            {
                // Steps below the current index show active and the rest show default. For
                // example, current step 2 makes steps 0 and 1 active and step 2 default.
                if (i < _currentLoopProgressStep)
                {
                    _progressiveSteps[i].PostStateMachineEvent(ProgressiveStepActiveStateId);
                }
                else
                {
                    _progressiveSteps[i].PostStateMachineEvent("default");
                }
            }
        }
	}
}

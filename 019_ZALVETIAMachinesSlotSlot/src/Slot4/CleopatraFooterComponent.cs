/*
 * Drives the line buttons of a slot footer. It finds the scene's line buttons and sends a
 * LinesSetPressed message when one is released. It asks the footer to redraw them when the
 * selected line count or the player's level changes. Load stores the game environment, and
 * CreateFooter stores the scene and the footer. Initialize needs all three, because it reads the
 * line model's count and then looks up buttons and registers them with the footer. Unload detaches
 * the level handler and drops the session, feature manager and scene references.
 */
using System;
using System.Collections.Generic;
using ZALVETIA.Machines.Managers;
using ZALVETIA.Machines.Slot.Events;
using ZALVETIA.Machines.Slot.Events.BetEvents;
using ZALVETIA.Machines.Slot.Events.FooterEvents;
using ZALVETIA.Machines.Slot.Factory;
using ZALVETIA.Machines.Slot.Footer;
using ZALVETIA.Machines.Slot.SlotCommon;
using Evtero.Components;
using Evtero.Events;
using Evtero.Scene.V3.Widgets;
using ReelsEngine.V2ToV3Migration;
using Slots.Common;
using Slots.Common.SlotUi.Footer;
using Slots.Common.Utils;
using Evtero.Ext.Utils;

namespace ZALVETIA.Machines.Slot.Slot.Slot4
{
    /// <summary>
    /// Класс для управления линиями на игровом поле(добавление / удаление линий).
    /// Так же позволяет реагировать на изменение лимита линий
    /// </summary>
    public class CleopatraFooterComponent : FooterWithGameStateMachine
    {
        private readonly List<WidgetNode> _lineButtons = new List<WidgetNode>();
        private GameComponent _gameScene;

        /// <summary>
        /// Selected line count, refreshed by each LinesChanged message.
        /// </summary>
        private int _lastLinesCount;
        /// <summary>
        /// Number of lines the bet manager currently allows; reread on each level change.
        /// </summary>
        private int _avalableLinesCount;
        /// <summary>
        /// Line count of the line model; it bounds the button id search.
        /// </summary>
        private int _maxLinesCount;
        private GameSession _session;
        private GameFeatureManager _featureManager;
        private ReelsEngine.BaseGame.GameEnvironment _environment;
        private CleopatraFooter _cleopatraFooter;

        public override void Load(LoadContext context)
        {
            base.Load(context);

            _environment = context.GameEnvironment;
        }

        public override void Initialize()
        {
            base.Initialize();

            _avalableLinesCount = MachineEnvironment.BetManager.MaxLinesCount;
            _lastLinesCount = MachineEnvironment.BetManager.LinesCount;
            _maxLinesCount = _environment.LineModel.LineCount;

            InitLineButtons();
            SubscribeForUserLevelChanges();
        }

        protected override SpinStopFooter CreateFooter(LoadContext context, ISlotFooter footerScene)
        {
            _cleopatraFooter = PostConstructionFactory.Create(
                () =>
                    new CleopatraFooter(context.ResponseWrapper.AutoSpinEnabled,
                        MachineEnvironment.EventAggregator), footerScene);
            _gameScene = context.Scene;
            return _cleopatraFooter;
        }

        private void InitLineButtons()
        {
            const string idFormat = @"line_btn_";
            // The loop is inclusive, so the ids line_btn_0 through line_btn_N are all tried;
            // absent ids are skipped, so gaps are allowed.
            for (var index = 0; index <= _maxLinesCount; index++)
            {
                var widgetId = $"{idFormat}{index}";
                var widget = _gameScene.FindById<AbstractButtonNode>(widgetId);
                if (widget == null)
                    continue;
                _cleopatraFooter.RegisterLineButton(widget);
                _lineButtons.Add(widget);
                widget.TouchEvent += (o, e) =>
                {
                    // Only the release part of a touch selects lines.
                    e.FilterEvent<UpEvent>(() => LineBtnOnTouchUp(o, e));
                };
            }

            _cleopatraFooter.UpdateLineButtons(_lastLinesCount, _avalableLinesCount);
        }

        public override void Handle(LinesChanged message)
        {
            base.Handle(message);

            _lastLinesCount = (int)message.Count;
            _cleopatraFooter.UpdateLineButtons(_lastLinesCount, _avalableLinesCount);
        }

        private void SubscribeForUserLevelChanges()
        {
            _featureManager = MachineEnvironment.BetManager;
            _session = MachineEnvironment.GameSession;
            _session.LevelChanged += GameSessionOnLevelChanged;
        }

        private void GameSessionOnLevelChanged(int level)
        {
            // Rereads the limit on every level change while keeping the selected count unchanged.
            _avalableLinesCount = _featureManager.MaxLinesCount;
            _cleopatraFooter.UpdateLineButtons(_lastLinesCount, _avalableLinesCount);
        }

        private void LineBtnOnTouchUp(WidgetNode btn, AbstractTouchEvent e)
        {
            // The index is the button's place in the found list plus one, not the digit in its id:
            // with line_btn_0 missing and line_btn_1 found first, pressing it sends 1.
            var lineIndex = _lineButtons.IndexOf((ButtonNode)btn) + 1;
            MachineEnvironment.EventAggregator.SendMessageAsync(new LinesSetPressed(lineIndex));
        }

        public override void Unload(LoadContext context)
        {
            if (_session != null)
            {
                _session.LevelChanged -= GameSessionOnLevelChanged;
            }
            _gameScene = null;

            _session = null;
            _featureManager = null;
            base.Unload(context);
        }
    }
}

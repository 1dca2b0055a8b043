/*
 * Animates a number drawn by a row of 50 bitmap text cells that shift to show each value. SetValue
 * stores the target and limits how far below it counting may start. AnimateValue then counts up
 * one unit per step from the previous value, while ReDrawValue jumps straight to the target. A
 * single action activator runs the current animation on the frame pulse and is paused while the
 * game scene is inactive. Initialize must run before the other members.
 */
namespace ZALVETIA.Machines.Slot.Slot.Slot200.Quests
{
    using System.Collections.Generic;
    using System.Linq;
    using Evtero;
    using Evtero.Actions;
    using Evtero.Actions.Interval;
    using Evtero.Ext.Actions;
    using Slots.Common;
    using Slots.Common.ShiftedCounter;
    using Slots.Common.Utils;

    internal class ValueAnimator : IValueAnimator
    {
        /// <summary>
        /// The largest span counted through; a bigger jump starts counting 100 below the target.
        /// </summary>
        private const int CountingDelta = 100;
        private const int ShiftDuration = 250;
        /// <summary>
        /// Number of digit cells built in the counting line.
        /// </summary>
        private const int DigitsBufferSize = 50;

        private readonly Evtero.Scene.V3.AbstractNode _gameScene;

        private ActionActivator _actionActivator;

        private ActionLauncher _actionLauncher;

        private readonly ValueItem _value;

        public ValueAnimator(Evtero.Scene.V3.AbstractNode gameScene)
        {
            this._gameScene = gameScene;
            this._value = new ValueItem();
        }

        public void Initialize(Evtero.Scene.V3.AbstractNode valueHolder, IFramePulse framePulse)
        {
            // Starts out holding an empty zero-length action until the first real animation
            // replaces it.
            this._actionActivator = new ActionActivator(framePulse) { Action = new EmptyIntervalAction(0) };
            this._actionLauncher = new ActionLauncher(framePulse);
            var cellPropsProvider = new CellPropsProvider();
            this._value.Text = valueHolder.FindById<Evtero.Scene.V3.BitmapTextNode>("digital_txt");
            var sample = valueHolder.FindById<Evtero.Scene.V3.BitmapTextNode>("symbol_txt");
            var holder = valueHolder.FindById<Evtero.Scene.V3.ContainerNode>("symbol_holder");
            this._value.CountingLine = this.GetCountingLine(cellPropsProvider, sample, holder);
            // The sample and the plain text node are hidden, so only the cells built from the
            // sample show the value.
            sample.Visible = false;
            this._value.Text.Visible = false;
            // FreeResources removes this handler again.
            this._gameScene.ActiveChanged += this.OnActiveChanged;
        }

        public void FreeResources()
        {
            this._actionActivator?.Stop();
            this._gameScene.ActiveChanged -= this.OnActiveChanged;
        }

        public void SetValue(double value)
        {
            // Any running count is ended before the target changes.
            this._actionActivator.End();
            this._value.CurValue = value;
            // With PrevValue 0 and a new value 250, PrevValue becomes 150, so counting runs from
            // 150 to 250. A value at or below PrevValue leaves PrevValue unchanged.
            if (this._value.CurValue - this._value.PrevValue > CountingDelta)
            {
                this._value.PrevValue = this._value.CurValue - CountingDelta;
            }
        }

        public void ReDrawValue()
        {
            this.StartValueAnimations(true);
        }

        public void AnimateValue()
        {
            this.StartValueAnimations(false);
        }

        /// <summary>
        /// Starts value animation.
        /// </summary>
        /// <param name="doNotCount">Just redraw value or count.</param>
        public void StartValueAnimations(bool doNotCount)
        {
            var actions = new List<AbstractIntervalAction>();
            var value = this._value;
            double from = value.PrevValue,
                to = value.CurValue;
            if (doNotCount)
            {
                // Redrawing catches PrevValue up, so a later count starts from the value now
                // shown.
                value.PrevValue = value.CurValue;
                var action = value.CountingLine.GetShiftAction(to);
                actions.Add(action);
            }
            else
            {
                // One step per unit, both ends included: counting 150 to 250 gives 101 steps. The
                // int cast drops any fraction of the gap.
                var count = (int)(to - from) + 1;
                // The shift action is built only when each repeat runs, reading the current from,
                // so every repeat shows the next value.
                var shiftingAction = new MultipleFactoredLazyAction(() => value.CountingLine.GetShiftAction(from));
                // After each step PrevValue takes the value just shown and from moves up by one,
                // so PrevValue tracks progress if the count is ended early.
                shiftingAction.Done += () => value.PrevValue = from++;
                var shiftingActionInterval = new RepeatInterval(shiftingAction, count);
                actions.Add(shiftingActionInterval);
            }

            // The old action is ended before the new one is set, so only one animation runs at a
            // time.
            this._actionActivator.End();
            this._actionActivator.Action = new ParallelInterval(actions);
            this._actionActivator.Start();
        }

        private LineCells GetCountingLine(CellPropsProvider cellPropsProvider, Evtero.Scene.V3.BitmapTextNode sample, Evtero.Scene.V3.ContainerNode holder)
        {
            var cells = Enumerable
                .Range(0, DigitsBufferSize)
                .Select(x =>
                    {
                        // Each cell copies the sample's font and size and is added to the holder;
                        // the sample serves only as a template.
                        var result = new Evtero.Scene.V3.BitmapTextNode(sample.Game, sample.ContentManager
                        ) { FontName = sample.FontName };
                        result.BoundingRect = new Evtero.Rectangle(result.BoundingRect.X, result.BoundingRect.Y, sample.BoundingRect.Size().Width, sample.BoundingRect.Size().Height);
                        holder.AddChild(result);
                        return result;
                    })
                .ToList();
            return new LineCells(holder.BoundingRect.Size(), sample.BoundingRect.Size(), ShiftDuration, cells, cellPropsProvider);
        }

        /// <summary>
        /// Holds the state of the single displayed value: its text node, cell line, and previous
        /// and target values.
        /// </summary>
        protected internal class ValueItem
        {
            public Evtero.Scene.V3.BitmapTextNode Text;
            public Slots.Common.ShiftedCounter.LineCells CountingLine;
            public double PrizePool;
            public double PrevValue;
            public double CurValue;
        }

        private void OnActiveChanged(Evtero.Components.GameComponent pulser)
        {
            // Both pausers follow the game scene's Active flag, so animations freeze while it is
            // inactive.
            this._actionActivator.Pause = !pulser.Active;
            this._actionLauncher.Pause = !pulser.Active;
        }
    }
}

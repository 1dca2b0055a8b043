/*
 * Scene control for a sticky icon whose scene resource is chosen by tag, showing a coin value in
 * every coin text node it contains. Visual states are switched by posting named events to the root
 * state machine. The async variants also wait for the matching animation's length, so callers can
 * sequence later steps after it. InitializeComponents must run before any state or value call,
 * because it caches the root node and the text nodes.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using ZALVETIA.Machines.Core.BaseGame;
using ZALVETIA.Machines.Core.Utils;
using ZALVETIA.Machines.Shared.Slot.Components.MovableIcons;
using Evtero;
using Evtero.Ext;
using Evtero.Scene.V3;
using Slots.Common.Helpers;
using Slots.Common.Scene.Resources;
using Slots.Common.Scene.Resources.Slot;
using Slots.Common.Screen;
using Slots.Common.Utils;

namespace ZALVETIA.Machines.Slot.Slot.Slot409.ReSpins.Sticky
{
    [NotUniquePerMoment(50)]
    [DynamicSlotResource("game409/slot/sticky_icons/{tag}.object")]
    public class Slot409StickyIconUiControl : UiControl, IMovableIcon
    {
        private IReadOnlyList<BitmapTextNode> _coin_txt;

        private ControlNode _node;
        private IconIndex _iconIndex;

        public AbstractNode Node { get { return this; } }
        public Point CurrentPosition { get; set; }
        public double CoinsValue { get; private set; }

        public IconIndex IconIndex
        {
            get { return _iconIndex; }
            set
            {
                _iconIndex = value;
                CurrentPosition = value.AsPoint();
            }
        }

        public Slot409StickyIconUiControl(AbstractNode rootNode) : base(rootNode)
        {
        }

        public void Win()
        {
            _node.PostStateMachineEvent("win");
        }

        public Task WinAsync(CancellationToken token)
        {
            _node.PostStateMachineEvent("win");
            // Waits the win animation's duration plus 100 ms before completing. The token is
            // observed both by the timer and through WithCancellation.
            return GameTimer.Wait((int)_node.GetAnimation("win").DurationInMilliseconds + 100, FramePulse, token)
                .WithCancellation(token);
        }

        public void Anim()
        {
            _node.PostStateMachineEvent("anim");
        }

        public Task AnimAsync(CancellationToken token)
        {
            _node.PostStateMachineEvent("anim");
            // Unlike WinAsync, this waits exactly the anim duration with no extra margin.
            return GameTimer.Wait((int)_node.GetAnimation("anim").DurationInMilliseconds, FramePulse, token)
                .WithCancellation(token);
        }

        public void Idle()
        {
            _node.PostStateMachineEvent("idle");
        }

        public void Highlight()
        {
            _node.PostStateMachineEvent("highlight");
        }

        protected override void InitializeComponents()
        {
            base.InitializeComponents();

            _node = (ControlNode)_sceneObject;
            _coin_txt = _sceneObject.FindAllById<BitmapTextNode>("coin_txt");
        }

        public void SetValue(double value)
        {
            // Keeps the raw value in CoinsValue and writes one formatted string to every coin_txt
            // node, so all copies show the same text.
            CoinsValue = value;
            string txt = Format(value);
            _coin_txt.ForEach(x => { x.TextRenderer.Text = txt; });
        }

        private string Format(double value)
        {
            // Uses the shared shortened-number formatter with the "#.#" pattern and floor rounding
            // rather than rounding to the nearest value.
            return value.ToShortenedString(3, 1, "#.#", TypeExtensions.RoundingMode.Floor);
        }
    }
}

using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Evtero.Scene.V3;
using Slots.Common.Screen;

namespace ZALVETIA.Common.UI.Model.MonsterMiniGame
{
    /// <summary>
    /// A wheel of the monster mini game: its prize wheel and its weapon wheel, as each wheel's
    /// control lays them out before it initializes (nothing drives the wheels yet: the mini
    /// game's controller is in no file).
    /// </summary>
    public abstract class WheelBase : UiControl
    {
        protected WheelBase(AbstractNode rootNode) : base(rootNode)
        {
        }

        /// <summary>The node that turns as the wheel spins.</summary>
        public abstract AbstractNode WheelNode { get; }

        public PrizeWheel PrizeWheel { get; protected set; }

        public WeaponWheel WeaponWheel { get; protected set; }

        /// <summary>The highlight of the sector the wheel stopped on.</summary>
        protected abstract Task ShowSpotedAnimation();
    }

    /// <summary>
    /// The prize wheel: its wedges, their prizes and the action that lights each prize, index by
    /// index.
    /// </summary>
    public class PrizeWheel
    {
        public ControlNode Node { get; set; }

        public List<ControlNode> Wedges { get; } = new List<ControlNode>();

        public List<ControlNode> PrizeNodes { get; } = new List<ControlNode>();

        public List<Action> PrizeStates { get; } = new List<Action>();
    }

    /// <summary>
    /// The weapon wheel: a segment for each of its wedges.
    /// </summary>
    public class WeaponWheel
    {
        public ControlNode Node { get; set; }

        public List<WeaponWheelSegmentNode> SegmentNodes { get; set; } = new List<WeaponWheelSegmentNode>();
    }

    /// <summary>
    /// A segment of the weapon wheel: its wedge, the text of its shots' count and, for each
    /// monster, the action that shows the segment's shot type against it.
    /// </summary>
    public class WeaponWheelSegmentNode
    {
        public Dictionary<MonsterNameType, Action> ShotTypeStates { get; set; } = new Dictionary<MonsterNameType, Action>();

        public ControlNode WedgeNode { get; set; }

        public MultilineBitmapTextNode ShotCounTextNode { get; set; }
    }
}

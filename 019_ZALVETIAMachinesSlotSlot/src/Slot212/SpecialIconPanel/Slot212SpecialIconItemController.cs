/*
 * Item controllers for the special-icon panel. Each setter stores its value and writes it to its
 * text node, the win amount in shortened form. GetWinAction posts "win" to the item node and waits
 * for it. The top variant reports fixed bounds given at construction instead of its node's
 * bounding rectangle, so the panel's offset math uses that reference size for it.
 */
using Evtero;
using Evtero.Actions.Interval;
using Evtero.Ext;
using Evtero.Scene.V3;
using Slots.Common.Utils;

namespace ZALVETIA.Machines.Slot.Slot.Slot212.SpecialIconPanel
{
    public class Slot212SpecialIconItemController : ISlot212SpecialIconItemController
    {
        private readonly AbstractNode _itemNode;
        private readonly AbstractTextRendererNode _countText;
        private readonly AbstractTextRendererNode _winAmountText;

        private int _iconsCount;
        private long _winAmount;

        public int IconsCount
        {
            get => _iconsCount;
            set
            {
                _iconsCount = value;
                // The text is rewritten on every set, even when the value is unchanged.
                _countText.TextRenderer.Text = _iconsCount.ToString();
            }
        }

        public long WinAmount
        {
            get => _winAmount;
            set
            {
                _winAmount = value;
                _winAmountText.TextRenderer.Text =
                    _winAmount.ToShortenedString(3, 1, "#.#", default(TypeExtensions.RoundingMode));
            }
        }

        /// <summary>
        /// Index is the item's slot in the panel; the panel multiplies it by the item's height to
        /// get the container offset.
        /// </summary>
        public int Index { get; }
        /// <summary>
        /// Read live from the node each time, and virtual so the top variant can return fixed
        /// bounds.
        /// </summary>
        public virtual Rectangle Bounds => _itemNode.BoundingRect;

        public Slot212SpecialIconItemController(int index, AbstractNode itemNode, AbstractTextRendererNode countText,
            AbstractTextRendererNode winAmountText)
        {
            Index = index;
            _itemNode = itemNode;
            _countText = countText;
            _winAmountText = winAmountText;
        }

        public virtual AbstractIntervalAction GetWinAction()
        {
            return ReelsEngine.V2ToV3Migration.GameComponentExtensions.PostStateMachineEventAndWait(_itemNode, "win", 0f);
        }
    }

    public class Slot212SpecialIconTopItemController : Slot212SpecialIconItemController
    {
        /// <summary>
        /// Fixed at construction, so later changes to the node's size do not change this item's
        /// offset.
        /// </summary>
        public override Rectangle Bounds { get; }

        public Slot212SpecialIconTopItemController(Rectangle referenceBounds, int index, AbstractNode itemNode, AbstractTextRendererNode countText,
            AbstractTextRendererNode winAmountText)
            : base(index, itemNode, countText, winAmountText)
        {
            Bounds = referenceBounds;
        }
    }
}

/*
 * Binds a store card item to its scene nodes: the base store item looks up the price text, card
 * side and fly holder by id under the card's root. Price, selection and processing state are
 * public fields that the card's users set.
 */
using Evtero.Components;
using Evtero.Renderers;
using ReelsEngine.V2ToV3Migration;
using Slots.Common.UI.Store;
using Evtero.Ext;

namespace ZALVETIA.Machines.Slot.Slot.Slot163.MonsterBook
{
    public class Slot163CardInfo : AbstractSlotStoreItem
    {
        public Slot163CardInfo(int id) : base (id) { }

        public int Price;

        public bool IsSelected;

        public int SelectedId;

        public bool IsProcessing;

        public void SetItemCardSideHidden(bool hidden) => ItemSide.Hidden = hidden;

        protected override ITextRenderer GetPriceText(GameComponent rootSceneObject) => rootSceneObject.FindById("card_gem_txt").GetFormattedTextLine();

        protected override GameComponent GetItemSide(GameComponent rootSceneObject) => rootSceneObject.FindById("card_side");

        protected override GameComponent GetFlyHolder(GameComponent rootSceneObject) => rootSceneObject.FindById("card_bounds");

        /// <summary>
        /// The root itself is returned, so the whole card acts as the action button.
        /// </summary>
        protected override GameComponent GetActionButton(GameComponent rootSceneObject) => rootSceneObject;
    }
}

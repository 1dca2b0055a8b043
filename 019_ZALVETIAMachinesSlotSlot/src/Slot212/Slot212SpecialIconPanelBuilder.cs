/*
 * Builds the respin prize panel controller from nodes found in the slot scene. It wraps every
 * "element_{0}" node under "elements" in an item controller whose index follows the node order. It
 * then adds one top-item controller built on the "top_element" node, which reuses the last
 * element's bounds and index. The panel, element holder, cursor, item list and board are then
 * passed together to the panel controller.
 */
using ZALVETIA.Machines.Shared;
using Evtero.Components;
using Evtero.Scene.V3;
using ReelsEngine;
using ReelsEngine.V2ToV3Migration;
using Slots.Common.API.Model.Machine;
using System.Collections.Generic;
using System.Linq;
using ZALVETIA.Machines.Slot.Slot.Slot212.SpecialIconPanel;

namespace ZALVETIA.Machines.Slot.Slot.Slot212
{
    public class Slot212SpecialIconPanelBuilder
    {
        private readonly GameComponent _slotScene;

        public Slot212SpecialIconPanelBuilder(GameComponent slotScene)
        {
            _slotScene = slotScene;
        }
        public ISpecialIconPanelController<SpecialIconWinItem> Build()
        {
            var itemControllers = new List<ISlot212SpecialIconItemController>();

            // The lookups use fixed node ids, so the scene must contain "respin_prize_panel" and
            // "board", and the panel must contain "cursor", "elements" and "top_element".
            var panel = _slotScene.FindById<AbstractNode>("respin_prize_panel");
            var board = _slotScene.FindById<AbstractNode>("board");
            var cursor = panel.FindById<ControlNode>("cursor");
            var elementHolder = panel.FindById<ContainerNode>("elements");

            // Bounds are calculated before the elements are wrapped, because the top controller
            // later takes its Bounds from the last item.
            elementHolder.CalculateBounds(BoundsCalculateOption.None);
            var itemNodes = elementHolder.FindAllByPattern("element_{0}").Cast<AbstractNode>().ToList();
            for (int i = 0; i < itemNodes.Count; i++)
            {
                var prizeText = itemNodes[i].FindById<AbstractTextRendererNode>("prize");
                var amountText = itemNodes[i].FindById<AbstractTextRendererNode>("amount");
                itemControllers.Add(new Slot212SpecialIconItemController(i, itemNodes[i], amountText, prizeText));
            }

            var topCont = panel["top_element"];
            var topPrizeText = topCont.FindById<AbstractTextRendererNode>("prize");
            var topAmountText = topCont.FindById<AbstractTextRendererNode>("amount");
            // Last() throws when no element nodes exist, so the panel needs at least one. With
            // elements 0 to 3, the top controller gets index 3 and the list ends with five
            // controllers.
            var topItem = itemControllers.Last();
            var topItemController = new Slot212SpecialIconTopItemController(topItem.Bounds, topItem.Index, topCont, topAmountText, topPrizeText);
            itemControllers.Add(topItemController);

            return new Slot212SpecialIconPanelController(panel, elementHolder, cursor, itemControllers, board);
        }
    }
}

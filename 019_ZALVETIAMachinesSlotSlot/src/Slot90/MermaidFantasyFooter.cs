/*
 * Centres the footer's border indicator horizontally between a scene placeholder and a given panel
 * width. It finds the placeholder's position in game-scene space by summing the offsets of its
 * parents.
 */
using Evtero;
using Evtero.Components;
using Evtero.Scene.V3;
using Slots.Common;
using Slots.Common.SlotUi.Footer;
using ZALVETIA.Machines.Slot.Footer;

namespace ZALVETIA.Machines.Slot.Slot.Slot90
{
    class MermaidFantasyFooter : SpinStopFooter
    {
        private const string PLACEHOLDER = "indicator_holder";

        public MermaidFantasyFooter(bool autoSpinEnabled, IEventAggregator eventAggregator)
            : base(autoSpinEnabled, eventAggregator)
        {
        }

        public void OffSetFsBorder( GameComponent gameScene, AbstractNode slotScene, int contestPanelWidth)
        {
            SlotFooter.BorderIndicator.TransformModel.Origin = new Vector2D(SlotFooter.BorderIndicator.BoundingRect.Width * 0.5f, 0);
            ControlNode sceneObject = slotScene.BfSearch<ControlNode>(PLACEHOLDER);
            // This is the midpoint of the placeholder's X and the width. An X of 400 and a width
            // of 200 give (400 + 200) * 0.5 = 300, and the origin set above makes this the
            // indicator's centre.
            float resultX = ((GetWorldPosition(gameScene, sceneObject).X + contestPanelWidth) * 0.5f);
            SlotFooter.BorderIndicator.TransformModel.Position = new Vector2D(resultX, SlotFooter.BorderIndicator.TransformModel.Position.Y);
        }

        private Vector2D GetWorldPosition(GameComponent gameScene, ControlNode sceneObject)
        {
            Vector2D result = sceneObject.TransformModel.Position;

            // Only positions are added, so ancestor scale or rotation isn't applied. gameScene
            // must be an ancestor of the node.
            for (var node = sceneObject.Parent; !node.Equals(gameScene); node = node.Parent)
            {
                result += node.TransformModel.Position;
            }

            return result;
        }
    }
}

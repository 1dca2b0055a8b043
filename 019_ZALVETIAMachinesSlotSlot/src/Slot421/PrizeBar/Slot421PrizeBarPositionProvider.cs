/*
 * Computes the evenly spaced cart slot positions of the prize bar from two scene markers. The X
 * gap between cartHolder_0 and cartHolder_1 becomes Spacing, and slot i lies i spacings to the
 * right of the first marker at that marker's Y.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ZALVETIA.Machines.Slot.Scene;
using Evtero;
using Evtero.Scene.V3;
using ReelsEngine.V2ToV3Migration;

namespace ZALVETIA.Machines.Slot.Slot.Slot421.PrizeBar
{
    public class Slot421PrizeBarPositionProvider
    {
        private const string StartPointId = "cartHolder_0";
        private const string SpacingPointId = "cartHolder_1";

        private readonly Lazy<ContainerNode> _startContainer;
        private readonly Lazy<ContainerNode> _secondContainer;

        public float Spacing { get; private set; }

        private List<Vector2D> _positions;

        public Slot421PrizeBarPositionProvider(ISlotSceneProvider sceneProvider)
        {
            _startContainer = new Lazy<ContainerNode>(() => sceneProvider.SlotScene.FindById<ContainerNode>(StartPointId));
            _secondContainer = new Lazy<ContainerNode>(() => sceneProvider.SlotScene.FindById<ContainerNode>(SpacingPointId));
        }

        /// <summary>
        /// This must run before GetPositionAtIndex or GetEndPosition, which read the list it
        /// builds; Spacing stays 0 until then, and each call rebuilds the list from the markers'
        /// current positions.
        /// </summary>
        public void InitializePositions(int cartsCount)
        {
            // With the markers at X 100 and 250, Spacing is 150 and slot 2 lies at X 400.
            Spacing = _secondContainer.Value.TransformModel.Position.X - _startContainer.Value.TransformModel.Position.X;
            _positions = new List<Vector2D>();
            for (var i = 0; i < cartsCount; i++)
            {
                _positions.Add(CreatePosition(i));
            }
        }

        public Vector2D GetPositionAtIndex(int index) => _positions[index];

        /// <summary>
        /// With a cartsCount of 0 the list is empty, and Last throws InvalidOperationException.
        /// </summary>
        public Vector2D GetEndPosition() => _positions.Last();

        private Vector2D CreatePosition(int index) =>
            new Vector2D(_startContainer.Value.TransformModel.Position.X + index * Spacing, _startContainer.Value.TransformModel.Position.Y);
    }
}

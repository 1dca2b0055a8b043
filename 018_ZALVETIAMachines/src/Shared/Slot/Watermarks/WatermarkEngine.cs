using System.Collections.Generic;
using Evtero;
using Evtero.Entities;
using ReelsEngine.EntityTools;

namespace ZALVETIA.Machines.Shared.Slot.Watermarks
{
    /// <summary>
    /// The watermarks over a slot's reels: each stands at a place (reel, line) and is drawn on its layer over the reel
    /// engine's icon of that place; the slot's data gives those it starts with.
    /// </summary>
    public class WatermarkEngine<T> where T : class
    {
        private readonly Engine _entitiesEngine;
        private readonly WatermarkRenderNode<T> _renderNode;
        private readonly EntityComponentCollection _components;
        private readonly IWatermarkDataProvider<T> _dataProvider;
        private readonly Dictionary<Point, T> _watermarks = new Dictionary<Point, T>();

        public WatermarkEngine(Engine entitiesEngine, WatermarkRenderNode<T> renderNode, EntityComponentCollection components,
            IWatermarkDataProvider<T> dataProvider)
        {
            _entitiesEngine = entitiesEngine;
            _renderNode = renderNode;
            _components = components;
            _dataProvider = dataProvider;
        }

        public IReadOnlyDictionary<Point, T> Watermarks => _watermarks;

        public void SetInitialWatermarks()
        {
            foreach (var watermark in _dataProvider.GetInitialWatermarks())
            {
                AddWatermark(watermark.Key, watermark.Value);
            }
        }

        public void AddWatermark(Point position, T item)
        {
            _watermarks[position] = item;
            _renderNode.Show(position, item, GetIconPosition(position));
        }

        public void RemoveWatermark(Point position)
        {
            if (_watermarks.Remove(position))
            {
                _renderNode.Hide(position);
            }
        }

        /// <summary>Where the reel engine's icon of the place (X its reel, Y its line) stands.</summary>
        private Vector2D GetIconPosition(Point position)
        {
            foreach (var entity in _entitiesEngine.GetAllEntities().Array)
            {
                if (entity != null && _components.ReelIndex.Get(entity) == position.X && _components.LineIndex.Get(entity) == position.Y)
                {
                    return _components.Position.Get(entity);
                }
            }

            return new Vector2D(0, 0);
        }
    }
}

using System.Linq;
using Evtero.Ext;
using Evtero.Scene.V3;

namespace ZALVETIA.Machines.Slot.Components.BoardGame
{
    /// <summary>
    /// Builds a dance board's map from its board node: a point for each pivot its name convention numbers from 0 on, with
    /// the point's tile, the tile's upgraded form and the point's feature (the config's, or else its reference point's).
    /// The popup's board is named by the config's name convention, the preview's by its preview name convention.
    /// </summary>
    public class DanceBoardMapBuilder : IDanceBoardMapBuilder
    {
        private readonly AbstractNode _board;
        private readonly IDanceBoardConfig _config;
        private readonly IDanceBoardNameConvention _nameConvention;

        public DanceBoardMapBuilder(AbstractNode board, IDanceBoardConfig config)
            : this(board, config, config.NameConvention)
        {
        }

        public DanceBoardMapBuilder(AbstractNode board, IDanceBoardConfig config, IDanceBoardNameConvention nameConvention)
        {
            _board = board;
            _config = config;
            _nameConvention = nameConvention;
        }

        public IDanceBoardMapController Build()
        {
            var pivots = _board.GetAllChildByPattern<AbstractNode>(_nameConvention.PointPivotNamePattern);
            var points = pivots.Select((pivot, index) =>
            {
                var tileName = string.Format(_nameConvention.PointTileNamePattern, index);
                return (IDanceBoardPointController)new DanceBoardPointController(index, pivot, _board.FindById<ControlNode>(tileName),
                    _board.FindById<ControlNode>(tileName + _nameConvention.UpgradeSuffix), GetFeatureType(index));
            }).ToList();
            return new DanceBoardMapController(points);
        }

        private DanceBoardFeatureType GetFeatureType(int pointIndex)
        {
            if (_config.PointFeatures.TryGetValue(pointIndex, out var featureType))
            {
                return featureType;
            }

            return _config.ReferencePoints.TryGetValue(pointIndex, out var referencePoint)
                   && _config.PointFeatures.TryGetValue(referencePoint, out featureType) ? featureType : null;
        }
    }
}

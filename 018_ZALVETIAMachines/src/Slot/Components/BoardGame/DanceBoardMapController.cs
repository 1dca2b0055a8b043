using System.Collections.Generic;
using System.Linq;
using Evtero;
using Evtero.Ext;

namespace ZALVETIA.Machines.Slot.Components.BoardGame
{
    /// <summary>
    /// The dance board's map: its points in the order of the path, which runs round the board (the step after the last
    /// point is the first). The characters' scale follows the board's perspective, from the farthest point's pivot scale
    /// (the highest on the board) to the nearest one's.
    /// </summary>
    public class DanceBoardMapController : IDanceBoardMapController
    {
        private readonly IList<IDanceBoardPointController> _points;
        private IList<IDanceBoardPointController> _highlightedPath = new List<IDanceBoardPointController>();

        public DanceBoardMapController(IList<IDanceBoardPointController> points)
        {
            _points = points;
        }

        public IDanceBoardPointController this[int pointIndex] => _points[pointIndex];

        public IDanceBoardPointController GetNextFrom(int pointIndex, int stepsCount)
        {
            return _points[(pointIndex + stepsCount) % _points.Count];
        }

        /// <summary>The start point and each point the steps reach, in turn.</summary>
        public IList<IDanceBoardPointController> GetPath(int startPointIndex, int stepsCount)
        {
            return Enumerable.Range(0, stepsCount + 1).Select(step => GetNextFrom(startPointIndex, step)).ToList();
        }

        /// <summary>The first point ahead (once round the board at most) whose feature is one of the types; null if none.</summary>
        public IDanceBoardPointController GetNextPointByTypes(int currentPointIndex, IList<int> featureTypes)
        {
            return Enumerable.Range(1, _points.Count).Select(step => GetNextFrom(currentPointIndex, step))
                .FirstOrDefault(point => point.FeatureType != null && point.FeatureType.IsPresent(featureTypes));
        }

        /// <summary>The steps forward from the start to the end point.</summary>
        public int GetPathLength(int startIndex, int endIndex)
        {
            return (endIndex - startIndex + _points.Count) % _points.Count;
        }

        public void HighlightPath(int startPointIndex, int stepsCount)
        {
            ResetPath();
            _highlightedPath = GetPath(startPointIndex, stepsCount);
            foreach (var point in _highlightedPath)
            {
                point.Pivot.StartAction(point.GetHighlightAction(true));
            }
        }

        public void ResetPath()
        {
            foreach (var point in _highlightedPath)
            {
                point.Pivot.StartAction(point.GetHighlightAction(false));
            }

            _highlightedPath = new List<IDanceBoardPointController>();
        }

        public Vector2D GetPerspectiveScale(Vector2D position)
        {
            var far = _points.OrderBy(point => point.Pivot.TransformModel.PositionY).First().Pivot.TransformModel;
            var near = _points.OrderBy(point => point.Pivot.TransformModel.PositionY).Last().Pivot.TransformModel;
            var height = near.PositionY - far.PositionY;
            return Vector2D.LinearInterpolation(far.Scale, near.Scale, height == 0 ? 0 : (position.Y - far.PositionY) / height);
        }

        /// <summary>Whether the end point comes after the start on the path's line (the step from the last point to the first goes back).</summary>
        public bool IsPointForward(int startIndex, int endIndex)
        {
            return endIndex > startIndex;
        }
    }
}

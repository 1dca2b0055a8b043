using System.Collections.Generic;
using Evtero;

namespace ZALVETIA.Machines.Slot.Components.BoardGame
{
    /// <summary>
    /// Board map
    /// </summary>
    public interface IDanceBoardMapController
    {
        /// <summary>
        /// Access to direct point controller by index
        /// </summary>
        /// <param name="pointIndex"></param>
        /// <returns></returns>
        IDanceBoardPointController this[int pointIndex] { get; }

        /// <summary>
        /// Get next point skipping number of steps from given point
        /// </summary>
        /// <param name="pointIndex"></param>
        /// <param name="stepsCount"></param>
        /// <returns></returns>
        IDanceBoardPointController GetNextFrom(int pointIndex, int stepsCount);

        /// <summary>
        /// Get path between points with given start position and number of steps to perform
        /// </summary>
        /// <param name="startPointIndex"></param>
        /// <param name="stepsCount"></param>
        /// <returns></returns>
        IList<IDanceBoardPointController> GetPath(int startPointIndex, int stepsCount);

        /// <summary>
        /// Get next point that has a feature provided or linked to points with this feature
        /// </summary>
        /// <param name="currentPointIndex"></param>
        /// <param name="featureTypes"></param>
        /// <returns></returns>
        IDanceBoardPointController GetNextPointByTypes(int currentPointIndex, IList<int> featureTypes);

        /// <summary>
        /// Get path length between two points
        /// </summary>
        /// <param name="startIndex"></param>
        /// <param name="endIndex"></param>
        /// <returns></returns>
        int GetPathLength(int startIndex, int endIndex);
        
        /// <summary>
        /// Highlight a short path from start to steps count
        /// </summary>
        /// <param name="startPointIndex"></param>
        /// <param name="stepsCount"></param>
        void HighlightPath(int startPointIndex, int stepsCount);

        /// <summary>
        /// Reset last short path
        /// </summary>
        void ResetPath();

        /// <summary>
        /// Perspective scale applied to given location
        /// </summary>
        /// <param name="position"> Position on 2d surface</param>
        /// <returns></returns>
        Vector2D GetPerspectiveScale(Vector2D position);

        /// <summary>
        /// Is one point linearly closer to end
        /// </summary>
        /// <param name="startIndex"></param>
        /// <param name="endIndex"></param>
        /// <returns></returns>
        bool IsPointForward(int startIndex, int endIndex);
    }
}

using System.Collections.Generic;

namespace ZALVETIA.Machines.Slot.Components.BoardGame
{
	/// <summary>
	/// Board layout settings for one dance board. Point indices used as keys here are the same
	/// indices the map controller and point controllers use, so they must match the built board.
	/// </summary>
	public interface IDanceBoardConfig
    {
        /// <summary>
        /// Features as point indices
        /// </summary>
        IDictionary<int, DanceBoardFeatureType> PointFeatures { get; }

        /// <summary>
        /// Points naming convention, used in preview board
        /// </summary>
        IDanceBoardNameConvention PreviewNameConvention { get; }

        /// <summary>
        /// Points naming convention, used in board
        /// </summary>
        IDanceBoardNameConvention NameConvention { get; }

        /// <summary>
        /// Points indices, where events can be backward searched
        /// </summary>
        IDictionary<int, int> ReferencePoints { get; }

        /// <summary>
        /// List of feature types, which will be highlighted and animated
        /// </summary>
        IList<int> FeaturedFeatureTypes { get; }
    }
}

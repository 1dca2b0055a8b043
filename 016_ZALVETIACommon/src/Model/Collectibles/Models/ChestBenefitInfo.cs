/*
 * Immutable description of a chest reward: rareness, count, total count, type id and name, with an
 * optional page attribute id.
 */
using Slots.Common.API.Model.Collectibles;

namespace ZALVETIA.Common.Model.Collectibles.Models
{
	public class ChestBenefitInfo
	{
		public ChestBenefitInfo(int rareness, int count, int totalCount, int chestTypeId, string chestName, int pageAttributeId)
		{
			Rareness = rareness;
			Count = count;
			TotalCount = totalCount;
			ChestTypeId = chestTypeId;
			ChestName = chestName;
			PageAttributeId = pageAttributeId;
		}

		/// <summary>
		/// Same as the six-argument constructor, but PageAttributeId stays 0.
		/// </summary>
		public ChestBenefitInfo(int rareness, int count, int totalCount, int chestTypeId, string chestName)
		{
			Rareness = rareness;
			Count = count;
			TotalCount = totalCount;
			ChestTypeId = chestTypeId;
			ChestName = chestName;
		}

		/// <summary>
		/// Maps ChestInfo.TypeId to ChestTypeId and ChestInfo.Name to ChestName. PageAttributeId
		/// stays 0 because ChestInfo supplies none.
		/// </summary>
		public ChestBenefitInfo(ChestInfo chestInfo)
		{
			Rareness = chestInfo.Rareness;
			Count = chestInfo.Count;
			TotalCount = chestInfo.TotalCount;
			ChestTypeId = chestInfo.TypeId;
			ChestName = chestInfo.Name;
		}

		public int Rareness { get; }
		public int Count { get; }
		public int TotalCount { get; }
		public int ChestTypeId { get; }
		public string ChestName { get; }
		public int PageAttributeId { get; }
	}
}

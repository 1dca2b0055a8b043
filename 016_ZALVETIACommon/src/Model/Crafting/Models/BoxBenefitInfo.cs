/*
 * Immutable description of a crafting box reward with rareness, count, total count, a numeric type
 * and a name. PageAttributeId is 0 when the caller omits it.
 */
namespace ZALVETIA.Common.Model.Crafting.Models
{
	public class BoxBenefitInfo
	{
		public BoxBenefitInfo(int rareness, int count, int totalCount, int type, string boxName, int pageAttributeId = 0)
		{
			Rareness = rareness;
			Count = count;
			TotalCount = totalCount;
			Type = type;
			BoxName = boxName;
			PageAttributeId = pageAttributeId;
		}

		public int Rareness { get; }
		public int Count { get; }
		public int TotalCount { get; }
		public string BoxName { get; }
		public int PageAttributeId { get; }
		public int Type { get; }
	}
}

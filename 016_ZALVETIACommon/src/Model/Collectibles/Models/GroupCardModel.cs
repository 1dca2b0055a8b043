/*
 * Adds an IsCollected flag to a collected card, fixed at construction. Every other field,
 * including the timestamp-to-date conversion, comes from the CollectedCardInfo constructor.
 */
namespace ZALVETIA.Common.Model.Collectibles.Models
{
	public class GroupCardModel : CollectedCardInfo
	{
		public bool IsCollected { get; }

		public GroupCardModel(int cardId, int setId, string didYouKnow, string cardName, int rareness, string imageUrl, bool isNew, bool isCollected, long timeStamp, string cardSubType)
			: base(cardId, setId, didYouKnow, cardName, rareness, imageUrl, isNew, timeStamp, cardSubType)
		{
			IsCollected = isCollected;
		}
	}
}

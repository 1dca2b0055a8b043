/*
 * CollectedCardInfo describes one card entry. It has a name-only constructor that marks the entry
 * as coins and a full constructor for real cards. CollectedGroupInfo records a set's completion
 * state, its video and its card count.
 */
using System;
using Slots.Common.Config;

namespace ZALVETIA.Common.Model.Collectibles.Models
{
	public class CollectedCardInfo
	{
		public int CardId { get; }
		public int SetId { get; }
		public string DidYouKnow { get; }
		public string CardName { get; }
		public int Rareness { get; }
		public string ImageUrl { get; }
		public bool IsNew { get; set; }
		public CardType CardType { get; }
		public string CardSubType { get; }
		public DateTime CollectedDate { get; }

		public CollectedCardInfo(string cardName)
		{
			// A coin entry belongs to no card or set, so both ids are Int32.MinValue and the text
			// fields are empty. Rareness stays 0, CardSubType stays null and CollectedDate stays
			// default(DateTime).
			CardId = Int32.MinValue;
			SetId = Int32.MinValue;
			DidYouKnow = string.Empty;
			CardName = cardName;
			ImageUrl = string.Empty;
			CardType = CardType.Coins;
		}

		public CollectedCardInfo(int cardId, int setId, string didYouKnow, string cardName, int rareness,
			string imageUrl, bool isNew, long timeStamp, string cardSubType)
		{
			CardId = cardId;
			SetId = setId;
			DidYouKnow = didYouKnow;
			CardName = cardName;
			Rareness = rareness;
			ImageUrl = imageUrl;
			IsNew = isNew;
			CardType = CardType.Card;
			// A timestamp of 0 or less leaves CollectedDate at default(DateTime). A positive one
			// counts milliseconds after ConstantsAndOverrides.UnixTime and is shown in local time,
			// so 1000 lands one second after that base.
			if (timeStamp > 0)
			{
				var unixTime = ConstantsAndOverrides.UnixTime;
				unixTime = unixTime.AddMilliseconds(timeStamp);
				CollectedDate = unixTime.ToLocalTime();
			}

			CardSubType = cardSubType;
		}
	}

	public class CollectedGroupInfo
	{
		public int SetId { get; }
		public bool IsGroupCollected { get; }
		public bool IsJustCollected { get; set; }
		public string VideoUrl { get; }
		public int TotalCardCount { get; }

		public CollectedGroupInfo(int setId, bool isCollected, string videoUrl, int totalCardCount)
		{
			SetId = setId;
			IsGroupCollected = isCollected;
			VideoUrl = videoUrl;
			TotalCardCount = totalCardCount;
		}
	}
}

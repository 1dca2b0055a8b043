namespace ZALVETIA.Common.Model.Promotions.Types
{
	public struct DepositBoxPromotionsInfo
	{
		public readonly System.Collections.Generic.List<DepositBoxPromotionState> Promotions;
		public readonly double Percent;
		public readonly double Multiplier;

		/// <summary>
		/// A null list becomes an empty one, so Promotions is never null once built through this
		/// constructor.
		/// </summary>
		public DepositBoxPromotionsInfo(System.Collections.Generic.List<DepositBoxPromotionState> promotions, double percent, double multiplier)
		{
			Promotions = promotions ?? new System.Collections.Generic.List<DepositBoxPromotionState>();
			Percent = percent;
			Multiplier = multiplier;
		}
	}
}

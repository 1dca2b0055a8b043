using Slots.Common.Config;

namespace Slots.Common.GoogleAdWords
{
	/// <summary>
	/// Reports installs and purchases as AdWords conversions of the account the dynamic config
	/// names; a purchase is reported only where a conversion label for payments is set.
	/// </summary>
	public abstract class BaseGoogleAdWords
	{
		private readonly DynamicConfig _dynamicConfig;

		protected BaseGoogleAdWords(DynamicConfig dynamicConfig)
		{
			_dynamicConfig = dynamicConfig;
		}

		public string ConversionId { get; protected set; }

		public string PurchaseConversationLabel { get; protected set; }

		protected bool IsNeedPaymentEvent => !string.IsNullOrEmpty(ConversionId) && !string.IsNullOrEmpty(PurchaseConversationLabel);

		public virtual void Initialize()
		{
			ConversionId = _dynamicConfig.GetValueSafe<string>("other:adwords_conversion_id");
		}

		public abstract void ReportInstall();

		public abstract void ReportPurchase(double cost);
	}
}

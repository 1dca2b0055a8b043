/*
 * Adapts the shared AdWords base to Android. Initialize must run before reporting, because it
 * loads the payment label from dynamic config and turns off automated usage reporting.
 */
using Android.Content;
using Com.Google.Ads.Conversiontracking;
using Slots.Common.Config;
using Slots.Common.GoogleAdWords;

namespace Slots.Android.Google.GoogleAdWords
{
	public class GoogleAdWords : BaseGoogleAdWords
	{
		private readonly Context _context;
		private DynamicConfig _dynamicConfig;

		public GoogleAdWords(Context context, DynamicConfig dynamicConfig):base(dynamicConfig)
		{
			_context = context;
			_dynamicConfig = dynamicConfig;
		}

		public override void Initialize() {
			base.Initialize();
			PurchaseConversationLabel = _dynamicConfig.GetValue<string>("other:adwords_payment_label_Android");
			AdWordsAutomatedUsageReporter.DisableAutomatedUsageReporting (_context, ConversionId);
		}

		/// <summary>
		/// Install reports do nothing on Android.
		/// </summary>
		public override void ReportInstall(){ }

		public override void ReportPurchase(double cost){
			if (IsNeedPaymentEvent) {
				// Cost is sent as a two-decimal string in the current culture, so 4.5 becomes
				// "4.50". The final true marks the conversion as repeatable.
				AdWordsConversionReporter.ReportWithConversionId (_context, ConversionId, PurchaseConversationLabel, string.Format("{0:0.00}", cost),  true);
			}
		}
	}
}

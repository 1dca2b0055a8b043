using Slots.Android.Common;
using Android.Content;

namespace Slots.Android.Google
{
	public class AndroidGoogleApplicationMarketplace: AndroidApplicationMarketplace
	{
		public AndroidGoogleApplicationMarketplace(Context ctx) : base(ctx) { }

		public override string MarketLinkTemplate {
			get {
				// {0} is filled with the package id, so the link opens the app's store page.
				return "market://details?id={0}";
			}
		}
	}
}

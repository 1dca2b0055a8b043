/*
 * Exposes a Java price-point object to .NET code through three float getters and one check that
 * takes a float and returns a boolean, each dispatched through handlers on
 * IPricePointModelInvoker.
 */
using Com.Galsazo.One.Reward.Models;
using Android.Runtime;

namespace Com.Galsazo.One.Reward.Models
{

	[global::Android.Runtime.Register("com/galsazo/one/reward/models/IPricePointModel", "", "Com.Galsazo.One.Reward.Models.IPricePointModelInvoker")]
	public interface IPricePointModel: global::Android.Runtime.IJavaObject, global::System.IDisposable, global::Java.Interop.IJavaPeerable
	{
		float BaseRate {
			// The signature ()F is a Java float return, mapped onto the 32-bit C# float.
			[global::Android.Runtime.Register("getBaseRate","()F","GetGetBaseRateHandler:Com.Galsazo.One.Reward.Models.IPricePointModelInvoker, OneReward.Android.Bindings")]
			get;
		}

		float LowerBound {
			[global::Android.Runtime.Register("getLowerBound","()F","GetGetLowerBoundHandler:Com.Galsazo.One.Reward.Models.IPricePointModelInvoker, OneReward.Android.Bindings")]
			get;
		}

		float UpperBound {
			[global::Android.Runtime.Register("getUpperBound","()F","GetGetUpperBoundHandler:Com.Galsazo.One.Reward.Models.IPricePointModelInvoker, OneReward.Android.Bindings")]
			get;
		}

		/// <summary>
		/// The signature (F)Z means the Java method takes one float and returns a boolean, and p0
		/// is the parameter name as bound. The comparison itself is left to the implementer, which
		/// for a wrapped peer is the Java method.
		/// </summary>
		[global::Android.Runtime.Register("isPriceInBound","(F)Z","GetIsPriceInBound_FHandler:Com.Galsazo.One.Reward.Models.IPricePointModelInvoker, OneReward.Android.Bindings")]
		bool IsPriceInBound(float p0);
	}
}

/*
 * Exposes a Java reward-response object to .NET code as read-only properties. Each getter carries
 * a Register attribute that gives the Java method name, its JNI signature and a connector handler
 * on IOneRewardResponseModelInvoker in the OneReward.Android.Bindings assembly. A property read on
 * the C# side is therefore dispatched to the Java getter of the wrapped peer. Nested parts of the
 * response come back as further bound model interfaces.
 */
using Com.Galsazo.One.Reward.Models;
using Android.Runtime;

namespace Com.Galsazo.One.Reward.Models
{

	/// <summary>
	/// The third argument names the invoker type that the Android runtime uses to wrap a Java
	/// object as this interface when no managed class implements it.
	/// </summary>
	[global::Android.Runtime.Register("com/galsazo/one/reward/models/IOneRewardResponseModel", "", "Com.Galsazo.One.Reward.Models.IOneRewardResponseModelInvoker")]
	public interface IOneRewardResponseModel: global::Android.Runtime.IJavaObject, global::System.IDisposable, global::Java.Interop.IJavaPeerable
	{
		string ApiVersion {
			// The signature ()Ljava/lang/String; means the Java getter takes no arguments and
			// returns a java.lang.String, which is surfaced here as a .NET string.
			[global::Android.Runtime.Register("getApiVersion","()Ljava/lang/String;","GetGetApiVersionHandler:Com.Galsazo.One.Reward.Models.IOneRewardResponseModelInvoker, OneReward.Android.Bindings")]
			get;
		}

		IAppRewardsModel AppRewards {
			[global::Android.Runtime.Register("getAppRewards","()Lcom/galsazo/one/reward/models/IAppRewardsModel;","GetGetAppRewardsHandler:Com.Galsazo.One.Reward.Models.IOneRewardResponseModelInvoker, OneReward.Android.Bindings")]
			get;
		}

		IOneRewardConfigModel Config {
			[global::Android.Runtime.Register("getConfig","()Lcom/galsazo/one/reward/models/IOneRewardConfigModel;","GetGetConfigHandler:Com.Galsazo.One.Reward.Models.IOneRewardResponseModelInvoker, OneReward.Android.Bindings")]
			get;
		}

		IExchangeRateModel ExchangeRate {
			[global::Android.Runtime.Register("getExchangeRate","()Lcom/galsazo/one/reward/models/IExchangeRateModel;","GetGetExchangeRateHandler:Com.Galsazo.One.Reward.Models.IOneRewardResponseModelInvoker, OneReward.Android.Bindings")]
			get;
		}

		long Expiration {
			// The signature ()J marks a Java long return, which maps onto the 64-bit C# long.
			// Timestamp uses the same signature.
			[global::Android.Runtime.Register("getExpiration","()J","GetGetExpirationHandler:Com.Galsazo.One.Reward.Models.IOneRewardResponseModelInvoker, OneReward.Android.Bindings")]
			get;
		}

		bool IsMessagesEnabled {
			// The signature ()Z is a Java boolean return, and the Java method name keeps its
			// lowercase is prefix.
			[global::Android.Runtime.Register("isMessagesEnabled","()Z","GetIsMessagesEnabledHandler:Com.Galsazo.One.Reward.Models.IOneRewardResponseModelInvoker, OneReward.Android.Bindings")]
			get;
		}

		bool IsObsoleteApi {
			[global::Android.Runtime.Register("isObsoleteApi","()Z","GetIsObsoleteApiHandler:Com.Galsazo.One.Reward.Models.IOneRewardResponseModelInvoker, OneReward.Android.Bindings")]
			get;
		}

		global::System.Collections.Generic.IList<IPromotionModel> Promotions {
			// The JNI signature names only java.util.List, with no element type, so the
			// IPromotionModel element type comes from this C# declaration and not from the Java
			// signature.
			[global::Android.Runtime.Register("getPromotions","()Ljava/util/List;","GetGetPromotionsHandler:Com.Galsazo.One.Reward.Models.IOneRewardResponseModelInvoker, OneReward.Android.Bindings")]
			get;
		}

		IPromotionsModel PromotionsModel {
			[global::Android.Runtime.Register("getPromotionsModel","()Lcom/galsazo/one/reward/models/IPromotionsModel;","GetGetPromotionsModelHandler:Com.Galsazo.One.Reward.Models.IOneRewardResponseModelInvoker, OneReward.Android.Bindings")]
			get;
		}

		string RawData {
			[global::Android.Runtime.Register("getRawData","()Ljava/lang/String;","GetGetRawDataHandler:Com.Galsazo.One.Reward.Models.IOneRewardResponseModelInvoker, OneReward.Android.Bindings")]
			get;
		}

		IStatusModel Status {
			[global::Android.Runtime.Register("getStatus","()Lcom/galsazo/one/reward/models/IStatusModel;","GetGetStatusHandler:Com.Galsazo.One.Reward.Models.IOneRewardResponseModelInvoker, OneReward.Android.Bindings")]
			get;
		}

		IStatusChangeModel StatusChangeEvent {
			[global::Android.Runtime.Register("getStatusChangeEvent","()Lcom/galsazo/one/reward/models/IStatusChangeModel;","GetGetStatusChangeEventHandler:Com.Galsazo.One.Reward.Models.IOneRewardResponseModelInvoker, OneReward.Android.Bindings")]
			get;
		}

		long Timestamp {
			[global::Android.Runtime.Register("getTimestamp","()J","GetGetTimestampHandler:Com.Galsazo.One.Reward.Models.IOneRewardResponseModelInvoker, OneReward.Android.Bindings")]
			get;
		}

		int UnreadMessageCount {
			[global::Android.Runtime.Register("getUnreadMessageCount","()I","GetGetUnreadMessageCountHandler:Com.Galsazo.One.Reward.Models.IOneRewardResponseModelInvoker, OneReward.Android.Bindings")]
			get;
		}
	}
}

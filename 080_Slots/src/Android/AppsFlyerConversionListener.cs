/*
 * Adapts the Java AppsFlyer conversion-listener interface to C# events. It derives from
 * Java.Lang.Object so it can be handed to the SDK, and it forwards each callback to its matching
 * event, doing nothing when no handler is attached.
 */
using System.Collections.Generic;
using System.Linq;
using Com.Appsflyer;
using Java.Lang;

namespace Slots.Android
{
	public class AppsFlyerConversionListener : Object, IAppsFlyerConversionListener
	{
		public event System.Action<IDictionary<string, string>> ConversionDataSuccess;
		public event System.Action<string> ConversionDataFail;
		public event System.Action<IDictionary<string, string>> AppOpenAttribution;
		public event System.Action<string> AttributionFailure;

		public void OnAppOpenAttribution(IDictionary<string, string> paramMap)
		{
			AppOpenAttribution?.Invoke(paramMap);
		}

		public void OnAttributionFailure(string paramString)
		{
			AttributionFailure?.Invoke(paramString);
		}

		public void OnConversionDataFail(string paramString)
		{
			ConversionDataFail?.Invoke(paramString);
		}

		public void OnConversionDataSuccess(IDictionary<string, Object> paramMap)
		{
			// Java object values become strings through ToString, and null values stay null
			// instead of throwing.
			var dict = paramMap.ToDictionary(pair => pair.Key, pair => pair.Value?.ToString());
			ConversionDataSuccess?.Invoke(dict);
		}
	}
}

/*
 * Collects launch parameters into a string dictionary and passes it to the base class's
 * data-received event. It handles the intent the activity started with and every later intent from
 * the new-intent stream. The query parameters of the intent's data are read first. Extras are then
 * added without overwriting existing keys: nested bundles are flattened one level, and other
 * values are offered to the params fillers before falling back to their string form.
 */
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Content;
using Android.OS;
using Evtero.Ext;
using Slots.Android.Utils;
using Slots.Common;
using Slots.Common.Common;
using Core.Http;
using XLog;

namespace Slots.Android.Common
{
	public class AndroidParamsMapper : ParamsMapperBase
	{
	    private static readonly Logger Log = LogManager.Default.GetLogger(nameof(AndroidParamsMapper));
	    private readonly AndroidEventAggregator _androidEventAggregator;
		private readonly IEnumerable<IParamsFiller> _paramsFillers;
		/// <summary>
		/// Campaign ids of push opens already handled are kept for the mapper's lifetime, so a
		/// repeated push does not get the marker key again.
		/// </summary>
		private readonly List<string> _handledCidList = new List<string>();

		public AndroidParamsMapper(Activity activity, AndroidEventAggregator androidEventAggregator,
			RootEventAggregator rootEventAggregator,
			IEnumerable<IParamsFiller> paramsFillers)
			: base(rootEventAggregator)
		{
			_androidEventAggregator = androidEventAggregator;
			_paramsFillers = paramsFillers;
			_androidEventAggregator.OnNewIntent.SubscribeWithReplay(HandleIntent);
			HandleIntent(activity.Intent);
		}

		public void HandleIntent(Intent intent)
		{
			if (intent == null)
			{
				return;
			}

			var dict = UriUtil.ParseQueryString(intent.DataString);

			if (dict.Keys.Any())
			{
				Log.Info("Handled DataString - " + intent.DataString);
			}

			if (intent.Extras != null)
			{
				foreach (var key in intent.Extras.KeySet())
				{
					var value = intent.Extras.Get(key);
					// A bundle extra is flattened: its keys go straight into the dictionary, skip
					// the fillers and never overwrite existing keys.
					if (value is Bundle bundle)
					{
						foreach (var bundleKey in bundle.KeySet())
						{
							if (!dict.ContainsKey(bundleKey))
							{
								dict.Add(bundleKey, bundle.GetString(bundleKey));
								Log.Info("Added new params " + bundleKey + " - " + dict[bundleKey]);
							}
						}

						continue;
					}

					if (value != null && !dict.ContainsKey(key))
					{
						var paramsFilled = false;
						// The first filler that claims the key wins. If no filler claims it, the
						// value's ToString is stored.
						foreach (var paramsFiller in _paramsFillers)
						{
							if (paramsFiller.Fill(key, value, dict))
							{
								paramsFilled = true;
								break;
							}
						}

						if (!paramsFilled)
						{
							dict.Add(key, value.ToString());
							Log.Info("Added new params " + key + " - " + dict[key]);
						}
					}
				}
			}

			var source = dict.GetWithDefault("source");

			// Example: source "appboy" with an unseen cid adds mobile_push_key with an empty value
			// and records the cid. A later intent with the same cid only logs a warning, but the
			// dictionary is still raised.
			if (source != null && source.Equals("Appboy", System.StringComparison.InvariantCultureIgnoreCase))
			{
				var cid = dict.GetWithDefault("cid");
				if (!_handledCidList.Contains(cid))
				{
					dict.Add("mobile_push_key", string.Empty);
					_handledCidList.Add(cid);
				}
				else
				{
					Log.Warn("Push notification with identical cid was processed already.");
				}
			}

			TryRaiseDataReceivedEvent(dict);
		}

		public override void Dispose()
		{
			_androidEventAggregator.OnNewIntent.Unsubscribe(HandleIntent);
		}
	}
}

/*
 * Stores settings as JSON strings in a private SharedPreferences file, reached through one
 * process-wide instance. Put serializes and Get deserializes with a fallback default. DateTime is
 * stored as its tick count rather than as a JSON date.
 */
using Android.Content;
using Newtonsoft.Json;
using Slots.Common.DeviceInfo;
using System;

namespace Slots.Android
{
	public class SettingsStorage : IKeyValueStorage
	{
		static private readonly object singletonLock = new object();
		static private SettingsStorage _instance;
		private readonly ISharedPreferences _sharedPrefs;

		/// <summary>
		/// This uses double-checked locking, so only the first caller's context opens the
		/// preferences and any later context is ignored.
		/// </summary>
		public static SettingsStorage GetStorage(Context context)
		{
			if (_instance == null)
			{
				lock (singletonLock)
				{
					if (_instance == null)
					{
						_instance = new SettingsStorage(context);
					}
					return _instance;
				}
			}
			return _instance;
		}

		private SettingsStorage(Context context)
		{
			_sharedPrefs = context.GetSharedPreferences("UserSettings", FileCreationMode.Private);
		}

		public T Get<T>(string key, T defaultValue = default(T))
		{
			var value = _sharedPrefs.GetString(key, null);
			// A missing key and an empty stored string both give defaultValue.
			if (string.IsNullOrEmpty(value))
			{
				return defaultValue;
			}

			//for some reason long inner object can not be deserialized from interanl preference storage. 
			//so we cant use strict types with wrapping methods, only some basic nonintrinsic ones.
			if (typeof(T) == typeof(DateTime))
			{
				try
				{
					// DateTime is read back as the tick count written by Put, and an unparseable
					// value gives defaultValue instead of throwing.
					return (T) (object) new DateTime(JsonConvert.DeserializeObject<long>(value));
				}
				catch (Exception)
				{
					return defaultValue;
				}
			}

			// Unlike the DateTime branch, malformed JSON here throws to the caller.
			return JsonConvert.DeserializeObject<T>(value);

		}

		public void Put<T>(string key, T value)
		{
			using (var editor = _sharedPrefs.Edit())
			{
				string json;
				if (typeof(T) == typeof(DateTime))
				{
					// Writing ticks keeps Put and Get symmetric for DateTime.
					json = JsonConvert.SerializeObject(((DateTime)(object)value).Ticks);
				}
				else
				{
					json = JsonConvert.SerializeObject(value);
				}
				editor.PutString(key, json);
				// Commit writes synchronously before the editor is disposed.
				editor.Commit();
			}
		}

		public bool Contains(string key)
		{
			return _sharedPrefs.Contains(key);
		}

		public bool ContainsByType<T>(string key)
		{
			if (_sharedPrefs.Contains(key))
			{
				// For value types, comparing with null is always true, so this can only return
				// false for reference types that deserialize to null.
				return (Get<T>(key) != null);
			}
			return false;
		}

		public void Remove(string key)
		{
			using (var editor = _sharedPrefs.Edit())
			{
				editor.Remove(key);
				editor.Commit();
			}
		}

		public void Clear()
		{
			using (var editor = _sharedPrefs.Edit())
			{
				editor.Clear();
				editor.Commit();
			}
		}
	}
}

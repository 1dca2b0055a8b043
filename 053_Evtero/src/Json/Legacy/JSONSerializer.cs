using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;

namespace Evtero.Json.Legacy
{
	/// <summary>
	/// Turns parsed JSON (Dictionary&lt;string, object&gt;, object[], primitives) into instances of
	/// Type. A member marked JSONValue takes the value found along its Name's path ("a:b" is
	/// member "b" of object "a"); a missing required value throws. A member marked JSONKey takes
	/// the key the object was listed under. Arrays, lists and string-keyed dictionaries are
	/// filled element by element (an array also from objects listed by key), enums are read from their names.
	/// </summary>
	public class JSONSerializer
	{
		private static readonly Dictionary<Type, JSONTypeHelper> Helpers = new Dictionary<Type, JSONTypeHelper>();

		public Type Type;

		public JSONSerializer(Type type)
		{
			Type = type;
		}

		public object Deserialize(object json)
		{
			return Create(Type, json, null);
		}

		public object Deserialize(object json, string key)
		{
			return Create(Type, json, key);
		}

		private static object Create(Type type, object json, string key)
		{
			if (json == null)
				return type.IsValueType ? Activator.CreateInstance(type) : null;
			if (type == typeof(object) || type.IsInstanceOfType(json) && !(json is IDictionary) && !(json is object[]))
				return json;
			if (type.IsEnum)
				return json is string name ? Enum.Parse(type, name, true) : Enum.ToObject(type, json);
			if (type.IsArray && json is object[] items)
			{
				var elementType = type.GetElementType();
				var array = Array.CreateInstance(elementType, items.Length);
				for (int i = 0; i < items.Length; i++)
					array.SetValue(Create(elementType, items[i], null), i);
				return array;
			}
			if (type.IsArray && json is Dictionary<string, object> keyed)
			{
				// Objects listed under their keys (a V1 animation file's animations by name): each takes its key.
				var elementType = type.GetElementType();
				var array = Array.CreateInstance(elementType, keyed.Count);
				int index = 0;
				foreach (var pair in keyed)
					array.SetValue(Create(elementType, pair.Value, pair.Key), index++);
				return array;
			}
			if (type.IsGenericType && json is object[] listItems && typeof(IList).IsAssignableFrom(type))
			{
				var list = (IList)Activator.CreateInstance(type);
				var elementType = type.GetGenericArguments()[0];
				foreach (var item in listItems)
					list.Add(Create(elementType, item, null));
				return list;
			}
			if (json is Dictionary<string, object> dict)
			{
				if (type.IsGenericType && typeof(IDictionary).IsAssignableFrom(type))
				{
					var result = (IDictionary)Activator.CreateInstance(type);
					var valueType = type.GetGenericArguments()[1];
					foreach (var pair in dict)
						result[pair.Key] = Create(valueType, pair.Value, pair.Key);
					return result;
				}
				return CreateObject(type, dict, key);
			}
			return Convert.ChangeType(json, Nullable.GetUnderlyingType(type) ?? type, CultureInfo.InvariantCulture);
		}

		private static object CreateObject(Type type, Dictionary<string, object> dict, string key)
		{
			var instance = Activator.CreateInstance(type);
			foreach (var prop in GetHelper(type).Props)
			{
				foreach (var attribute in prop.Value)
				{
					if (attribute is JSONKeyAttribute)
					{
						SetValue(prop.Key, instance, key);
					}
					else if (attribute is JSONValueAttribute valueAttribute)
					{
						// (A value named by no path is read under the member's own name, as the keyframes' value.)
						if (TryFind(dict, valueAttribute.Path ?? new[] { prop.Key.Name }, out var value))
							SetValue(prop.Key, instance, Create(MemberType(prop.Key), value, null));
						else if (valueAttribute.IsRequired)
							throw new FormatException("Missing JSON value '" + valueAttribute.Name + "' of " + type.Name);
					}
				}
			}
			return instance;
		}

		private static bool TryFind(Dictionary<string, object> dict, string[] path, out object value)
		{
			value = null;
			for (int i = 0; i < path.Length; i++)
			{
				if (dict == null || !dict.TryGetValue(path[i], out value))
					return false;
				dict = value as Dictionary<string, object>;
			}
			return true;
		}

		private static Type MemberType(MemberInfo member)
		{
			return member is PropertyInfo property ? property.PropertyType : ((FieldInfo)member).FieldType;
		}

		private static void SetValue(MemberInfo member, object instance, object value)
		{
			if (member is PropertyInfo property)
				property.SetValue(instance, value);
			else
				((FieldInfo)member).SetValue(instance, value);
		}

		private static JSONTypeHelper GetHelper(Type type)
		{
			lock (Helpers)
			{
				if (!Helpers.TryGetValue(type, out var helper))
					Helpers.Add(type, helper = new JSONTypeHelper(type));
				return helper;
			}
		}
	}
}

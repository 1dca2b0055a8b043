/*
 * Looks up the fields of a type by reflection and caches the array per Type. The object and
 * generic overloads resolve a Type and delegate to the Type overload.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Core.Utils
{
	public static class ReflectionUtil
	{
		private static readonly Dictionary<Type, FieldInfo[]> Cache = new Dictionary<Type, FieldInfo[]>();
		private static readonly object SyncObj = new object();

		public static FieldInfo[] GetFields(object obj)
		{
			// Uses the runtime type, so a derived instance yields the derived type's fields.
			return GetFields(obj.GetType());
		}

		public static FieldInfo[] GetFields<T>()
		{
			return GetFields(typeof(T));
		}

		public static FieldInfo[] GetFields(Type type)
		{
			// The lock guards the shared Dictionary; every caller gets the same cached array
			// instance.
			lock (SyncObj)
			{
				FieldInfo[] fields;
				if (!Cache.TryGetValue(type, out fields))
				{
					Cache[type] = fields = type.GetRuntimeFields().ToArray();
				}

				return fields;
			}
		}
	}
}

/*
 * Turns an already parsed JSON tree of scalars, object arrays and string-keyed dictionaries into
 * an instance of a requested type. Deserialize hands back values that already fit; otherwise
 * CreateType fetches a cached TypeInformation and calls the builder at BuildFuncArray[TypeId]. The
 * array, list, dictionary and class builders call Deserialize again for every element, key, value
 * or member, so nested data is built depth first. TypeCache is the only shared state and is filled
 * lazily under a lock. Those four builders return null for a value of the wrong shape, and
 * Deserialize then logs a warning and returns that null.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;

namespace Evtero.Json
{
    public static class JsonDeserializer
    {
        /// <summary>
        /// Holds one TypeInformation per target Type, created on first request and reused by every
        /// later call; it is only read or written inside the lock in GetTypeInformation.
        /// </summary>
        private static readonly Dictionary<Type, TypeInformation> TypeCache = new Dictionary<Type, TypeInformation>();
        private static readonly Func<TypeInformation, object, object>[] BuildFuncArray = CreateFuncArray();

        private static Func<TypeInformation, object, object>[] CreateFuncArray()
        {
            // Entry order is the dispatch table: index i must hold the builder for the
            // TypeInformation constant with value i, from Primitive 0 through ClassStruct 5, or
            // types reach the wrong builder.
            return new Func<TypeInformation, object, object>[]
            {
                CreatePrimitiveType,
                CreateEnumType,
                CreateArrayType,
                CreateListType,
                CreateDictionaryType,
                CreateClassStructType
            };
        }

        /// <summary>
        /// If the result is null and T is a non-nullable value type, the unboxing cast throws
        /// NullReferenceException instead of returning a default.
        /// </summary>
        public static T Deserialize<T>(object value)
        {
            return (T)Deserialize(typeof(T), value);
        }

        public static object Deserialize(Type type, object value)
        {
            // Values of the exact type, or a target of object, pass through unchanged. A null value
            // passes through as null.
            if (value == null || type == typeof(object) || value.GetType() == type)
            {
                return value;
            }

            var created = CreateType(type, value);
            if (created == null)
            {
                // Only a warning: the null still goes back to the caller, or into the parent array
                // slot, list entry or member being filled.
                Dev.Log.Warning("Can't deserialize json part into object of type " + type);
            }

            return created;
        }

        private static object CreatePrimitiveType(TypeInformation typeInfo, object value)
        {
            // Invariant number formatting means a string "1.5" parses as 1.5 whatever the current
            // culture, while a double 2.5 converted to int rounds to even, giving 2.
            return Convert.ChangeType(value, typeInfo.Type, CultureInfo.InvariantCulture.NumberFormat);
        }

        private static object CreateEnumType(TypeInformation typeInfo, object value)
        {
            // The value must be a string, or the cast throws InvalidCastException; Enum.Parse
            // matches names case-sensitively and throws ArgumentException for an unknown name.
            return Enum.Parse(typeInfo.Type, (string)value);
        }

        private static object CreateArrayType(TypeInformation typeInfo, object value)
        {
            object resultObject = null;
            var elementType = typeInfo.Type.GetElementType();

            var objectArray = value as object[];
            if (objectArray != null)
            {
                var resultArray = (Array)typeInfo.CreateInstance(new object[] { objectArray.Length });
                for (var i = 0; i < objectArray.Length; i++)
                {
                    resultArray.SetValue(Deserialize(elementType, objectArray[i]), i);
                }
                resultObject = resultArray;
            }
            else
            {
                // A JSON object is also accepted: its values fill the array in the dictionary's
                // enumeration order, and the keys are dropped.
                var dictionary = value as Dictionary<string, object>;
                if (dictionary != null)
                {
                    var resultArray = (Array)typeInfo.CreateInstance(new object[] { dictionary.Keys.Count });
                    var i = 0;
                    foreach (var objectValue in dictionary.Values)
                    {
                        resultArray.SetValue(Deserialize(elementType, objectValue), i);
                        i++;
                    }
                    resultObject = resultArray;
                }
            }

            return resultObject;
        }

        private static object CreateListType(TypeInformation typeInfo, object value)
        {
            object resultObject = null;
            // The target must be a generic type whose first type argument is the element type,
            // such as List<int>.
            var listArgumentType = typeInfo.Type.GenericTypeArguments[0];

            var objArray = value as object[];
            if (objArray != null)
            {
                var resultList = (IList)typeInfo.CreateInstance(new object[] { objArray.Length });
                for (var i = 0; i < objArray.Length; i++)
                {
                    resultList.Add(Deserialize(listArgumentType, objArray[i]));
                }
                resultObject = resultList;
            }
            else
            {
                var dictionary = value as Dictionary<string, object>;
                if (dictionary != null)
                {
                    var resultList = (IList)typeInfo.CreateInstance(new object[] { dictionary.Keys.Count });
                    foreach (var objectValue in dictionary.Values)
                    {
                        resultList.Add(Deserialize(listArgumentType, objectValue));
                    }
                    resultObject = resultList;
                }
            }

            return resultObject;
        }

        private static object CreateDictionaryType(TypeInformation typeInfo, object value)
        {
            IDictionary resultDictionary = null;
            // Keys are converted as well, so a string key "5" becomes 5 for Dictionary<int, T>;
            // two keys that convert to the same value, such as "1" and "01", make Add throw.
            var dictionary = value as IDictionary;
            if (dictionary != null)
            {
                var genericArguments = typeInfo.Type.GenericTypeArguments;
                var keyType = genericArguments[0];
                var valueType = genericArguments[1];

                resultDictionary = (IDictionary)typeInfo.CreateInstance(new object[] { dictionary.Keys.Count });
                foreach (var key in dictionary.Keys)
                {
                    resultDictionary.Add(Deserialize(keyType, key), Deserialize(valueType, dictionary[key]));
                }
            }

            return resultDictionary;
        }

        private static object CreateClassStructType(TypeInformation typeInfo, object value)
        {
            object resultObject = null;

            var typeValueDictionary = value as Dictionary<string, object>;
            if (typeValueDictionary != null)
            {
                resultObject = typeInfo.CreateInstance();
                var jsonProperties = typeInfo.JsonAttributeMembers;
                for (var i = 0; i < jsonProperties.Count; i++)
                {
                    var jsonPropertyInfo = jsonProperties[i];
                    // Members without a matching key keep whatever the constructor set, and JSON
                    // keys that match no member are ignored.
                    if (typeValueDictionary.TryGetValue(jsonPropertyInfo.Name, out var json))
                    {
                        jsonPropertyInfo.SetMember(resultObject, Deserialize(jsonPropertyInfo.Type, json));
                    }
                    else if (jsonPropertyInfo.IsRequired)
                    {
                        throw new InvalidOperationException("JSON error. Required field \"" + jsonPropertyInfo.Name + "\" for " + jsonPropertyInfo.Type + " not specified");
                    }
                }
            }

            return resultObject;
        }

        private static object CreateType(Type type, object value)
        {
            var typeInfo = GetTypeInformation(type);
            return BuildFuncArray[typeInfo.TypeId](typeInfo, value);
        }

        private static TypeInformation GetTypeInformation(Type type)
        {
            TypeInformation typeInformation;

            // The lock makes concurrent first requests for one type produce a single cached entry;
            // construction runs inside it, so reflecting over a new type holds up other lookups.
            lock (TypeCache)
            {
                if (!TypeCache.TryGetValue(type, out typeInformation))
                {
                    typeInformation = new TypeInformation(type);
                    TypeCache[type] = typeInformation;
                }
            }

            return typeInformation;
        }
    }
}

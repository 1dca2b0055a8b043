/*
 * Classifies a Type once into one of six kinds and precomputes what JsonDeserializer needs to
 * build it: the TypeId that picks a builder, a constructor to call and, for the class or struct
 * kind, the members tagged with JsonMemberAttribute together with setter delegates. The checks run
 * in a fixed order: primitive, enum, array, list, dictionary, then class or struct as the
 * fallback, and the first match wins. Every field is set in the constructor and never changed
 * afterwards, so one instance can be shared from the cache.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Evtero.Json
{
    sealed class TypeInformation
    {
        /// <summary>
        /// These values index BuildFuncArray in JsonDeserializer and must stay in step with its
        /// entry order.
        /// </summary>
        public const int Primitive = 0;
        public const int Enum = 1;
        public const int Array = 2;
        public const int List = 3;
        public const int Dictionary = 4;
        public const int ClassStruct = 5;
        public const int TypeIdMaxCount = ClassStruct + 1;

        public readonly int TypeId;

        public readonly Type Type;
        private readonly ConstructorInfo _constructorInfo;
        public readonly List<JsonMemberInfo> JsonAttributeMembers;

        private static readonly object[]  EmptyObjectArray = new object[0];

        public TypeInformation(Type type)
        {
            Type = type;

            var typeInfo = Type.GetTypeInfo();

            if (IsPrimitive(typeInfo))
            {
                TypeId = Primitive;
                return;
            }

            if (IsEnum(typeInfo))
            {
                TypeId = Enum;
                return;
            }

            if (IsArray(typeInfo))
            {
                TypeId = Array;
                // The runtime array type exposes a constructor taking the length as an int; First
                // throws InvalidOperationException if no declared constructor starts with an int.
                _constructorInfo = typeInfo.DeclaredConstructors.First(info => info.GetParameters().Length != 0 && info.GetParameters()[0].ParameterType == typeof(int));
                return;
            }

            if (IsList(typeInfo))
            {
                TypeId = List;
                // For List<T> this finds the capacity constructor, and the deserializer passes the
                // item count to it.
                _constructorInfo = typeInfo.DeclaredConstructors.First(info => info.GetParameters().Length != 0 && info.GetParameters()[0].ParameterType == typeof(int));
                return;
            }

            if (IsDictionary(typeInfo))
            {
                TypeId = Dictionary;
                _constructorInfo = typeInfo.DeclaredConstructors.First(info => info.GetParameters().Length != 0 && info.GetParameters()[0].ParameterType == typeof(int));
                return;
            }

            TypeId = ClassStruct;
            // DeclaredConstructors includes non-public ones, so a private parameterless
            // constructor is used too; when none is declared the field stays null and
            // CreateInstance falls back to Activator.CreateInstance.
            _constructorInfo = typeInfo.DeclaredConstructors.FirstOrDefault(info => !info.IsStatic && info.GetParameters().Length == 0);

            JsonAttributeMembers = new List<JsonMemberInfo>();
            // Properties are added before fields, and JsonAttributeMembers keeps that order, which
            // is the order in which members are set and required checks run.
            AddJsonAttributeMembers(type.GetRuntimeProperties(), CreateJsonPropertyInfo, JsonAttributeMembers);
            AddJsonAttributeMembers(type.GetRuntimeFields(), CreateJsonFieldInfo, JsonAttributeMembers);
        }

        public object CreateInstance(object[] parameters)
        {
            // With no stored constructor the parameters are ignored and Activator.CreateInstance
            // builds the value, which for a struct gives its default.
            return _constructorInfo != null ? _constructorInfo.Invoke(parameters) : Activator.CreateInstance(Type);
        }

        public object CreateInstance()
        {
            return CreateInstance(EmptyObjectArray);
        }

        private static JsonMemberInfo CreateJsonPropertyInfo(PropertyInfo propertyInfo, JsonMemberAttribute attribute)
        {
            var jsonMemberInfo = new JsonMemberInfo
            {
                Type = propertyInfo.PropertyType,
                IsRequired = attribute.IsRequired,
                Name = attribute.Name ?? propertyInfo.Name,
                SetMember = (o, v) => propertyInfo.SetValue(o, v)
            };

            return jsonMemberInfo;
        }

        private static JsonMemberInfo CreateJsonFieldInfo(FieldInfo fieldInfo, JsonMemberAttribute attribute)
        {
            var jsonMemberInfo = new JsonMemberInfo
            {
                Type = fieldInfo.FieldType,
                IsRequired = attribute.IsRequired,
                Name = attribute.Name ?? fieldInfo.Name,
                SetMember = (o, v) => fieldInfo.SetValue(o, v)
            };

            return jsonMemberInfo;
        }

        private static void AddJsonAttributeMembers<T>(IEnumerable<T> members, Func<T, JsonMemberAttribute, JsonMemberInfo> jsonMemberInfoCreator, List<JsonMemberInfo> jsonProperties) where T : MemberInfo
        {
            foreach (var typePropertyInfo in members)
            {
                var attribute = typePropertyInfo.GetCustomAttribute<JsonMemberAttribute>();
                if (attribute == null)
                {
                    continue;
                }
                jsonProperties.Add(jsonMemberInfoCreator(typePropertyInfo, attribute));
            }
        }

        private static bool IsEnum(TypeInfo typeInfo)
        {
            return typeInfo.IsEnum;
        }

        private static bool IsPrimitive(TypeInfo typeInfo)
        {
            // decimal and string are not primitive in reflection terms, so they are added here to
            // reach the Convert.ChangeType builder.
            return typeInfo.IsPrimitive || typeInfo.AsType() == typeof(decimal) || typeInfo.AsType() == typeof(string);
        }

        private static bool IsArray(TypeInfo typeInfo)
        {
            return typeInfo.IsArray;
        }

        private static bool IsDictionary(TypeInfo typeInfo)
        {
            return typeInfo.ImplementedInterfaces.Contains(typeof(System.Collections.IDictionary));
        }

        private static bool IsList(TypeInfo typeInfo)
        {
            // Arrays also implement IList, which is why the array check runs before this one in
            // the constructor.
            return typeInfo.ImplementedInterfaces.Contains(typeof(System.Collections.IList));
        }
    }
}

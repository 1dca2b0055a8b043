// Stands in for the SharpSerializer library's serializer: writes an object graph with the type names of its
// objects and reads it back as the same types. Binary mode writes BSON, text mode JSON; both through Newtonsoft.Json.
// Every public property that has a setter travels, whatever its JSON attributes say, and so do public fields;
// properties without a setter are left out. An object met a second time is written as a reference to the first
// and read back as that same object, so graphs with cycles (a selector chain's StartFrom and Next) travel too.
// The library's binary settings can name a TypeNameConverter: the types named in a read graph are then resolved by it.
using System;
using System.IO;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Bson;
using Newtonsoft.Json.Serialization;
using Polenter.Serialization.Advanced.Serializing;

namespace Polenter.Serialization.Advanced.Serializing
{
    /// <summary>
    /// Converts a type's name back to its type.
    /// </summary>
    public interface ITypeNameConverter
    {
        Type ConvertToType(string typeName);
    }
}

namespace Polenter.Serialization
{
    public sealed class SharpSerializer
    {
        private readonly bool _binarySerialization;
        private readonly JsonSerializer _serializer = JsonSerializer.Create(new JsonSerializerSettings
        {
            TypeNameHandling = TypeNameHandling.All,
            TypeNameAssemblyFormatHandling = TypeNameAssemblyFormatHandling.Simple,
            PreserveReferencesHandling = PreserveReferencesHandling.Objects,
            ContractResolver = new AllPropertiesResolver(),
        });

        public SharpSerializer(bool binarySerialization)
        {
            _binarySerialization = binarySerialization;
        }

        public SharpSerializer(SharpSerializerBinarySettings settings)
            : this(binarySerialization: true)
        {
            if (settings.AdvancedSettings.TypeNameConverter != null)
                _serializer.SerializationBinder = new ConverterBinder(settings.AdvancedSettings.TypeNameConverter);
        }

        /// <summary>
        /// Writes the object into the stream, which is left open.
        /// </summary>
        public void Serialize(object obj, Stream stream)
        {
            using (var writer = CreateWriter(stream))
            {
                // A document holds one object, so any value, a plain number too, travels in an envelope.
                _serializer.Serialize(writer, new Envelope { Value = obj });
            }
        }

        /// <summary>
        /// Reads an object that Serialize wrote from the stream, which is left open.
        /// </summary>
        public object Deserialize(Stream stream)
        {
            using (var reader = CreateReader(stream))
            {
                return _serializer.Deserialize<Envelope>(reader)?.Value;
            }
        }

        private JsonWriter CreateWriter(Stream stream)
        {
            if (_binarySerialization)
                return new BsonDataWriter(stream) { CloseOutput = false };

            return new JsonTextWriter(new StreamWriter(stream, new System.Text.UTF8Encoding(false), 1024, true));
        }

        private JsonReader CreateReader(Stream stream)
        {
            if (_binarySerialization)
                return new BsonDataReader(stream) { CloseInput = false };

            return new JsonTextReader(new StreamReader(stream, System.Text.Encoding.UTF8, false, 1024, true));
        }

        /// <summary>
        /// Properties with a setter of any access are written and read, those without one are not;
        /// JSON attributes don't apply.
        /// </summary>
        private sealed class AllPropertiesResolver : DefaultContractResolver
        {
            protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization)
            {
                var property = base.CreateProperty(member, memberSerialization);
                if (member is PropertyInfo info)
                {
                    var travels = info.GetGetMethod() != null && info.SetMethod != null;
                    property.Ignored = !travels;
                    property.Readable = travels;
                    property.Writable = travels;
                }

                return property;
            }
        }

        /// <summary>
        /// Names types as before and reads them through the converter; the stand-in's own envelope is no type of the graph.
        /// </summary>
        private sealed class ConverterBinder : DefaultSerializationBinder
        {
            private readonly ITypeNameConverter _converter;

            public ConverterBinder(ITypeNameConverter converter)
            {
                _converter = converter;
            }

            public override Type BindToType(string assemblyName, string typeName)
            {
                if (typeName == typeof(Envelope).FullName && assemblyName == typeof(Envelope).Assembly.GetName().Name)
                    return typeof(Envelope);

                return _converter.ConvertToType(assemblyName == null ? typeName : typeName + ", " + assemblyName);
            }
        }

        private sealed class Envelope
        {
            public object Value { get; set; }
        }
    }

    public sealed class SharpSerializerBinarySettings
    {
        public AdvancedSharpSerializerBinarySettings AdvancedSettings { get; set; } = new AdvancedSharpSerializerBinarySettings();
    }

    public sealed class AdvancedSharpSerializerBinarySettings
    {
        /// <summary>
        /// Resolves the type names read; null resolves any type by its name.
        /// </summary>
        public ITypeNameConverter TypeNameConverter { get; set; }
    }
}

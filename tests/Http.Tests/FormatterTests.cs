/*
 * Tests JsonDtoFormatter. A PropertyAlias name is used for the property both when writing and when
 * reading. An object that refers to itself fails with DtoFormatterException, which carries
 * Newtonsoft's own exception inside.
 */
using Telrania.Serialization;
using Telrania.Serialization.Attributes;
using Telrania.Serialization.NewtonsoftJson;

namespace Http.Tests
{
    public class FormatterTests
    {
        public class Bundle
        {
            [PropertyAlias("skusInfo")]
            public string[] SkusInfo { get; set; }

            public Bundle Self { get; set; }
        }

        [Fact]
        public void An_aliased_property_is_written_and_read_under_its_alias()
        {
            var formatter = new JsonDtoFormatter();

            // Self has no alias, so it keeps its property name and is written as null.
            Assert.Equal("{\"skusInfo\":[\"a\"],\"Self\":null}", formatter.Serialize(new Bundle { SkusInfo = new[] { "a" } }));
            Assert.Equal(new[] { "b" }, ((Bundle)formatter.Deserialize(typeof(Bundle), "{\"skusInfo\":[\"b\"]}")).SkusInfo);
        }

        [Fact]
        public void A_value_that_cannot_be_encoded_ends_in_DtoFormatterException()
        {
            var loop = new Bundle();
            // Self pointing back at the same object is a reference loop that the Newtonsoft
            // serializer rejects.
            loop.Self = loop;

            var e = Assert.Throws<DtoFormatterException>(() => new JsonDtoFormatter().Serialize(loop));

            Assert.IsType<Newtonsoft.Json.JsonSerializationException>(e.InnerException);
        }
    }
}

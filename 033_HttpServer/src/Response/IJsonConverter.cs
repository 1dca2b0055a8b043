/*
 * JSON serializer abstraction; TestContext uses Serialize for JSON responses.
 */
namespace HttpServer.Response
{
    public interface IJsonConverter
    {
        object Deserialize(System.Type type, string strJson);

        string Serialize(object obj);
    }
}

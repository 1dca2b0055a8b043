/*
 * Names the four HTTP verbs the library works with: Get, Post, Put, Delete.
 */
namespace Core.Http
{
    public enum HttpMethod
    {
        Get,
        Post,
        Put,
        Delete
    }
}

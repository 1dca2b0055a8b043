/*
 * Maps an exception to the text reported for a server error.
 */
using System;

namespace HttpServer
{
    public interface IInternalErrorMessageProvider
    {
        string GetStringFor(Exception e);
    }
}

/*
 * Builds the text of internal-error responses by combining the assembly version, read once in the
 * constructor, with the exception's string form.
 */
using System;
using System.Reflection;

namespace HttpServer.AutomationApi.Exceptions
{
    internal class ApiErrorMessageProvider : IInternalErrorMessageProvider
    {
        private readonly string _version;

        public ApiErrorMessageProvider()
        {
            _version = GetType().GetTypeInfo().Assembly.GetName().Version.ToString();
        }

        public string GetStringFor(Exception e)
        {
            return $"Fabrikam test API version {_version}. Internal server error {e}.";
        }
    }
}

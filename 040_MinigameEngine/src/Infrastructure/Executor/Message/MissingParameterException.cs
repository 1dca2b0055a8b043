/*
 * Exception for a placeholder whose value is missing from the message. It keeps the name in
 * ParamName and in the text, as in "Required parameter: score", with an optional leading message.
 */
namespace MinigameEngine.Infrastructure.Executor.Message
{
    using System;

    public class MissingParameterException : Exception
    {
        private readonly string _parameterName;

        public MissingParameterException(string parameterName) :
            base($"Required parameter: {parameterName}")
        {
            _parameterName = parameterName;
        }

        public MissingParameterException(string parameterName, string message) :
            base($"{message}. Required parameter: {parameterName}")
        {
            _parameterName = parameterName;
        }

        public string ParamName => _parameterName;
    }
}

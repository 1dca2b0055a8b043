/*
 * Represents an HTTP route as an endpoint name plus a method name, both uppercased on construction
 * so comparisons ignore caller casing. Equality and hashing use both values, so instances can
 * serve as dictionary keys.
 */
using System;

namespace HttpListener.Contract.HttpCommands
{
    public class HttpCommand
    {
        public HttpCommand(string endpointName,
            string methodName)
        {
            CommandName =
                endpointName
                    .ToUpper();

            MethodName =
                methodName
                    .ToUpper();
        }

        public string CommandName { get; }
        public string MethodName { get; }

        public override bool Equals(object obj)
        {
            // Any argument that isn't an HttpCommand becomes null here, which the private overload
            // reports as unequal.
            return Equals(obj as HttpCommand);
        }

        public override string ToString()
        {
            return MethodName + ":" + CommandName;
        }

        public override int GetHashCode()
        {
            // Pairs such as AB/C and A/BC share a hash, but Equals still tells them apart.
            return (CommandName + MethodName).GetHashCode();
        }

        private bool Equals(HttpCommand other)
        {
            if (other == null)
            {
                return false;
            }

            return CommandName.Equals(other.CommandName) &&
                   MethodName.Equals(other.MethodName);
        }
    }
}

/*
 * Converts a user-supplied address into an http or https Uri. The input is lowercased and split on
 * "://". If a scheme is present, its parts are used as they are; otherwise the port chooses the
 * scheme, with 80 mapping to http and 443 to https. Each rejection, including any
 * UriFormatException, surfaces as an ArgumentException that begins "Invalid address:".
 */
using System;
using System.Collections.Generic;

namespace Nucleus.Utils
{
    public static class NucleusAddressHelpers
    {
        private static readonly Dictionary<int, string> PortToSchemeMapping = new Dictionary<int, string>
        {
            {80, "http"},
            {443, "https"},
        };

        public static Uri ConvertToUri(string address)
        {
            if (address == null)
                throw new ArgumentNullException(nameof(address));

            try
            {
                var urlParts = address.ToLowerInvariant().Split(new[] {"://"}, StringSplitOptions.None);
                if (urlParts.Length > 2)
                    throw CreateInvalidNucleusAddressException(address, "Unexpected '://' found");

                var kv = (urlParts.Length == 1)
                    ? GetSchemaFromAddressPort(address)
                    : GetSchemaFromUrlParts(urlParts);

                var schema = kv.Key;
                var host = kv.Value;

                if (!PortToSchemeMapping.ContainsValue(schema))
                    throw CreateInvalidNucleusAddressException(address, "Invalid scheme: " + schema);

                return new Uri(schema + "://" + host);
            }
            catch (UriFormatException e)
            {
                throw CreateInvalidNucleusAddressException(address, e.Message);
            }
        }

        private static KeyValuePair<string, string> GetSchemaFromAddressPort(string address)
        {
            var uri = new Uri("test://" + address);
            var port = uri.Port;
            var invalidNucleusAddressException = (port == -1) ? CreateInvalidNucleusAddressException(address, "Port or protocol is required") : null;
            if (invalidNucleusAddressException != null)
                throw invalidNucleusAddressException;

            // For example, "host:8080" fails with "Can't derive protocol from port '8080'".
            if (!PortToSchemeMapping.ContainsKey(port))
                throw CreateInvalidNucleusAddressException(address, $"Can't derive protocol from port '{port}'");

            return new KeyValuePair<string, string>(PortToSchemeMapping[port], address);
        }

        private static KeyValuePair<string, string> GetSchemaFromUrlParts(string[] urlParts)
        {
            return new KeyValuePair<string, string>(urlParts[0], urlParts[1]);
        }

        private static Exception CreateInvalidNucleusAddressException(string address, string reason)
        {
            return new ArgumentException("Invalid address: '" + address + "'. " + reason);
        }
    }
}

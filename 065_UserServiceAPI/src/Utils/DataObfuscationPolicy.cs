using System;

namespace UserService.API.Utils
{
    /// <summary>
    /// Helper class for providing string obfuscation methods.
    /// </summary>
    public static class DataObfuscationPolicy
    {
        /// <summary>
        /// If sent value is JWT token (JSON Web Token), obfuscates middle part containing payload but keeps header and signature unchanged.
        /// In all remaining cases obfuscates string using <see cref="ObfuscateString(string)"/>.
        /// </summary>
        /// <param name="secretString">String to obfuscate</param>
        /// <returns>Obfuscated string</returns>
        public static string ObfuscateSecretString(string secretString)
        {
            // Null and empty input are returned unchanged.
            if (string.IsNullOrEmpty(secretString))
            {
                return secretString;
            }

            // Any value with two dots is treated as a JWT, even if it is not one.
            return !CheckIfTokenIsJwtToken(secretString) ? ObfuscateString(secretString) : ObfuscateJwtTokenInternal(secretString);
        }

        /// <summary>
        /// Obfuscates arbitrary Uri, leaving obfuscation of particular parts to helper methods:
        /// <list type="table">
        /// <item><description>If Uri has query substring, it will be obfuscated separately in the same way as with <see cref="ObfuscateUriQuery(string)"/> method.</description></item>
        /// <item><description>If Uri has fragment substring, it will be obfuscated with <see cref="ObfuscateString(string)"/> method.</description></item>
        /// </list>
        /// In addition: if provided string is not compatible with well-known Uri notation (isn't absolute Uri), all string will be obfuscated with <see cref="ObfuscateString(string)"/> method.
        /// </summary>
        /// <param name="value">Uri to obfuscate</param>
        /// <param name="obfuscatePath">Flag meaning if Uri path part should be obfuscated as well</param>
        /// <returns>Obfuscated Uri</returns>
        public static string ObfuscateUri(string value, bool obfuscatePath = false)
        {
            if (string.IsNullOrEmpty(value))
            {
                return value;
            }

            // Relative or malformed addresses cannot be split into parts, so the whole text is
            // masked as a plain string.
            if(!Uri.TryCreate(value, UriKind.Absolute, out var uri))
            {
                return ObfuscateString(value);
            }

            return ObfuscateUriInternal(uri, obfuscatePath);
        }

        /// <summary>
        /// Obfuscates Uri query with regard to its specific structure:
        /// - are always in key-value pairs separated with equal sign,
        /// - key-value pairs are separated with ampersand sign,
        /// - query could have question sign at the beginning signalizing that it is query but question sign is not part of query specification.
        ///
        /// The last characters of each value (up to four) will have original form, remaining characters of the value will be replaced
        /// with asterisk. 
        /// </summary>
        /// <param name="value">Uri query to obfuscate</param>
        /// <returns>Obfuscated query</returns>
        public static string ObfuscateUriQuery(string value)
        {
            if (string.IsNullOrEmpty(value))
            {
                return value;
            }

            return ObfuscateUriQueryInternal(value, false);
        }

        private static bool CheckIfTokenIsJwtToken(string value)
        {
            var firstSeparatorIndex = value.IndexOf('.');
            // When there is no first dot, the search starts at index 0 and also returns -1, so the
            // check below stays correct.
            var secondSeparatorIndex = value.IndexOf('.', firstSeparatorIndex + 1);

            return firstSeparatorIndex != -1 && secondSeparatorIndex != -1;
        }

        private static string ObfuscateJwtTokenInternal(string value)
        {
            var firstSeparatorIndex = value.IndexOf('.');
            var secondSeparatorIndex = value.IndexOf('.', firstSeparatorIndex + 1);

            if (firstSeparatorIndex == -1 || secondSeparatorIndex == -1)
            {
                return ObfuscateString(value);
            }
            
            // Example: "aaa.bbb.ccc" becomes "aaa.****.ccc". The header and signature stay, and
            // the payload is replaced with four asterisks whatever its length.
            return value.Substring(0, firstSeparatorIndex + 1) + new string('*', 4)
                   + value.Substring(secondSeparatorIndex);
        }

        private static string ObfuscateString(string value)
        {
            // Strings under 12 characters keep only their tail. Longer ones keep four characters
            // at each end.
            return value.Length < 12 ? ObfuscateShortString(value) : ObfuscateLongString(value);
        }

        private static string ObfuscateShortString(string value)
        {
            var length = value.Length;
            var keepCount = CalculateKeepCount(length);

            var hideCount = length - keepCount;
            var stringBuilder = StringBuilderPool.Get();
            try
            {
                // Example: a 10-character value keeps 4 and hides 6, giving 10 characters. The
                // step below cuts this to the last 8, "****" followed by the 4 kept characters.
                var result = stringBuilder.Append('*', hideCount).Append(value, hideCount, keepCount).ToString();

                // The output is capped at 8 characters so the original length cannot be read off.
                return result.Length <= 8 ? result : result.Substring(result.Length - 8);
            }
            finally
            {
                StringBuilderPool.Return(stringBuilder);
            }
        }

        private static string ObfuscateLongString(string value)
        {
            if (value.Length <= 8)
            {
                return value;
            }

            var obfuscatedPart = new string('*', 4);
            // Example: a 20-character value becomes 4 + "****" + 4, which is 12 characters, hiding
            // the middle length.
            return value.Substring(0, 4) + obfuscatedPart + value.Substring(value.Length - 4);
        }

        private static int CalculateKeepCount(int length)
        {
            // Keep 4 characters when the length is over 4, 1 when it is 2 to 4, and none for a
            // single character. Short values are therefore mostly or fully hidden.
            return length > 4 ? 4 : length > 1 ? 1 : 0;
        }

        private static string ObfuscateUriInternal(Uri uri, bool obfuscatePath = false)
        {
            var query = uri.Query;
            if (!string.IsNullOrEmpty(query))
            {
                // Uri.Query includes the leading '?'. Passing true strips it, because UriBuilder
                // adds its own.
                query = ObfuscateUriQueryInternal(query, true);
            }

            var path = uri.AbsolutePath;
            if (obfuscatePath && !string.IsNullOrEmpty(path))
            {
                path = ObfuscateUriPath(path);
            }

            var uriBuilder = new UriBuilder {Scheme = uri.Scheme, Host = uri.Host, Path = path, Query = query};

            // The port is copied only when it is not the scheme default, so default ports do not
            // appear in the output.
            if (!uri.IsDefaultPort)
            {
                uriBuilder.Port = uri.Port;
            }

            var fragment = uri.Fragment;
            if (!string.IsNullOrEmpty(fragment))
            {
                // Uri.Fragment starts with '#', and UriBuilder adds another one, so it is removed
                // first.
                if (fragment[0] == '#')
                {
                    fragment = fragment.Substring(1);
                }

                uriBuilder.Fragment = ObfuscateString(fragment);
            }

            return uriBuilder.ToString();
        }

        private static string ObfuscateUriQueryInternal(string value, bool removeLeadingQuestion)
        {
            var stringBuilder = StringBuilderPool.Get();

            try
            {
                // The builder starts as a copy of the input, and characters are overwritten in
                // place by index.
                stringBuilder.Append(value);
                var keyValueBorderIndex = -1;
                var length = value.Length;
                for (var i = 0; i < length; i++)
                {
                    var currentChar = value[i];

                    var finishIndex = -1;
                    if (currentChar == '=' && keyValueBorderIndex == -1)
                    {
                        // A value starts right after '='. A key with no '=' never sets this index,
                        // so it is left unmasked.
                        keyValueBorderIndex = i + 1;
                    }
                    else if (currentChar == '&')
                    {
                        finishIndex = i - 1;
                    }
                    else if (i == length - 1)
                    {
                        finishIndex = i;
                    }

                    if (keyValueBorderIndex != -1 && finishIndex != -1)
                    {
                        // Example: "?a=secret&b=xy" becomes "?a=**cret&b=*y". "secret" has 6
                        // characters and keeps 4; "xy" has 2 and keeps 1.
                        var valueLength = finishIndex - keyValueBorderIndex + 1;
                        var keepCount = CalculateKeepCount(valueLength);
                        for (var j = keyValueBorderIndex; j < finishIndex - keepCount + 1; ++j)
                        {
                            stringBuilder[j] = '*';
                        }

                        // Resetting the start means a later '&' without a new '=' does not mask
                        // the same range again.
                        keyValueBorderIndex = -1;
                    }
                }

                // This uses the non-short-circuit '&', so the builder is indexed even when the
                // flag is false. A non-empty input is therefore required.
                var startIndex = stringBuilder[0] == '?' & removeLeadingQuestion ? 1 : 0;

                return stringBuilder.ToString(startIndex, length - startIndex);
            }
            finally
            {
                StringBuilderPool.Return(stringBuilder);
            }
        }

        private static string ObfuscateUriPath(string path)
        {
            var stringBuilder = StringBuilderPool.Get();
            try
            {
                // The leading '/' is skipped so the first segment starts after it.
                var slashBorderIndex = path[0] == '/' ? 1 : 0;
                stringBuilder.Append(path);
                for (var i = slashBorderIndex; i < path.Length; ++i)
                {
                    var currentChar = path[i];

                    var finishIndex = -1;
                    if (currentChar == '/')
                    {
                        finishIndex = i - 1;
                    }
                    else if (i == path.Length - 1)
                    {
                        finishIndex = i;
                    }

                    // A one-character segment is skipped here, and an empty segment between two
                    // slashes is also skipped.
                    if (finishIndex != -1 && slashBorderIndex != finishIndex)
                    {
                        var valueLength = finishIndex - slashBorderIndex + 1;
                        var keepCount = CalculateKeepCount(valueLength);
                        for (var j = slashBorderIndex; j < finishIndex - keepCount + 1; ++j)
                        {
                            stringBuilder[j] = '*';
                        }

                        slashBorderIndex = i + 1;
                    }
                }

                return stringBuilder.ToString();
            }
            finally
            {
                StringBuilderPool.Return(stringBuilder);
            }
        }
    }
}

/*
 * Pairs a token string with its UTC expiry. IsValid compares against the current UTC time on every
 * read, so it turns false once expiry is reached.
 */
using System;

namespace UserService.API.Login.Models
{
    public class Token
    {
        public readonly string Value;
        public readonly DateTime ExpirationTimeUtc;

        public Token(string value, DateTime expirationTimeUtc)
        {
            Value = value;
            ExpirationTimeUtc = expirationTimeUtc;
        }

        public bool IsValid => ExpirationTimeUtc > DateTime.UtcNow;
    }
}

// Stand-in for java.security.MessageDigest: the digest of the bytes given it, by .NET's hash of that name.
using System;
using System.Security.Cryptography;
using Android.Runtime;

namespace Java.Security
{
    [Register("java/security/MessageDigest", DoNotGenerateAcw = true)]
    public class MessageDigest : Java.Lang.Object
    {
        private readonly IncrementalHash _hash;

        private MessageDigest(IncrementalHash hash) { _hash = hash; }

        /// <summary>"SHA" and "SHA-1" are SHA-1; other names are not served.</summary>
        public static MessageDigest GetInstance(string algorithm)
        {
            switch (algorithm.ToUpperInvariant()) {
                case "SHA":
                case "SHA-1": return new MessageDigest(IncrementalHash.CreateHash(HashAlgorithmName.SHA1));
                default: throw new NoSuchAlgorithmException(algorithm + " MessageDigest not available");
            }
        }

        public void Update(byte[] input) => _hash.AppendData(input);

        /// <summary>The digest of all bytes given since the last one; the digest starts again.</summary>
        public byte[] Digest() => _hash.GetHashAndReset();
    }

    [Register("java/security/NoSuchAlgorithmException", DoNotGenerateAcw = true)]
    public class NoSuchAlgorithmException : Java.Lang.Exception
    {
        public NoSuchAlgorithmException(string message) : base(message) { }
    }
}

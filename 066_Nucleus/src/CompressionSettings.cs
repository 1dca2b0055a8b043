/*
 * Holds whether compression is on and the predicate that decides, per payload, whether to compress
 * it. When compression is disabled, the predicate always returns false. When it is enabled with no
 * predicate given, only payloads longer than 1536 bytes are compressed.
 */
using System;
using Nucleus.Compression;
using Nucleus.WebSockets;

namespace Nucleus {
   public class CompressionSettings {

      public readonly bool Enabled;
      public readonly Func<byte[], bool> Policy;
      const int DefaultCompressionMinSizeBoundary = 1536;

      public CompressionSettings(bool enabled = false, Func<byte[], bool> policy = null) {
         this.Enabled = enabled;
         // Example: new CompressionSettings(true) compresses a 2000-byte array but not one of
         // exactly 1536 bytes, and a passed policy is ignored while enabled is false.
         this.Policy = enabled ? ProvideCompressionPolicy(policy) : (Func<byte[], bool>)DoNotCompressPolicy;
      }

      static Func<byte[], bool> ProvideCompressionPolicy(Func<byte[], bool> compressionPolicy) {
         return compressionPolicy ?? SimpleSizeBoundedCompressionPolicy;
      }

      static bool SimpleSizeBoundedCompressionPolicy(byte[] bytes) {
         return bytes.Length > DefaultCompressionMinSizeBoundary;
      }

      static bool DoNotCompressPolicy(byte[] arg) {
         return false;
      }
   }
}

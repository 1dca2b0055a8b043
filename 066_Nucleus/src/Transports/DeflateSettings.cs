/*
 * Bundles an enabled flag, a context-takeover flag and an optional policy over message bytes into
 * readonly fields that are set once by the constructor.
 */
namespace Nucleus.Transports
{
    internal struct DeflateSettings
    {
        public readonly bool Enabled;
        public readonly bool ContextTakeover;
        public readonly System.Func<byte[], bool> CompressionSettingsPolicy;

        public DeflateSettings(bool enabled, bool contextTakeover, System.Func<byte[], bool> compressionSettingsPolicy = null)
        {
            this.Enabled = enabled;
            this.ContextTakeover = contextTakeover;
            this.CompressionSettingsPolicy = compressionSettingsPolicy;
        }

        public override string ToString()
        {
            // Shows both flags but leaves out the policy.
            return $"(enabled={this.Enabled}, contextTakeover={this.ContextTakeover.ToString()})";
        }
    }
}

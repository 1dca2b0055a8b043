namespace ZALVETIA.Machines.Shared.SharedServices
{
    /// <summary>
    /// Values a machine's parts hand each other under a tag (a choice made in a popup, a flag a
    /// feature sets for the next spin...).
    /// </summary>
    public interface ISlotSharedDataStorage
    {
        bool ContainsTag(string tag);

        T Get<T>(string tag);

        /// <summary>
        /// The value under the tag, or the default when none is kept.
        /// </summary>
        T Get<T>(string tag, T defaultValue);

        void Set<T>(string tag, T value);

        void Clear(string tag);
    }
}

namespace Slots.Common.Utils
{
    public static class FileUtils
    {
        /// <summary>
        /// The folder the player's own files are kept in (the platform's game folder).
        /// </summary>
        public static string PersonalFolder { get; set; }
    }
}

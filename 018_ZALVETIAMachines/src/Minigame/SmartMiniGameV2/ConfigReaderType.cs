namespace ZALVETIA.Machines.Minigame.SmartMiniGameV2
{
    /// <summary>
    /// Round reader type
    /// </summary>
    public enum ConfigReaderType
    {
        /// <summary>
        /// Default reader (use ActionInfoReader).
        /// </summary>
        Default,

        /// <summary>
        /// Round With Fail scenario (use RoundStateConfigReader).
        /// </summary>
        RoundWithFail,

        /// <summary>
        /// Round With N selections scenario (use RoundStateConfigReader).
        /// </summary>
        RoundWithNChoices,

        /// <summary>
        /// Use ReturnToPlay logic in Default reader.
        /// </summary>
        RoundWithoutUserSelections,

        /// <summary>
        /// Round With N selections scenario (use RoundStateConfigReaderV2).
        /// </summary>
        RoundWithNCoiseWithoutUserSelection,

        /// <summary>
        /// Round Lobby selections scenario (use RoundLobbyStateConfigReader).
        /// </summary>
        RoundLobby
    }
}

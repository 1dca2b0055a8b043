namespace Slots.Common.Analytics.EventStreaming
{
    /// <summary>
    /// The feature whose failure is reported.
    /// </summary>
    public enum GameErrorsEventType
    {
        Financial,
        Affiliate,
        AppsflyerDeeplinkError,

        // The machines' failures (Slot424 reports them).
        Unknown,
        SlotUnknownError,
        BonusGameLogicError,
        Slot_Feature_Error_Base_Game,
        RespinsRecoveryWorkerException
    }

    /// <summary>
    /// Reports a feature's failure (its message and the exception or error text) to the event stream.
    /// </summary>
    public interface IFeaturesErrorsEventStream
    {
        void LogFeatureError(GameErrorsEventType type, string message, object error);
    }
}

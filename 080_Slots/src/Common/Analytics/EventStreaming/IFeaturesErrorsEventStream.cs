namespace Slots.Common.Analytics.EventStreaming
{
    /// <summary>
    /// The feature whose failure is reported.
    /// </summary>
    public enum GameErrorsEventType
    {
        Financial,
        Affiliate,
        AppsflyerDeeplinkError
    }

    /// <summary>
    /// Reports a feature's failure (its message and the exception or error text) to the event stream.
    /// </summary>
    public interface IFeaturesErrorsEventStream
    {
        void LogFeatureError(GameErrorsEventType type, string message, object error);
    }
}

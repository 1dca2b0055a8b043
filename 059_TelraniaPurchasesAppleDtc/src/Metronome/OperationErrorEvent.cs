/*
 * Telemetry for a failed SDK operation, built either from a caught exception or from a plain
 * message.
 */
using System;

namespace Telrania.Purchases.AppleDtc.Metronome
{
    public class OperationErrorEvent : AppleDtcSdkMetronomeEvent
    {
        public override string event_type => "apple_dtc_operation_error";
        public string error_message;
        public string exception_type;
        public string operation_name;

        public string correlation_id;

        /// <summary>
        /// Records the exception message and its short type name, e.g. "TimeoutException" without
        /// the namespace, plus an optional correlation id.
        /// </summary>
        public OperationErrorEvent(Exception e, string operationName, string correlationId = null)
        {
            error_message = e.Message;
            exception_type = e.GetType().Name;
            operation_name = operationName;
            correlation_id = correlationId;
        }

        /// <summary>
        /// For failures with no exception, such as a deep link with a foreign correlation id;
        /// exception_type and correlation_id stay null.
        /// </summary>
        public OperationErrorEvent(string errorMessage, string operationName)
        {
            error_message = errorMessage;
            operation_name = operationName;
        }
    }
}

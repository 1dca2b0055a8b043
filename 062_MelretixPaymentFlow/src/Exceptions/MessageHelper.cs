/*
 * Turns an exception into a short readable message chosen by its runtime type. The first matching
 * case wins, and the OperationCanceledException case also matches derived types such as
 * TaskCanceledException.
 */
namespace Melretix.PaymentFlow.Exceptions
{
    using System;
    using Telrania.Http.Exceptions;
    using Telrania.Http.Response;
    using Melretix.Api.Exceptions;

    internal static class MessageHelper
    {
        public static string GetErrorMessage(Exception ex)
        {
            switch (ex)
            {
                case NoResponseException:
                    return "Internet connection error.";

                case ApiResponseException apiResponseEx:
                    // The content part stays empty when the response is not an
                    // HttpResponseWithStringContent.
                    return $"Failed response. Status code: {apiResponseEx.Response.StatusCode}. Response : {(apiResponseEx.Response as HttpResponseWithStringContent)?.Content}";

                case OperationCanceledException:
                    return "Cancellation requested.";

                default:
                    return $"Exception : {ex.Message}";
            }
        }
    }
}

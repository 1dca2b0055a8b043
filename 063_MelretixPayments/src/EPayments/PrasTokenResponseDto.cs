/*
 * Holds the parsed PRAS token response; GetPrasTokenAsync reads only result.authToken and throws
 * InvalidApiResponseException when result or authToken is null.
 */
#nullable enable

namespace Melretix.Payments.EPayments
{
    internal class PrasTokenResponseDto
    {
        public PrasTokenResponseServiceDataDto? service;

        public PrasTokenResponseResultDto? result;
    }

    internal class PrasTokenResponseResultDto
    {
        public string? authToken;
    }

    internal class PrasTokenResponseServiceDataDto
    {
        public int errorCode;

        public string? errorDescription;
    }
}

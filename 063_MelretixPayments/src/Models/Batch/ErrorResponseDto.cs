#nullable enable

namespace Melretix.Payments.Models.Batch
{
    /// <summary>
    /// ErrorResponse DTO
    /// </summary>
    public class ErrorResponseDto
    {
        ///<summary>
        ///Error code
        ///</summary>
        public int? errorCode;

        ///<summary>
        ///Error message
        ///</summary>
        public string? errorMessage;
    }
}

/*
 * Base for the response types: a response code plus an error message, counted as a success only
 * when the code is RESULT_OK.
 */
namespace Telrania.Purchases.EPayments.Models
{
    public class CommonResponse
    {
        public ResponseCode ResponseCode { get; set; }
        public string ErrorMessage { get; set; }

        public bool IsSuccessResponse => ResponseCode == ResponseCode.RESULT_OK;
    }
}

/*
 * Holds an error code and message as serializable public fields, and maps the numeric code onto
 * FBPurchaseErrorCode.
 */
using System;

namespace Telrania.Purchases.Facebook.Models
{
    [Serializable]
    public class FBPurchaseErrorDTO
    {
        public long error_code;
        public string error_message;
    }

    public static class FBPurchaseErrorExtension
    {
        /// <summary>
        /// The code is cast to int and used only if the enum defines that value; any other code
        /// becomes InvalidOperation.
        /// </summary>
        public static FBPurchaseErrorCode ToErrorCode(this FBPurchaseErrorDTO error)
        {
            if (Enum.IsDefined(typeof(FBPurchaseErrorCode), (int)error.error_code))
                return (FBPurchaseErrorCode)((int)error.error_code);

            return FBPurchaseErrorCode.InvalidOperation;
        }
    }
}

/*
 * Base response body whose numeric code is cast to ResponseCode.
 */
using System;

namespace Telrania.Purchases.AppleDtc.Dto
{
    [Serializable]
    internal class CommonResponseDto
    {
        public int responseCode;
    }
}

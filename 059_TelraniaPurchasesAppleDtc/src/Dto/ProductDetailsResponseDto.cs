/*
 * Details response body: the common response code plus a possibly null product list.
 */
using System;
using System.Collections.Generic;

namespace Telrania.Purchases.AppleDtc.Dto
{
    [Serializable]
    internal class ProductDetailsResponseDto : CommonResponseDto
    {
        public List<ProductDetailsDto> details;
    }
}

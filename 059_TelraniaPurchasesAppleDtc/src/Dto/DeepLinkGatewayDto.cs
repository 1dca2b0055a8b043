/*
 * Serializable pair of account id and provider strings.
 */
using System;

namespace Telrania.Purchases.AppleDtc.Dto
{
    [Serializable]
    internal class DeepLinkGatewayDto
    {
        public string accountId { get; set; }
        public string provider { get; set; }
    }
}

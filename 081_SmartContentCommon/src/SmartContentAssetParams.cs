/*
 * Plain settable pair of an asset id and a 64-bit timestamp.
 */
using System;

namespace SmartContent.Common
{
    public class SmartContentAssetParams
    {
        public string Id { get; set; }
        public Int64 Timestamp { get; set; }
    }
}

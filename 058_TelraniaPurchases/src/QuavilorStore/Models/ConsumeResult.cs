/*
 * Wraps a consume call with error info, a per-purchase result list that starts empty rather than
 * null, and a processed flag.
 */
using Telrania.Purchases.QuavilorStore.Models;
using System.Collections.Generic;

namespace Telrania.Purchases.QuavilorStore.Models
{
    public class ConsumeResult
    {
        public ErrorVo ErrorInfo { get; set; }
        public List<ConsumeVo> Results { get; set; } = new List<ConsumeVo>();
        public bool WasProcessed { get; set; }
    }
}

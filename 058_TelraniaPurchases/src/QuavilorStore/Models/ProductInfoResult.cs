using System.Collections.Generic;

namespace Telrania.Purchases.QuavilorStore.Models
{
    /// <summary>
    /// Unlike the other Quavilor results it has no WasProcessed flag. Results starts empty.
    /// </summary>
    public class ProductInfoResult
    {
        public ErrorVo ErrorInfo { get; set; }
        public List<ProductVo> Results { get; set; } = new List<ProductVo>();
    }
}

namespace Telrania.Purchases.QuavilorStore.Models
{
    /// <summary>
    /// Used as ErrorInfo by every Quavilor result type shown.
    /// </summary>
    public class ErrorVo
    {
        public ResponseCode ErrorCode { get; set; }
        public string ErrorString { get; set; }
        public string ExtraString { get; set; }
        public bool IsShowDialog { get; set; }
    }
}

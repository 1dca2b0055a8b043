namespace Telrania.Purchases.QuavilorStore.Models {
    /// <summary>
    /// Used to denote the status of a request
    /// </summary>
    public enum ResponseCode {
        /// <summary>
        /// Negative values are errors, 0 is success and 1 is user cancellation; all are fixed by
        /// the Quavilor API.
        /// </summary>
        IAP_ERROR_INVALID_ACCESS_TOKEN = -1015,
        IAP_ERROR_NOT_AVAILABLE_SHOP = -1013,
        IAP_ERROR_NOT_EXIST_LOCAL_PRICE = -1012,
        IAP_ERROR_CONNECT_TIMEOUT = -1011,
        IAP_ERROR_SOCKET_TIMEOUT = -1010,
        IAP_ERROR_IOEXCEPTION_ERROR = -1009,
        IAP_ERROR_NETWORK_NOT_AVAILABLE = -1008,
        IAP_ERROR_ITEM_GROUP_DOES_NOT_EXIST = -1007,
        IAP_ERROR_CONFIRM_INBOX = -1006,
        IAP_ERROR_PRODUCT_DOES_NOT_EXIST = -1005,
        IAP_ERROR_WHILE_RUNNING = -1004,
        /// <summary>
        /// Seen for an unconsumed consumable; consume it first, then retry.
        /// </summary>
        IAP_ERROR_ALREADY_PURCHASED = -1003, //For Consumables, consume the item and resubmit the request to start a new fresh purchase transaction.
        IAP_ERROR_COMMON = -1002,
        IAP_ERROR_NEED_APP_UPGRADE = -1001,
        IAP_ERROR_INITIALIZATION = -1000,
        IAP_ERROR_NONE = 0,
        IAP_PAYMENT_IS_CANCELED = 1,
    }
}

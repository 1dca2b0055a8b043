namespace Telrania.Purchases.QuavilorStore.Models {
    /// <summary>
    /// Used to set in-app billing mode
    /// </summary>
    public enum OperationMode {
        /// <summary>
        /// TEST_FAILURE forces failures for testing; only PRODUCTION makes real charges.
        /// </summary>
        OPERATION_MODE_TEST_FAILURE = -1,
        OPERATION_MODE_PRODUCTION = 0,
        OPERATION_MODE_TEST = 1
    }
}

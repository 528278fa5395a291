namespace RalraRex.Models
{
    /// <summary>
    /// Return values for motor driver operations
    /// </summary>
    public enum SmResult
    {
        /// <summary>
        /// Operation completed successfully
        /// </summary>
        RESULT_OK = 0,

        /// <summary>
        /// General error occurred
        /// </summary>
        RESULT_ERROR = 1,

        /// <summary>
        /// Out of memory error
        /// </summary>
        RESULT_MEM = 2,

        /// <summary>
        /// Device or connection is not open
        /// </summary>
        RESULT_NOT_OPEN = 4,

        /// <summary>
        /// Device or connection is already open
        /// </summary>
        RESULT_ALREADY_OPEN = 8,

        /// <summary>
        /// Feature not implemented
        /// </summary>
        ERROR_NOT_IMPLEMENTED = 16,

        /// <summary>
        /// Invalid parameters provided
        /// </summary>
        RESULT_PARAMETERS = 32,

        /// <summary>
        /// Not found
        /// </summary>
        RESULT_NOT_FOUND = 64,

        /// <summary>
        /// Failed to acquire lock within timeout period
        /// </summary>
        RESULT_LOCK_TIMEOUT = 128,

        /// <summary>
        /// Bluetooth transmission timeout
        /// </summary>
        RESULT_BLE_TX_TIMEOUT = 256,

        /// <summary>
        /// Bluetooth reception timeout
        /// </summary>
        RESULT_BLE_RX_TIMEOUT = 512,
    }
}

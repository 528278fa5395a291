namespace RalraRex.Models
{
    /// <summary>
    /// Status flags indicating operational state and error conditions for the motor driver
    /// </summary>
    public enum RegStatus : ushort
    {
        /// <summary>
        /// Internal device error occurred
        /// </summary>
        STATUS_INTERN = 0x0001,

        /// <summary>
        /// Communication error detected
        /// </summary>
        STATUS_COMM = 0x0002,

        /// <summary>
        /// Current measurement error or current limit exceeded
        /// </summary>
        STATUS_CURRENT = 0x0004,

        /// <summary>
        /// Voltage supply error or voltage limit exceeded
        /// </summary>
        STATUS_VOLTAGE = 0x0008,

        /// <summary>
        /// Temperature limit exceeded
        /// </summary>
        STATUS_TEMP = 0x0010,

        /// <summary>
        /// Torque limit exceeded
        /// </summary>
        STATUS_TORQUE = 0x0020,

        /// <summary>
        /// Rotor locked or blocked
        /// </summary>
        STATUS_LOCKED = 0x0040,

        /// <summary>
        /// Regulation monitoring error
        /// </summary>
        STATUS_REGULATOR = 0x0080,

        /// <summary>
        /// Rotor is moving
        /// </summary>
        STATUS_MOVING = 0x0100,

        /// <summary>
        /// Rotor moving in reverse
        /// </summary>
        STATUS_REVERSE = 0x0200,

        /// <summary>
        /// Target value reached
        /// </summary>
        STATUS_TARGET = 0x0400,

        /// <summary>
        /// Reserved status bit
        /// </summary>
        STATUS_RESERVED = 0x0800,

        /// <summary>
        /// Input A error
        /// </summary>
        STATUS_INPUTA = 0x1000,

        /// <summary>
        /// Input B error
        /// </summary>
        STATUS_INPUTB = 0x2000,

        /// <summary>
        /// User defined status bit 1
        /// </summary>
        STATUS_USER1 = 0x4000,

        /// <summary>
        /// User defined status bit 2
        /// </summary>
        STATUS_USER2 = 0x8000,
    }
}

namespace RalraRex.Models
{
    /// <summary>
    /// Defines the source of the reference value
    /// </summary>
    public enum RegTarget : ushort
    {
        /// <summary>
        /// The reference value is provided from the register
        /// </summary>
        Register = 0,

        /// <summary>
        /// The value of analog input 1 is used as reference value
        /// </summary>
        Analog1 = 1,

        /// <summary>
        /// The value of analog input 2 is used as reference value
        /// </summary>
        Analog2 = 2,

        /// <summary>
        /// The value of analog input 3 is used as reference value
        /// </summary>
        Analog3 = 3,

        /// <summary>
        /// The value of analog input 4 is used as reference value
        /// </summary>
        Analog4 = 4,

        /// <summary>
        /// The value of the encoder input is used as reference value
        /// </summary>
        Encoder = 5,

        /// <summary>
        /// The value of the pulse input is used as reference value
        /// </summary>
        Pulse = 6,
    }
}

namespace RalraRex.Models
{
    public class SMDataType
    {
        /// <summary>
        /// Number of 16-bit Modbus registers each type occupies; a string spans ten.
        /// </summary>
        public const int REG_CNT_INT16 = 1;
        public const int REG_CNT_INT32 = 2;
        public const int REG_CNT_STRING = 10;


        public const string UNSIGNED_16 = "uns16";
        public const string SIGNED_16 = "int16";
        public const string UNSIGNED_32 = "uns32";
        public const string SIGNED_32 = "int32";
        public const string STRING = "string";
    }
}

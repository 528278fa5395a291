/*
 * Converts between fixed-width numbers, strings and byte arrays for a wire format whose byte order
 * is chosen per call through EnSerialByteOrder. Each numeric pair works the same way: BitConverter
 * produces or reads bytes in the host's order, and the bytes are reversed only when that order
 * differs from the requested one, so results do not depend on the machine. Readers copy a
 * fixed-size slice at an offset, and writers return a new array. Insert_UINT16_InByteArray writes
 * in place using shifts instead. Strings are plain UTF-8 with no length prefix or terminator.
 */
using System;
using System.Linq;
using System.Text;

namespace RalraRex.Models
{
    /// <summary>
    /// Every member is static and keeps no state.
    /// </summary>
    public class BinUtils
    {
        /// <summary>
        /// Returns 4 bytes, and any sbo other than LSB_FIRST is treated as most significant byte
        /// first. Example: 0x12345678 with MSB_FIRST on a little-endian host: GetBytes gives 78 56
        /// 34 12, which is reversed to 12 34 56 78. With LSB_FIRST the bytes stay 78 56 34 12.
        /// </summary>
        public static byte[] UINT32_To_ByteArray(UInt32 value, EnSerialByteOrder sbo)
        {
            if (sbo == EnSerialByteOrder.LSB_FIRST)
            {
                if (BitConverter.IsLittleEndian)
                {
                    return BitConverter.GetBytes(value).ToArray();
                }
                else
                {
                    // A big-endian host's GetBytes is already MSB first, so reversing it yields
                    // LSB first.
                    return BitConverter.GetBytes(value).Reverse().ToArray();
                }
            }
            else
            {
                if (BitConverter.IsLittleEndian)
                {
                    return BitConverter.GetBytes(value).Reverse().ToArray();
                }
                else
                {
                    return BitConverter.GetBytes(value).ToArray();
                }
            }
        }
        /// <summary>
        /// Reads the 4 bytes at startindex, and Array.Copy throws if fewer than 4 remain. Example:
        /// bytes 00 01 02 03 with MSB_FIRST on a little-endian host are reversed to 03 02 01 00
        /// before ToUInt32, giving 0x00010203 = 66051.
        /// </summary>
        public static UInt32 ByteArray_To_UINT32(byte[] bytes, int startindex, EnSerialByteOrder sbo)
        {
            // The slice is copied so the conversion can read at offset 0, and the reversed array
            // holds exactly these 4 bytes.
            byte[] temp = new byte[4];
            Array.Copy(bytes, startindex, temp, 0, 4);


            if (sbo == EnSerialByteOrder.LSB_FIRST)
            {
                if (BitConverter.IsLittleEndian)
                {
                    return BitConverter.ToUInt32(temp, 0);
                }
                else
                {
                    return BitConverter.ToUInt32(temp.Reverse().ToArray(), 0);
                }
            }
            else
            {
                if (BitConverter.IsLittleEndian)
                {
                    return BitConverter.ToUInt32(temp.Reverse().ToArray(), 0);
                }
                else
                {
                    return BitConverter.ToUInt32(temp, 0);
                }
            }
        }

        /// <summary>
        /// This uses the same scheme as UINT32_To_ByteArray on the two's-complement bits, so -2
        /// with MSB_FIRST gives FF FF FF FE.
        /// </summary>
        public static byte[] INT32_To_ByteArray(Int32 value, EnSerialByteOrder sbo)
        {
            if (sbo == EnSerialByteOrder.LSB_FIRST)
            {
                if (BitConverter.IsLittleEndian)
                {
                    return BitConverter.GetBytes(value).ToArray();
                }
                else
                {
                    return BitConverter.GetBytes(value).Reverse().ToArray();
                }
            }
            else
            {
                if (BitConverter.IsLittleEndian)
                {
                    return BitConverter.GetBytes(value).Reverse().ToArray();
                }
                else
                {
                    return BitConverter.GetBytes(value).ToArray();
                }
            }
        }
        /// <summary>
        /// The sign comes from the most significant byte after ordering. FF FF FF FE read with
        /// MSB_FIRST gives -2. Read with LSB_FIRST, the same bytes form 0xFEFFFFFF = -16777217.
        /// </summary>
        public static Int32 ByteArray_To_INT32(byte[] bytes, int startindex, EnSerialByteOrder sbo)
        {
            byte[] temp = new byte[4];
            Array.Copy(bytes, startindex, temp, 0, 4);


            if (sbo == EnSerialByteOrder.LSB_FIRST)
            {
                if (BitConverter.IsLittleEndian)
                {
                    return BitConverter.ToInt32(temp, 0);
                }
                else
                {
                    return BitConverter.ToInt32(temp.Reverse().ToArray(), 0);
                }
            }
            else
            {
                if (BitConverter.IsLittleEndian)
                {
                    return BitConverter.ToInt32(temp.Reverse().ToArray(), 0);
                }
                else
                {
                    return BitConverter.ToInt32(temp, 0);
                }
            }
        }
        /// <summary>
        /// This is the 2-byte variant: 0x1234 with MSB_FIRST gives 12 34, and with LSB_FIRST gives
        /// 34 12.
        /// </summary>
        public static byte[] UINT16_To_ByteArray(UInt16 value, EnSerialByteOrder sbo)
        {
            if (sbo == EnSerialByteOrder.LSB_FIRST)
            {
                if (BitConverter.IsLittleEndian)
                {
                    return BitConverter.GetBytes(value).ToArray();
                }
                else
                {
                    return BitConverter.GetBytes(value).Reverse().ToArray();
                }
            }
            else
            {
                if (BitConverter.IsLittleEndian)
                {
                    return BitConverter.GetBytes(value).Reverse().ToArray();
                }
                else
                {
                    return BitConverter.GetBytes(value).ToArray();
                }
            }
        }
        /// <summary>
        /// Reads 2 bytes at startindex, and Array.Copy throws when fewer than 2 remain.
        /// </summary>
        public static UInt16 ByteArray_To_UINT16(byte[] bytes, int startindex, EnSerialByteOrder sbo)
        {
            byte[] temp = new byte[2];
            Array.Copy(bytes, startindex, temp, 0, 2);


            if (sbo == EnSerialByteOrder.LSB_FIRST)
            {
                if (BitConverter.IsLittleEndian)
                {
                    return BitConverter.ToUInt16(temp, 0);
                }
                else
                {
                    return BitConverter.ToUInt16(temp.Reverse().ToArray(), 0);
                }
            }
            else
            {
                if (BitConverter.IsLittleEndian)
                {
                    return BitConverter.ToUInt16(temp.Reverse().ToArray(), 0);
                }
                else
                {
                    return BitConverter.ToUInt16(temp, 0);
                }
            }
        }
        /// <summary>
        /// -2 with MSB_FIRST gives FF FE.
        /// </summary>
        public static byte[] INT16_To_ByteArray(Int16 value, EnSerialByteOrder sbo)
        {
            if (sbo == EnSerialByteOrder.LSB_FIRST)
            {
                if (BitConverter.IsLittleEndian)
                {
                    return BitConverter.GetBytes(value).ToArray();
                }
                else
                {
                    return BitConverter.GetBytes(value).Reverse().ToArray();
                }
            }
            else
            {
                if (BitConverter.IsLittleEndian)
                {
                    return BitConverter.GetBytes(value).Reverse().ToArray();

                }
                else
                {
                    return BitConverter.GetBytes(value).ToArray();
                }
            }
        }
        /// <summary>
        /// FF FE read with MSB_FIRST gives -2, while read with LSB_FIRST it forms 0xFEFF = -257.
        /// </summary>
        public static Int16 ByteArray_To_INT16(byte[] bytes, int startindex, EnSerialByteOrder sbo)
        {
            byte[] temp = new byte[2];
            Array.Copy(bytes, startindex, temp, 0, 2);


            if (sbo == EnSerialByteOrder.LSB_FIRST)
            {
                if (BitConverter.IsLittleEndian)
                {
                    return BitConverter.ToInt16(temp, 0);
                }
                else
                {
                    return BitConverter.ToInt16(temp.Reverse().ToArray(), 0);
                }
            }
            else
            {
                if (BitConverter.IsLittleEndian)
                {
                    return BitConverter.ToInt16(temp.Reverse().ToArray(), 0);
                }
                else
                {
                    return BitConverter.ToInt16(temp, 0);
                }
            }
        }

        /// <summary>
        /// The 4 IEEE 754 single-precision bytes are reordered the same way as the integer readers
        /// do. For example, 3F 80 00 00 read with MSB_FIRST gives 1.0f.
        /// </summary>
        public static float Bytes_To_Float(byte[] bytes, int startindex, EnSerialByteOrder sbo)
        {
            byte[] temp = new byte[4];
            Array.Copy(bytes, startindex, temp, 0, 4);


            if (sbo == EnSerialByteOrder.LSB_FIRST)
            {
                if (BitConverter.IsLittleEndian)
                {
                    return BitConverter.ToSingle(temp, 0);
                }
                else
                {
                    return BitConverter.ToSingle(temp.Reverse().ToArray(), 0);
                }
            }
            else
            {
                if (BitConverter.IsLittleEndian)
                {
                    return BitConverter.ToSingle(temp.Reverse().ToArray(), 0);
                }
                else
                {
                    return BitConverter.ToSingle(temp, 0);
                }
            }
        }

        /// <summary>
        /// 1.0f with MSB_FIRST gives 3F 80 00 00, and with LSB_FIRST gives 00 00 80 3F.
        /// </summary>
        public static byte[] Float_To_ByteArray(float value, EnSerialByteOrder sbo)
        {
            if (sbo == EnSerialByteOrder.LSB_FIRST)
            {
                if (BitConverter.IsLittleEndian)
                {
                    return BitConverter.GetBytes(value).ToArray();
                }
                else
                {
                    return BitConverter.GetBytes(value).Reverse().ToArray();
                }
            }
            else
            {
                if (BitConverter.IsLittleEndian)
                {
                    return BitConverter.GetBytes(value).Reverse().ToArray();
                }
                else
                {
                    return BitConverter.GetBytes(value).ToArray();
                }
            }
        }

        /// <summary>
        /// Decodes exactly maxlength bytes from startindex rather than stopping at a terminator, so
        /// zero padding in a fixed-length field comes back as NUL characters in the string. It
        /// throws if the range runs past the array.
        /// </summary>
        public static string String_From_Bytes(byte[] bytes, int startindex, int maxlength)
        {
            return Encoding.UTF8.GetString(bytes, startindex, maxlength);
        }
        /// <summary>
        /// Returns only the encoded bytes, with no terminator or length, so the caller must place
        /// and pad them in any fixed-length field. Characters outside ASCII take more than one byte
        /// each.
        /// </summary>
        public static byte[] Bytes_From_String(string s)
        {
            return Encoding.UTF8.GetBytes(s);
        }

        /// <summary>
        /// Mirrors the bit order of one byte, moving bit i to bit 7 - i. Example: 0x06 (bits 1 and
        /// 2) becomes 0x60 (bits 6 and 5), and 0x01 becomes 0x80.
        /// </summary>
        public static byte ReverseByte(byte inbyte)
        {
            byte outbyte = 0;

            for (int i = 0; i < 8; i++)
            {
                // Math.Pow returns a double, but for i up to 7 the value is at most 128, so the
                // byte cast is exact.
                byte exponent = (byte)(Math.Pow(2, i));
                if ((inbyte & exponent) >= 1)
                {
                    byte newShift = (byte)(Math.Pow(2, (7 - i)));
                    // Each target bit is added at most once, so the sum never exceeds 255.
                    outbyte += newShift;
                }
            }

            return outbyte;
        }

        /// <summary>
        /// Writes n into bytes[index] and bytes[index + 1] in place. Shifts act on the value rather
        /// than its memory layout, so no host byte-order check is needed. Example: 0x1234 with
        /// MSB_FIRST stores 12 then 34. It throws if index + 1 is outside the array. Unlike the
        /// other methods, any sbo other than MSB_FIRST is treated as LSB first.
        /// </summary>
        public static void Insert_UINT16_InByteArray(UInt16 n,
                                         byte[] bytes,
                                         int index, EnSerialByteOrder sbo)
        {
            if (sbo == EnSerialByteOrder.MSB_FIRST)
            {
                bytes[index] = (byte)(n >> 8);
                bytes[index + 1] = (byte)(n & 0xFF);
            }
            else
            {
                bytes[index] = (byte)(n & 0xFF);
                bytes[index + 1] = (byte)(n >> 8);
            }
        }
    }
}

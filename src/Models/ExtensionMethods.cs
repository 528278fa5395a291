using System;

namespace RalraRex.Models
{
    public static class ExtensionMethods
    {
        /// <summary>
        /// Returns a new array holding arr1 then arr2; neither input is changed, and a null input
        /// throws.
        /// </summary>
        public static byte[] AppendBytes(this byte[] arr1, byte[] arr2)
        {
            byte[] arr3 = new byte[arr1.Length + arr2.Length];
            System.Array.Copy(arr1, 0, arr3, 0, arr1.Length);
            System.Array.Copy(arr2, 0, arr3, arr1.Length, arr2.Length);
            return arr3;
        }
        /// <summary>
        /// Same as AppendBytes, but for UInt16 arrays.
        /// </summary>
        public static UInt16[] AppendUInt16(this UInt16[] arr1, UInt16[] arr2)
        {
            UInt16[] arr3 = new UInt16[arr1.Length + arr2.Length];
            System.Array.Copy(arr1, 0, arr3, 0, arr1.Length);
            System.Array.Copy(arr2, 0, arr3, arr1.Length, arr2.Length);
            return arr3;
        }
    }
}

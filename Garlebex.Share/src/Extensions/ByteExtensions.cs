/*
 * Byte helpers: reading, setting, clearing and toggling single bits, and turning objects into
 * bytes and back with BinaryFormatter, where any failure gives an empty array, default(T) or null
 * instead of an exception.
 */
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;

namespace Garlebex.Share.Extensions
{
    public static class ByteExtensions
    {
        /// <summary>
        /// Gets an array of bits from 1 byte.
        /// </summary>
        /// <param name="target">A byte</param>
        /// <returns>An array of bits from the byte.</returns>
        public static Bit[] Bits(this byte target)
        {
            // n is the mask for bit i, doubled each pass; shifting right by i brings that bit down
            // to 0 or 1.
            int n = 1;
            Bit[] bits = new Bit[8];
            for (int i = 0; i < bits.Length; i++)
            {
                // Each entry is the bit itself, 0 or 1: 0x05 gives 1, 0, 1, 0, 0, 0, 0, 0.
                bits[i] = (Bit)((target & n) >> i);
                n = n << 1;
            }
            return bits;
        }

        public static byte[] ObjectToBytes(this object obj)
        {
            MemoryStream ms = new MemoryStream();
            BinaryFormatter bf = new BinaryFormatter();
            byte[] bValue = new byte[0];

            try
            {
                bf.Serialize(ms, obj);
                bValue = ms.ToArray();
            }
            catch
            {
                // Any serialization failure, such as a type not marked serializable, yields the
                // empty array.
                return bValue;
            }
            finally
            {
                ms.Close();
            }
            return bValue;
        }
        public static T BytesToObject<T>(this byte[] data)
        {
            T result;
            MemoryStream ms = new MemoryStream();
            BinaryFormatter bf = new BinaryFormatter();

            try
            {
                ms.Write(data, 0, data.Length);
                // Write leaves the position at the end, so the stream is rewound before
                // Deserialize reads it.
                ms.Seek(0, SeekOrigin.Begin);

                result = (T)bf.Deserialize(ms);
            }
            catch
            {
                // Null data, unreadable bytes and a result not castable to T all end here.
                return default(T);
            }
            finally
            {
                ms.Close();
            }
            return result;
        }
        public static object BytesToObject(this byte[] data)
        {
            object result;
            MemoryStream ms = new MemoryStream();
            BinaryFormatter bf = new BinaryFormatter();

            try
            {
                ms.Write(data, 0, data.Length);
                ms.Seek(0, SeekOrigin.Begin);

                result = bf.Deserialize(ms);
            }
            catch
            {
                return null;
            }
            finally
            {
                ms.Close();
            }
            return result;
        }

        /// <summary>
        /// Index 0 is the least significant bit; indexes 0 to 7 address the byte's bits.
        /// </summary>
        public static bool GetBit(this byte b, int index)
        {
            return (b & (1 << index)) > 0;
        }

        /// <summary>
        /// b is a copy, so callers must use the returned byte.
        /// </summary>
        public static byte SetBit(this byte b, int index)
        {
            b |= (byte)(1 << index);
            return b;
        }

        public static byte ClearBit(this byte b, int index)
        {
            // 0xff minus the bit's value is a mask with only that bit clear: index 2 gives 0xFB.
            b &= (byte)(0xff - (1 << index));
            return b;
        }

        public static byte SetBit(this byte b, int index, bool value)
        {
            return value ? b.SetBit(index) :
                b.ClearBit(index);
        }
        public static byte ReverseBit(this byte b, int index)
        {
            // XOR flips one bit: 0x05 with index 0 gives 0x04.
            b ^= (byte)(1 << index);
            return b;
        }
    }
}

/*
 * Reads and writes primitive values, UTF-8 strings, Vector3s and integer arrays to a stream in a
 * fixed binary layout, each reader consuming what its matching writer produced. Scalars go through
 * BitConverter, strings and arrays carry a four-byte length prefix, and vectors are three floats
 * in X, Y, Z order.
 */
using System;
using System.IO;
using System.Text;
using Microsoft.Xna.Framework;

namespace SollaRio
{
    class StreamHelpers
    {

        public static int ReadInt32(System.IO.Stream stream)
        {
            byte[] theData = new byte[4];
            stream.Read(theData, 0, 4);
            // Byte order here follows BitConverter on the running machine, whereas the array
            // methods below assemble bytes by hand, lowest byte first.
            return BitConverter.ToInt32(theData, 0);
        }

        public static void WriteInt32(System.IO.Stream stream, int val)
        {
            byte[] theData = BitConverter.GetBytes(val);
            stream.Write(theData, 0, theData.Length);
        }


        public static uint ReadUInt32(System.IO.Stream stream)
        {
            byte[] theData = new byte[4];
            stream.Read(theData, 0, 4);
            return BitConverter.ToUInt32(theData, 0);
        }

        public static void WriteUInt32(System.IO.Stream stream, uint val)
        {
            byte[] theData = BitConverter.GetBytes(val);
            stream.Write(theData, 0, theData.Length);
        }


        public static float ReadFloat(System.IO.Stream stream)
        {
            byte[] theData = new byte[4];
            stream.Read(theData, 0, 4);
            return BitConverter.ToSingle(theData, 0);
        }

        public static void WriteFloat(System.IO.Stream stream, float val)
        {
            byte[] theData = BitConverter.GetBytes(val);
            stream.Write(theData, 0, theData.Length);
        }


        public static string ReadString(System.IO.Stream stream)
        {
            // The prefix is the UTF-8 byte count, not the character count: "héllo" has 5
            // characters but 6 bytes.
            int length = ReadInt32(stream);
            byte[] theData = new byte[length];
            stream.Read(theData, 0, length);
            string ret = Encoding.UTF8.GetString(theData, 0, length);
            return ret;
        }

        public static void WriteString(System.IO.Stream stream, string val)
        {
            byte[] theData = Encoding.UTF8.GetBytes(val);
            WriteInt32(stream, theData.Length);
            stream.Write(theData, 0, theData.Length);
        }

        /// <summary>
        /// Components are read in X, Y, Z order to match WriteVector, 12 bytes in all.
        /// </summary>
        public static Vector3 ReadVector(System.IO.Stream stream)
        {
            Vector3 ret = new Vector3();
            ret.X = ReadFloat(stream);
            ret.Y = ReadFloat(stream);
            ret.Z = ReadFloat(stream);
            return ret;
        }

        public static void WriteVector(System.IO.Stream stream, Vector3 val)
        {
            WriteFloat(stream, val.X);
            WriteFloat(stream, val.Y);
            WriteFloat(stream, val.Z);
        }

        /// <summary>
        /// The length prefix is read as a byte count, and dividing it by four gives the element
        /// count.
        /// </summary>
        public static int[] ReadInt32Array(System.IO.Stream stream)
        {
            // 1. read the array length
            int size = ReadInt32(stream);
            
            // 2. read array
            byte[] arrayAsBytes = new byte[size];
            stream.Read(arrayAsBytes, 0, size);

            int[] ret = new int[arrayAsBytes.Length / 4];
            for (int i = 0; i < ret.Length; i++)
            {
                int index = 4 * i;
                // Each element is rebuilt from four bytes, lowest first: bytes 1,0,0,0 give 1 and
                // bytes 0,1,0,0 give 256.
                ret[i] = (arrayAsBytes[index + 3] << 24) + (arrayAsBytes[index + 2] << 16) +
                    (arrayAsBytes[index + 1] << 8) + (arrayAsBytes[index]);
            }

            return ret;
        }

        public static void WriteInt32Array(System.IO.Stream stream, int[] val)
        {
            // The prefix stores bytes, not elements: three ints write 12 followed by 12 data
            // bytes.
            WriteInt32(stream, val.Length * 4);
            byte[] theData = new byte[val.Length * 4];
            for (int i = 0; i < val.Length; i++)
            {
                int index = 4 * i;
                // Each value is split lowest byte first, the inverse of the shift-and-add in
                // ReadInt32Array.
                theData[index] = (byte)(val[i] & 0xFF);
                theData[index + 1] = (byte)((val[i] >> 8) & 0xFF);
                theData[index + 2] = (byte)((val[i] >> 16) & 0xFF);
                theData[index + 3] = (byte)((val[i] >> 24) & 0xFF);
            }
            stream.Write(theData, 0, theData.Length);
        }

        public static uint[] ReadUInt32Array(System.IO.Stream stream)
        {
            int size = ReadInt32(stream);
            // 2. read array
            byte[] arrayAsBytes = new byte[size];
            stream.Read(arrayAsBytes, 0, size);

            // The layout is the same as ReadInt32Array. Casting each byte to uint before shifting
            // keeps the whole sum in unsigned arithmetic.
            uint[] ret = new uint[arrayAsBytes.Length / 4];
            for (int i = 0; i < ret.Length; i++)
            {
                int index = 4 * i;
                ret[i] = ((uint)arrayAsBytes[index + 3] << 24) + ((uint)arrayAsBytes[index + 2] << 16) +
                    ((uint)arrayAsBytes[index + 1] << 8) + ((uint)arrayAsBytes[index]);
            }

            return ret;
        }

        public static void WriteUInt32Array(System.IO.Stream stream, uint[] val)
        {
            // Uses the same byte-count prefix and lowest-byte-first layout as WriteInt32Array.
            WriteInt32(stream, val.Length * 4);
            byte[] theData = new byte[val.Length * 4];
            for (int i = 0; i < val.Length; i++)
            {
                int index = 4 * i;
                theData[index] = (byte)(val[i] & 0xFF);
                theData[index + 1] = (byte)((val[i] >> 8) & 0xFF);
                theData[index + 2] = (byte)((val[i] >> 16) & 0xFF);
                theData[index + 3] = (byte)((val[i] >> 24) & 0xFF);
            }
            stream.Write(theData, 0, theData.Length);
        }
    }
}

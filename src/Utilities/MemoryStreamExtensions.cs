/*
 * Writes ints, floats and Vector3s to a MemoryStream as raw 4-byte values, and reads them back the
 * same way. SafeMemoryStream wraps such a stream and keeps its own count of bytes written and
 * bytes read, so each read can first check that enough data is left. The extension reads all share
 * one static scratch buffer and overwrite its first four bytes before converting. There are two
 * ways to use it: write values and then call ReadByteArray to get the bytes, or call Clear, pass
 * received bytes to WriteByteArrayAndSeekToBeginning, and then call the Read methods in the same
 * order and with the same types the values were written in.
 */
using System;
using System.IO;
using System.Text;
using UnityEngine;

namespace _fenneTo.Utilities
{

    public static class MemoryStreamExtensions
    {
        /// <summary>
        /// Only the first four bytes are used for each conversion, so each value is decoded before
        /// the next read overwrites it.
        /// </summary>
        static byte[] buffer = new byte[128];

        public static void WriteInt(this MemoryStream stream, int i)
        {
            // The bytes are in BitConverter's machine byte order, which ReadInt decodes with the
            // matching ToInt32.
            stream.Write(BitConverter.GetBytes(i), 0, 4);
        }

        public static void WriteFloat(this MemoryStream stream, float f)
        {
            stream.Write(BitConverter.GetBytes(f), 0, 4);
        }

        public static void WriteVector3(this MemoryStream stream, Vector3 v3)
        {
            // The layout is x, then y, then z, 12 bytes in total, which is the order ReadVector3
            // reads them back.
            stream.Write(BitConverter.GetBytes(v3.x), 0, 4);
            stream.Write(BitConverter.GetBytes(v3.y), 0, 4);
            stream.Write(BitConverter.GetBytes(v3.z), 0, 4);
        }

        public static int ReadInt(this MemoryStream stream)
        {
            // This reads from the stream's current position, and the int is decoded from
            // buffer[0..3].
            stream.Read(buffer, 0, 4);
            return BitConverter.ToInt32(buffer, 0);
        }

        public static float ReadFloat(this MemoryStream stream)
        {
            stream.Read(buffer, 0, 4);
            return BitConverter.ToSingle(buffer, 0);
        }

        public static Vector3 ReadVector3(this MemoryStream stream)
        {
            stream.Read(buffer, 0, 4); //x
            float x = BitConverter.ToSingle(buffer, 0);
            stream.Read(buffer, 0, 4); //y
            float y = BitConverter.ToSingle(buffer, 0);
            stream.Read(buffer, 0, 4); //z
            float z = BitConverter.ToSingle(buffer, 0);
            return new Vector3(x, y, z);
        }

        public static void Clear(this MemoryStream stream)
        {
            // The stream is rewound and then truncated to zero, so later writes start at offset 0
            // and ToArray returns none of the old bytes.
            stream.Seek(0, SeekOrigin.Begin);
            stream.SetLength(0);
        }
    }

    /// <summary>
    /// Every Read method checks UnreadBytesLeft before it touches the stream. When too few bytes
    /// remain, it returns false with a default output and leaves the stream unmoved.
    /// </summary>
    public class SafeMemoryStream
    {
        MemoryStream stream = new MemoryStream();
        /// <summary>
        /// length counts the bytes written, and bytesRead counts the bytes consumed by the Read
        /// methods. UnreadBytesLeft is their difference.
        /// </summary>
        long length = 0;
        long bytesRead = 0;

        public void Clear()
        {
            stream.Clear();
            length = 0;
            bytesRead = 0;
        }

        public long UnreadBytesLeft()
        {
            // Example: after WriteInt and WriteVector3, length is 16. After one ReadInt, bytesRead
            // is 4, which leaves 12, exactly enough for ReadVector3.
            return length - bytesRead;
        }

        public void WriteByteArrayAndSeekToBeginning(byte[] bytes)
        {
            stream.Write(bytes, 0, bytes.Length);
            // length is set here, not added to, so it matches the stream contents only if the
            // stream was empty beforehand, as it is after Clear.
            length = bytes.Length;
            stream.Seek(0, SeekOrigin.Begin);
        }

        public void WriteBool(bool b)
        {
            // A bool takes one byte, 1 for true and 0 for false, which are the only two values
            // ReadBool accepts.
            if (b) stream.WriteByte(1);
            else stream.WriteByte(0);
            length += 1;
        }

        public void WriteInt(int i)
        {
            stream.WriteInt(i);
            length += 4;
        }

        public void WriteFloat(float f)
        {
            stream.WriteFloat(f);
            length += 4;
        }

        public void WriteVector3(Vector3 v3)
        {
            stream.WriteVector3(v3);
            length += 12;
        }

        public byte[] ReadByteArray()
        {
            // ToArray returns the whole contents of the stream, whatever the current position or
            // bytesRead.
            return stream.ToArray();
        }

        /// <returns>True if there were more bytes to read (enough to read a bool), or False if the end of the stream was reached</returns>
        public bool ReadBool(out bool output)
        {
            if (stream == null)
            {
                LogUtils.LogError($"Error!  Attempt to read SafeMemoryStreamReader when no MemoryStream has been set!");
                output = false;
                return false;
            }
            if (UnreadBytesLeft() >= 1)
            {
                int readByte = stream.ReadByte();
                bytesRead += 1;
                if (readByte == 1)
                {
                    output = true;
                    return true;
                }
                else if (readByte == 0)
                {
                    output = false;
                    return true;
                }
                // A byte other than 0 or 1 still counts as read, but the method returns false just
                // as it does at the end of the stream.
                LogUtils.LogWarning("SafeMemoryStream.ReadByte returned something other than 0 or 1!");
                output = false;
                return false;
            }
            output = false;
            return false;
        }

        /// <returns>True if there were more bytes to read (enough to read an int), or False if the end of the stream was reached</returns>
        public bool ReadInt(out int output)
        {
            if (stream == null)
            {
                LogUtils.LogError($"Error!  Attempt to read SafeMemoryStreamReader when no MemoryStream has been set!");
                output = 0;
                return false;
            }
            // Example: with 3 bytes left, this returns false with output 0, and neither the stream
            // nor bytesRead moves.
            if (UnreadBytesLeft() >= 4)
            {
                output = stream.ReadInt();
                bytesRead += 4;
                return true;
            }
            output = 0;
            return false;
        }

        /// <returns>True if there were more bytes to read (enough to read a float), or False if the end of the stream was reached</returns>
        public bool ReadFloat(out float output)
        {
            if (stream == null)
            {
                LogUtils.LogError($"Error!  Attempt to read SafeMemoryStreamReader when no MemoryStream has been set!");
                output = 0;
                return false;
            }
            if (UnreadBytesLeft() >= 4)
            {
                output = stream.ReadFloat();
                bytesRead += 4;
                return true;
            }
            output = 0;
            return false;
        }

        /// <returns>True if there were more bytes to read (enough to read a Vector3), or False if the end of the stream was reached</returns>
        public bool ReadVector3(out Vector3 output)
        {
            if (stream == null)
            {
                LogUtils.LogError($"Error!  Attempt to read SafeMemoryStreamReader when no MemoryStream has been set!");
                output = Vector3.zero;
                return false;
            }
            if (UnreadBytesLeft() >= 12)
            {
                output = stream.ReadVector3();
                bytesRead += 12;
                return true;
            }
            output = Vector3.zero;
            return false;
        }
    }
}

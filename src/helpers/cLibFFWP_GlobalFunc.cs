/*
 * Low-level readers shared by all the parsers: fixed-size integers, fixed-width and
 * length-prefixed UTF-8 strings, and raw byte runs. Each one advances the stream past what it
 * reads. Integers are decoded with BitConverter, so they follow the machine's byte order. The
 * variable-length readers first check the requested length against the bytes left, which needs a
 * stream that supports Length and Position.
 */
using System;
using System.IO;
using System.Text;

namespace libFFWP.helpers
{
    internal class cLibFFWP_GlobalFunc
    {
        public static UInt16    Read16BitUnsigned(Stream pData)
        {
            byte[] uaBuffer = new byte[2];

            pData.Read(uaBuffer, 0, 2);

            return BitConverter.ToUInt16(uaBuffer, 0);
        }

        public static UInt32    Read32BitUnsigned(Stream pData)
        {
            byte[] uaBuffer = new byte[4];

            pData.Read(uaBuffer, 0, 4);

            return BitConverter.ToUInt32(uaBuffer, 0);
        }

        public static Int16     Read16BitInteger(Stream pData)
        {
            byte[] uaBuffer = new byte[2];

            pData.Read(uaBuffer, 0, 2);

            return BitConverter.ToInt16(uaBuffer, 0);
        }

        public static Int32    Read32BitInteger(Stream pData)
        {
            byte[] uaBuffer = new byte[4];

            pData.Read(uaBuffer, 0, 4);

            return BitConverter.ToInt32(uaBuffer, 0);
        }

        /// <summary>
        /// The length prefix is a signed 32-bit value. It is checked before the buffer is
        /// allocated, so a negative or oversized prefix throws instead of allocating.
        /// </summary>
        public static string    ReadLengthStringField(Stream pData)
        {
            byte[] uaBuffer = new byte[4];

            pData.Read(uaBuffer, 0, 4);

            int iLen = BitConverter.ToInt32(uaBuffer, 0);

            CheckLength(pData, iLen);

            uaBuffer = new byte[iLen];

            pData.Read(uaBuffer, 0, iLen);

            return Encoding.UTF8.GetString(uaBuffer);
        }

        /// <summary>
        /// Always consumes 4 bytes, whatever characters they decode to.
        /// </summary>
        public static string    Read4ByteString(Stream pData)
        {
            byte[] uaBuffer = new byte[4];

            pData.Read(uaBuffer, 0, 4);

            return Encoding.UTF8.GetString(uaBuffer);
        }

        public static string    ReadNByteString(Stream pData, int iLen)
        {
            CheckLength(pData, iLen);

            byte[] uaBuffer = new byte[iLen];

            pData.Read(uaBuffer, 0, iLen);

            return Encoding.UTF8.GetString(uaBuffer);
        }

        public static byte[]    ReadNBytes(Stream pData, int iLen)
        {
            CheckLength(pData, iLen);

            byte[] uaBuffer = new byte[iLen];

            pData.Read(uaBuffer, 0, iLen);

            return uaBuffer;
        }

        /// <summary>
        /// Allows at most the bytes remaining. With Length 100 and Position 90, a length of 10
        /// passes and 11 throws.
        /// </summary>
        private static void     CheckLength(Stream pData, int iLen)
        {
            if (iLen < 0 || iLen > pData.Length - pData.Position)
                throw new InvalidDataException("length field exceeds the remaining data: " + iLen);
        }
    }
}

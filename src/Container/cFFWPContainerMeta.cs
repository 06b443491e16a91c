/*
 * Holds the container header and converts it between its byte layout and its fields.
 * ParseContainerMeta reads, in order: a 4-byte preamble, a 32-bit CRC, a hash block and a
 * signature block, and four version bytes. Next come the header length, container length and image
 * count, an 8-byte timestamp, and three length-prefixed UTF-8 strings. Type-length-value entries
 * then follow up to the header's end. GenerateHeaderByteArray writes the same sequence back, and
 * GetFirstImageOffset tells the container where image data begins.
 */
using libFFWP.FFWP_Types;
using libFFWP.helpers;
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace libFFWP.Container
{
    public class cFFWPContainerMeta
    {
        public string strPreamble;
        public uint iCRC32;
        public string strMD5;
        public cFFWPSignature		pSignature;

        public string strFFWPVersion;
        public uint iContainerLength;
        public uint iTotalLengthContainerMeta;
        public uint iImagesCount;
        public ulong iReleaseTimestamp;

        public string strDescription;
        public string strHistory;
        public string strPublisher;

        /// <summary>
        /// Entries are kept in stream order. The list is initialised here, so lookups and the
        /// writer also work on an instance that has no entries.
        /// </summary>
        public List<cTLV_Value> pTLV_Values = new List<cTLV_Value>();

        /// <summary>
        /// Linear scan that returns the first entry whose 4-character type matches exactly, or null
        /// when none does. Later entries with a repeated type are never returned.
        /// </summary>
        public cTLV_Value GetTLVValue(string strType)
        {
            foreach (var pValue in pTLV_Values)
            {
                if (pValue.strType == strType)
                    return pValue;
            }

            return null;
        }

        /// <summary>
        /// The header length is counted from the start of the stream, so it also serves as the
        /// offset of image 0.
        /// </summary>
        public uint GetFirstImageOffset ()
        { 
            return iTotalLengthContainerMeta;
        }

        /// <summary>
        /// Writes the header fields in the order and sizes that ParseContainerMeta reads them,
        /// without padding and without recomputing any field.
        /// </summary>
        public byte[] GenerateHeaderByteArray()
        {
            MemoryStream pStream = new MemoryStream();
            BinaryWriter pWriter = new BinaryWriter(pStream);
            // The hash length field counts its own 4-byte header. A 32-character hash text is
            // therefore written with length 36, which ExtractHashFromStream turns back into 32
            // payload bytes.
            byte[] bMD5 = Encoding.ASCII.GetBytes(strMD5);
            // Expects text such as "v1.2.3". The leading v is dropped, and the first three
            // dot-separated parts are needed, each parsing into 0..255, or the byte conversion
            // below throws.
            string[] strVersion = strFFWPVersion.TrimStart('v').Split('.');

            // The preamble must encode to exactly 4 UTF-8 bytes, or the parser's fixed-width read
            // will not line up.
            pWriter.Write(Encoding.UTF8.GetBytes(strPreamble));
            pWriter.Write(iCRC32);

            pWriter.Write((ushort)(bMD5.Length + 4));
            // The hash algorithm is always written as SA_ECC; the parser keeps only the hash text,
            // not its algorithm.
            pWriter.Write((ushort)cFFWPHash.eAlgorithm.SA_ECC);
            pWriter.Write(bMD5);

            // The stored signature length is written as is, so it must still equal 4 plus the
            // ASCII length of the key.
            pWriter.Write((ushort)pSignature.iLength);
            pWriter.Write((ushort)pSignature.eiAlgorithm);
            pWriter.Write(Encoding.ASCII.GetBytes(pSignature.strKey));

            // The first of the four version bytes is always written as zero.
            pWriter.Write(new byte[] { 0, byte.Parse(strVersion[0]), byte.Parse(strVersion[1]), byte.Parse(strVersion[2]) });

            pWriter.Write(iTotalLengthContainerMeta);
            pWriter.Write(iContainerLength);
            pWriter.Write(iImagesCount);
            pWriter.Write(iReleaseTimestamp);

            foreach (string strField in new string[] { strDescription, strHistory, strPublisher })
            {
                byte[] bField = Encoding.UTF8.GetBytes(strField);
                // BinaryWriter writes the int length in little-endian order, which matches
                // ReadLengthStringField on a little-endian machine.
                pWriter.Write(bField.Length);
                pWriter.Write(bField);
            }

            foreach (var pValue in pTLV_Values)
            {
                pWriter.Write(Encoding.UTF8.GetBytes(pValue.strType));
                pWriter.Write(pValue.iLen);
                pWriter.Write(pValue.pData);
            }

            pWriter.Close();

            return pStream.ToArray();
        }

        /* Parse the first sector of the file (Container Meta Data) into a new instance*/
        public static cFFWPContainerMeta ParseContainerMeta(Stream pStream, int iOffset)
        {
            // Scratch buffer, reused for the 4 version bytes and then for the 8 timestamp bytes.
            byte[] uaBuffer = new byte[8];
            cFFWPContainerMeta pRes = new cFFWPContainerMeta();

            pRes.strPreamble = cLibFFWP_GlobalFunc.Read4ByteString(pStream);

            pRes.iCRC32 = cLibFFWP_GlobalFunc.Read32BitUnsigned(pStream);

            pRes.strMD5 = cFFWPHash.ExtractHashFromStream(pStream).strKey;

            pRes.pSignature = cFFWPSignature.ExtractSignatureFromStream(pStream, 1);

            pStream.Read(uaBuffer, 0, 4);
    
            // Byte 0 of the 4 version bytes is not shown.
            pRes.strFFWPVersion = $"v{uaBuffer[1]}.{uaBuffer[2]}.{uaBuffer[3]}";

            pRes.iTotalLengthContainerMeta = cLibFFWP_GlobalFunc.Read32BitUnsigned(pStream);
            pRes.iContainerLength = cLibFFWP_GlobalFunc.Read32BitUnsigned(pStream);
            pRes.iImagesCount = cLibFFWP_GlobalFunc.Read32BitUnsigned(pStream);

            pStream.Read(uaBuffer, 0, 8);

            pRes.iReleaseTimestamp = BitConverter.ToUInt64(uaBuffer, 0);

            pRes.strDescription = cLibFFWP_GlobalFunc.ReadLengthStringField(pStream);
            pRes.strHistory = cLibFFWP_GlobalFunc.ReadLengthStringField(pStream);
            pRes.strPublisher = cLibFFWP_GlobalFunc.ReadLengthStringField(pStream);

            // The header length is used as an absolute end position. This holds when called from
            // ParseFFWPFromStream, which seeks to offset 0 first.
            ulong EndPositionContainerMeta = pRes.iTotalLengthContainerMeta;

            // Another entry is read while more than 4 bytes remain. With the end at 100, position
            // 95 reads one more entry and position 96 stops, leaving any trailing bytes unread.
            while (pStream.Position + 4 < (long)EndPositionContainerMeta)
            {
                cTLV_Value pTLV_Value = new cTLV_Value();

                pTLV_Value.strType = cLibFFWP_GlobalFunc.Read4ByteString(pStream);
                pTLV_Value.iLen = cLibFFWP_GlobalFunc.Read32BitUnsigned(pStream);

                // An entry length beyond the end of the stream throws InvalidDataException from
                // ReadNBytes.
                pTLV_Value.pData = cLibFFWP_GlobalFunc.ReadNBytes(pStream, (int)pTLV_Value.iLen);

                pRes.pTLV_Values.Add(pTLV_Value);
            }

        return pRes;
        }
    }
}

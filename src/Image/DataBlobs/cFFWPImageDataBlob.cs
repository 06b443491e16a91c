/*
 * Reads the header of one data blob inside an image: a 4-byte preamble, a signature block, the
 * total blob length, the payload length and a 4-byte name. The payload itself is not read. pData
 * stays null, and the bytes are available only in the image's raw copy. cFFWPImage walks the blobs
 * by adding each total length to the previous offset.
 */
using libFFWP.FFWP_Types;
using libFFWP.helpers;
using System;
using System.IO;
using static libFFWP.FFWP_Types.cFFWPSignature;

namespace libFFWP.Image.DataBlobs
{
    public class cFFWPImageDataBlob
    {
        public byte[]       pData;
        /// <summary>
        /// Absolute stream position of the blob's first byte; -1 until ExtractImageBlob runs.
        /// </summary>
        public int          iFileOffsetOfDataBlob = -1;
        public int          iBlobNumber;
        public string       strPreamble;
        public string       strName;
        public uint         iLenOfData;
        public uint         iLenOfDataBlob;
        public uint         iLenOfDataHeader;
        public cFFWPSignature   pSignature;

        public void ConsolePrint()
        {
            Console.WriteLine("  DataBlob");
            Console.WriteLine("   strPreamble                  : {0}", this.strPreamble);
            Console.WriteLine("   strName                      : {0}", this.strName);
            Console.WriteLine("   iLenOfData                   : {0}", this.iLenOfData);
            Console.WriteLine("   iLenOfDataBlob               : {0}", this.iLenOfDataBlob);
        }
        /// <summary>
        /// Factory around ExtractImageBlob that follows the same offset rules.
        /// </summary>
        public static cFFWPImageDataBlob GenerateImageBlob(Stream pStream, int iOffset = -1)
        {
            cFFWPImageDataBlob pNewInstance = new cFFWPImageDataBlob();
            pNewInstance.ExtractImageBlob(pStream, iOffset);
            return pNewInstance;
        }

        public void ExtractImageBlob(Stream pStream, int iOffset = -1)
        {

            // -1 means read from the current stream position; any other value is an absolute
            // offset.
            if (iOffset != -1)
            {
                pStream.Seek(iOffset, SeekOrigin.Begin);
            }

            cFFWPImageDataBlob pRes = this;           //this

            pRes.iFileOffsetOfDataBlob = (int)pStream.Position;

            pRes.strPreamble = cLibFFWP_GlobalFunc.Read4ByteString(pStream);

            pRes.pSignature = cFFWPSignature.ExtractSignatureFromStream(pStream);

            pRes.iLenOfDataBlob = cLibFFWP_GlobalFunc.Read32BitUnsigned(pStream);
            pRes.iLenOfData = cLibFFWP_GlobalFunc.Read32BitUnsigned(pStream);

            pRes.strName = cLibFFWP_GlobalFunc.Read4ByteString(pStream);

            pRes.pData = null;

            // Whatever the blob length holds beyond the payload counts as header. A blob length of
            // 0x120 with 0x100 data bytes gives a 0x20-byte header.
            pRes.iLenOfDataHeader = pRes.iLenOfDataBlob - pRes.iLenOfData;
        }
    }
}

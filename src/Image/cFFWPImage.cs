/*
 * Parses an image's header and then the headers of its data blobs. bRawData is not filled here;
 * the container copies the raw image into it afterwards.
 */
using libFFWP.FFWP_Types;
using libFFWP.Image.Compatibility;
using libFFWP.Image.DataBlobs;
using libFFWP.Image.UpdateProcedure;
using libFFWP.helpers;
using System.Collections.Generic;
using System.IO;

namespace libFFWP.Image
{
	public class cFFWPImage
	{
        public cFFWPImageMeta		pImageMeta;
        public byte[]				bRawData;

        public void ExtractImageMeta(Stream pStream, int iOffset)
        {
            pImageMeta = new cFFWPImageMeta();
            pImageMeta.ParseImageMeta(pStream, iOffset);

            pStream.Seek(pImageMeta.iImageOffset+pImageMeta.iImageHeaderTotalLength, SeekOrigin.Begin);

            // Blobs begin iImageHeaderTotalLength bytes after the image start, so an image at
            // 0x200 with a 0x80 header has its first blob at 0x280.
            uint iNextDataBlobOffset = pImageMeta.iImageOffset + pImageMeta.iImageHeaderTotalLength;

            pImageMeta.pDataBlobs = new List<cFFWPImageDataBlob>();

            // Blobs are read while the next offset lies more than 8 bytes before the image end.
            // With the end at 0x1200, that means offsets below 0x11F8.
            while (iNextDataBlobOffset < (pImageMeta.iImageOffset + pImageMeta.iImageTotalLength) - 8)
            {
                cFFWPImageDataBlob pDataBlob = new cFFWPImageDataBlob();
                pDataBlob.ExtractImageBlob(pStream, (int)iNextDataBlobOffset);
                pImageMeta.pDataBlobs.Add(pDataBlob);

                // A zero length would loop forever on the same offset, and a length that wraps the
                // uint sum would move backwards, so both throw.
                if (pDataBlob.iLenOfDataBlob == 0 || iNextDataBlobOffset + pDataBlob.iLenOfDataBlob < iNextDataBlobOffset)
                    throw new InvalidDataException("invalid data blob length: " + pDataBlob.iLenOfDataBlob);

                iNextDataBlobOffset += pDataBlob.iLenOfDataBlob;
            }            
        }
    }
}

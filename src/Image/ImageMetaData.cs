/*
 * Parses one image header at a given offset. The fixed fields come first, then type-length-value
 * entries up to the end of the common header, then a compatibility list of MCHV entries. After
 * padding to a multiple of 4, a length-prefixed update-procedure block follows. ParseImageMeta
 * records the image's own offset, which cFFWPImage uses to locate the data blobs. It also computes
 * where the next image starts, which the container uses to step from image to image. ConsolePrint
 * only reads these results and expects a parsed instance.
 */
using libFFWP.FFWP_Types;
using libFFWP.Image.Compatibility;
using libFFWP.Image.DataBlobs;
using libFFWP.Image.UpdateProcedure;
using libFFWP.helpers;
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;

namespace libFFWP.Image
{
	/* Reqirements of FFWP2
	 * consists tags(with value and length) incl image length
	 * has a compatibility list for modulecodes and swcompatibility versions and hwrev
	 */
	public class cFFWPImageMeta
	{
        public string				    strPreamble = "";

        public cFFWPSignature			pSignature;

        /// <summary>
        /// Byte count of the whole image, header and blobs included, measured from its first byte.
        /// </summary>
        public uint						iImageTotalLength;
        /// <summary>
        /// Offset from the image start at which the first data blob begins.
        /// </summary>
        public uint						iImageHeaderTotalLength;
        /// <summary>
        /// Offset from the image start where the TLV entries end and the compatibility list begins.
        /// </summary>
        public uint						iCommonHeaderLength;
        /// <summary>
        /// Read from a 16-bit field. Blob parsing in cFFWPImage stops by offsets, not by this
        /// count.
        /// </summary>
        public uint						iNumberOfDataBlobs;
        public uint						iUpdateProcedure;
        public uint                     iSoftwareVersion;

        public string					strDescription = "";
        public string					strHistory = "";

        public List<cTLV_Value>			pTLV_Values = new List<cTLV_Value>();

        public cFFWPImageCompatibilityList	pCompatibilityList;
        public FFWPUpdateProcedureMetaBase	pUpdateProcedureMeta;

        public List<cFFWPImageDataBlob>     pDataBlobs;
        /// <summary>
        /// Absolute offset just past this image, set by ParseImageMeta.
        /// </summary>
        public uint                         iNextImageOffset;
        /// <summary>
        /// Absolute offset of the image's first byte.
        /// </summary>
        public uint                         iImageOffset;

        /// <summary>
        /// Returns the first entry whose type matches exactly, or null when none does.
        /// </summary>
        public cTLV_Value GetTLVValue(string strType)
        {
            foreach (var pValue in this.pTLV_Values)
            {
                if (pValue.strType == strType)
                    return pValue;
            }

            return null;
        }
        /// <summary>
        /// Must follow ParseImageMeta. The compatibility list is dereferenced without a null check,
        /// while a missing blob list only changes the output.
        /// </summary>
        public void ConsolePrint()
        {
            Console.WriteLine(" Preamble                : {0}", strPreamble);

            Console.WriteLine(" iImageTotalLength       : {0}", iImageTotalLength);
            Console.WriteLine(" iImageHeaderTotalLength : {0}", iImageHeaderTotalLength);
            Console.WriteLine(" iCommonHeaderLength     : {0}", iCommonHeaderLength);
            Console.WriteLine(" iNumberOfDataBlobs      : {0}", iNumberOfDataBlobs);
            Console.WriteLine(" iUpdateProcedure        : {0}", iUpdateProcedure);

            Console.WriteLine("  strDescription         : {0}", strDescription);
            Console.WriteLine("  strHistory             : {0}", strHistory);

            Console.WriteLine(" iSoftwareVersion        : {0}", iSoftwareVersion);

            if (this.pTLV_Values != null)
            {
                foreach (var pData in this.pTLV_Values)
                {
                    Console.WriteLine("  TLV                : {0} len: {1}", pData.strType, pData.iLen);
                }
            }

            Console.WriteLine(" ");
            Console.WriteLine("  Compatibility List len : {0}", this.pCompatibilityList.iLengthOfCompatibilityList);
            foreach (var pEntry in this.pCompatibilityList.pCompatibilityList)
            {
                pEntry.ConsolePrint();
            }
                Console.WriteLine(" ");
            if (this.pDataBlobs != null)
            {
                foreach (var pData in this.pDataBlobs)
                {
                    pData.ConsolePrint();
                }
            }
            else
            {
                Console.WriteLine(" No Data Blobs found in Image ");
            }
        }
        /// <summary>
        /// Pass -1 to parse from the current position; any other value is an absolute offset that
        /// is seeked to first.
        /// </summary>
        public void ParseImageMeta(Stream pStream, int iOffset)
        {
            cFFWPImageMeta pRes = this;           //this class

            if(iOffset != -1)
            {
                pRes.iImageOffset = (uint)iOffset;
                pStream.Seek(iOffset, SeekOrigin.Begin);
            }
            else
            {
                pRes.iImageOffset = (uint)pStream.Position;
            }

            pRes.strPreamble = cLibFFWP_GlobalFunc.Read4ByteString(pStream);
            pRes.pSignature = cFFWPSignature.ExtractSignatureFromStream(pStream, 1);

            pRes.iImageTotalLength = cLibFFWP_GlobalFunc.Read32BitUnsigned(pStream);
            pRes.iImageHeaderTotalLength = cLibFFWP_GlobalFunc.Read32BitUnsigned(pStream);

            pRes.iCommonHeaderLength = cLibFFWP_GlobalFunc.Read32BitUnsigned(pStream);
            
            // These two fields take 2 bytes each in the stream and are widened to uint.
            pRes.iNumberOfDataBlobs = cLibFFWP_GlobalFunc.Read16BitUnsigned(pStream);
            pRes.iUpdateProcedure = cLibFFWP_GlobalFunc.Read16BitUnsigned(pStream);

            pRes.iSoftwareVersion = cLibFFWP_GlobalFunc.Read32BitUnsigned(pStream);

            pRes.strDescription = cLibFFWP_GlobalFunc.ReadLengthStringField(pStream);
            pRes.strHistory = cLibFFWP_GlobalFunc.ReadLengthStringField(pStream);

            // Computed in uint arithmetic: an image at 0x200 with total length 0x1000 gives
            // 0x1200. A sum that wraps produces a smaller value, which the container's check
            // rejects.
            pRes.iNextImageOffset = pRes.iImageOffset + pRes.iImageTotalLength;

            ulong StartPositionCommonHeader = pRes.iImageOffset + pRes.iCommonHeaderLength;

            // Same rule as in the container header: another entry is read while more than 4 bytes
            // remain before the end of the common header.
            while (pStream.Position + 4 < (long)StartPositionCommonHeader)
            {
                cTLV_Value pTLV_Value = new cTLV_Value();

                pTLV_Value.strType = cLibFFWP_GlobalFunc.Read4ByteString(pStream);
                pTLV_Value.iLen = cLibFFWP_GlobalFunc.Read32BitUnsigned(pStream);

                pTLV_Value.pData = cLibFFWP_GlobalFunc.ReadNBytes(pStream, (int)pTLV_Value.iLen);

                pRes.pTLV_Values.Add(pTLV_Value);
            }

            // Jumps to the exact start of the compatibility list, so any bytes the TLV loop left
            // unread before it are skipped.
            pStream.Seek((long)pRes.iImageOffset + pRes.iCommonHeaderLength, SeekOrigin.Begin);

            pRes.pCompatibilityList = new cFFWPImageCompatibilityList();
            pRes.pCompatibilityList.iCompatibilityFormatIdentifier = cLibFFWP_GlobalFunc.Read16BitUnsigned(pStream);
            pRes.pCompatibilityList.iLengthOfCompatibilityList = cLibFFWP_GlobalFunc.Read16BitUnsigned(pStream);
            pRes.pCompatibilityList.iByteLengthOfCompatibilityList = cLibFFWP_GlobalFunc.Read32BitUnsigned(pStream);

            // Only format 1 is understood; any other value throws a plain Exception before any
            // entry is read.
            if (pRes.pCompatibilityList.iCompatibilityFormatIdentifier != 1)
                throw new Exception("unknown format identifier of the compatibility list: " + pRes.pCompatibilityList.iCompatibilityFormatIdentifier);

            List<IFFWPImageCompatibilityListEntry> pNewCompatibilityList = new List<IFFWPImageCompatibilityListEntry>();

            // The loop runs by entry count, and each entry's own length field decides how many
            // bytes it consumes.
            for(int x=0; x<pRes.pCompatibilityList.iLengthOfCompatibilityList; x++)
            {
                cFFWPImageCompatibilityListEntryMCHV pCompatibilityListEntry = new cFFWPImageCompatibilityListEntryMCHV();

                pCompatibilityListEntry.iEntryLength = cLibFFWP_GlobalFunc.Read16BitUnsigned(pStream);
                pCompatibilityListEntry.cModuleCode = cLibFFWP_GlobalFunc.Read32BitUnsigned(pStream);
                pCompatibilityListEntry.cHWRev = cLibFFWP_GlobalFunc.Read16BitUnsigned(pStream);
                pCompatibilityListEntry.cSoftwareCompatVersion = cLibFFWP_GlobalFunc.Read16BitUnsigned(pStream);

                // An entry length of 26 leaves a 16-byte string. A length below 10 gives a
                // negative count, which ReadNByteString rejects with InvalidDataException.
                pCompatibilityListEntry.strDetailledCompatString = cLibFFWP_GlobalFunc.ReadNByteString(pStream, pCompatibilityListEntry.iEntryLength - 10); //10 is the constant part! //10 bytes header for MCHV type

                pCompatibilityListEntry.iEntryNr = x;

                pNewCompatibilityList.Add(pCompatibilityListEntry);
            }

            pRes.pCompatibilityList.pCompatibilityList = pNewCompatibilityList;

            // Pads up to the next multiple of 4: position 13 moves to 16, position 16 stays.
            pStream.Seek((pStream.Position + 3) / 4 * 4, SeekOrigin.Begin);

            // The padding step above rounds the absolute stream position, not a position relative
            // to the image start. The block is always stored in the empty subclass, whatever
            // iUpdateProcedure holds, and is read as a 32-bit length followed by that many bytes.
            pRes.pUpdateProcedureMeta = new cFFWP_UpdateProcedureMetaEmpty();

            pRes.pUpdateProcedureMeta.iLen = cLibFFWP_GlobalFunc.Read32BitUnsigned(pStream);
            pRes.pUpdateProcedureMeta.pData = cLibFFWP_GlobalFunc.ReadNBytes(pStream, (int)pRes.pUpdateProcedureMeta.iLen);

            return;
        }
	}
}
namespace libFFWP.Image.UpdateProcedure
{
    internal class cFFWP_UpdateProcedureMetaEmpty : FFWPUpdateProcedureMetaBase
    {

    }
    /// <summary>
    /// Base for update-procedure data: a byte count and the raw bytes.
    /// </summary>
    public abstract class FFWPUpdateProcedureMetaBase
    {
        public uint iLen;
        public byte[] pData;
    }
}

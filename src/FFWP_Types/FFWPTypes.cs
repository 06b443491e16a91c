/*
 * Defines the two length-prefixed blocks found in container, image and blob headers, plus the
 * record for a type-length-value entry. Hash and signature blocks share one layout: a 16-bit total
 * length that includes the 4-byte header, a 16-bit algorithm code and an ASCII payload.
 */
using libFFWP.helpers;
using System;
using System.IO;
using System.Text;

namespace libFFWP.FFWP_Types
{
    /// <summary>
    /// Length-prefixed hash block; the payload is stored as ASCII text, like the signature's.
    /// </summary>
    public class cFFWPHash
    {
        public int	iLength;
        public eAlgorithm	eiAlgorithm;
        public string	strKey;

        public enum eAlgorithm
        {
            SA_ECC = 1
        }

        /// <summary>
        /// A length field of 36 yields a 32-byte payload and a length of 4 yields an empty string.
        /// Anything below 4 gives a negative count, which ReadNBytes rejects.
        /// </summary>
        public static cFFWPHash	ExtractHashFromStream(Stream pData, int iOffset = -1)
        {
            cFFWPHash pRes = new cFFWPHash();

            pRes.iLength = cLibFFWP_GlobalFunc.Read16BitUnsigned(pData);

            pRes.eiAlgorithm = (eAlgorithm)cLibFFWP_GlobalFunc.Read16BitUnsigned(pData);

            byte[] bBuffer = cLibFFWP_GlobalFunc.ReadNBytes(pData, pRes.iLength - 4);
            pRes.strKey = Encoding.ASCII.GetString(bBuffer);

            return pRes;
        }
    }

    public class cFFWPSignature
    {
        public enum eAlgorithm
        {
            SA_ECC = 1
        }

        public int iLength;
        public eAlgorithm eiAlgorithm;
        public string strKey;

        public static cFFWPSignature     ExtractSignatureFromStream(Stream pData, int iOffset = -1)
        {
            cFFWPSignature pRes = new cFFWPSignature();

            pRes.iLength = cLibFFWP_GlobalFunc.Read16BitUnsigned(pData);

            pRes.eiAlgorithm = (eAlgorithm)cLibFFWP_GlobalFunc.Read16BitUnsigned(pData);

            byte[] bBuffer = cLibFFWP_GlobalFunc.ReadNBytes(pData, pRes.iLength - 4);
            pRes.strKey = Encoding.ASCII.GetString(bBuffer);

            return pRes;
        }

        /// <summary>
        /// Shows only the algorithm and never the key; an algorithm code with no enum member prints
        /// as its number.
        /// </summary>
        public override string ToString()
        {
            return "eAlgorithm: " + this.eiAlgorithm;
        }
    }

    /// <summary>
    /// The type is a 4-character tag and iLen is the byte count of pData, as read by the TLV loops.
    /// </summary>
    public class cTLV_Value
    {
        public string strType;
        public uint iLen;
        public byte[] pData;
    }
}

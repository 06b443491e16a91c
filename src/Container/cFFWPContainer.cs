/*
 * Loads a container from a file or a seekable stream into a header object and a list of images,
 * and prints the decoded header. ParseFFWPFromStream reads the header from position 0 and uses its
 * total header length as the offset of the first image. For each announced image, it has
 * cFFWPImage parse the image header and blob headers, then seeks back and keeps the whole image as
 * raw bytes. The end offset reported by each image header becomes the start of the next image, so
 * images must lie back to back. The nested CRC32 class computes its checksum on its own and shares
 * no state with the parser.
 */
using libFFWP.FFWP_Types;
using libFFWP.Image;
using libFFWP.helpers;
using System;
using System.Collections.Generic;
using System.IO;

namespace libFFWP.Container
{
    public class cFFWPContainer
    {

        /// <summary>
        /// Table-driven CRC-32 in the reflected form with polynomial 0xEDB88320. After construction
        /// the table is only read, so one instance can hash any number of inputs.
        /// </summary>
        public class CRC32
        {
            private readonly uint[] ChecksumTable;
            private readonly uint Polynomial = 0xEDB88320;

            /// <summary>
            /// Builds the 256-entry table. For each byte value, eight shift steps run, and each
            /// step XORs in the polynomial when the low bit is set. For example, entry 1 ends as
            /// 0x77073096.
            /// </summary>
            public CRC32()
            {
                this.ChecksumTable = new uint[0x100];

                for (uint index = 0; index < 0x100; ++index)
                {
                    uint item = index;
                    for (int bit = 0; bit < 8; ++bit)
                        item = ((item & 1) != 0) ? (Polynomial ^ (item >> 1)) : (item >> 1);

                    this.ChecksumTable[index] = item;
                }
            }

            /// <summary>
            /// Reads from the stream's current position to its end. The value starts as all ones,
            /// folds each byte in through the table and is inverted at the end, so the ASCII bytes
            /// "123456789" give 0xCBF43926. BitConverter yields bytes in machine order, and the
            /// reverse then puts them most significant first on a little-endian machine.
            /// </summary>
            public byte[] ComputeHash(Stream stream)
            {
                uint crc = 0xffffffff;
                int current;

                while ((current = stream.ReadByte()) != -1)
                    unchecked
                    {
                        crc = (this.ChecksumTable[(crc & 0xff) ^ (byte)current]) ^ (crc >> 8);
                    }

                byte[] hash = BitConverter.GetBytes(~crc);
                Array.Reverse(hash);
                return hash;
            }

            /// <summary>
            /// Wraps the array in a MemoryStream so both overloads share one loop and produce the
            /// same bytes.
            /// </summary>
            public byte[] ComputeHash(byte[] data)
            {
                using (var stream = new MemoryStream(data))
                    return this.ComputeHash(stream);
            }
        }

        /// <summary>
        /// Null until ParseFFWPFromStream assigns it.
        /// </summary>
        public  cFFWPContainerMeta      pContainerMeta;
        public List<cFFWPImage>        pImages;

        /// <summary>
        /// Factory that creates an empty container and parses the named file into it; any parse
        /// exception reaches the caller.
        /// </summary>
        public static cFFWPContainer GenerateFFWPFromFile (string strFileName)
        {
            cFFWPContainer pRes = new cFFWPContainer();
            pRes.ParseFFWPFromFile(strFileName);

            return pRes;
        }

        /// <summary>
        /// Opens for reading; the stream is closed even if parsing throws.
        /// </summary>
        public void ParseFFWPFromFile (string strFileName)
        {
            if (File.Exists(strFileName))
            {
                Stream pStream = File.OpenRead(strFileName);

                try
                {
                    this.ParseFFWPFromStream(pStream);
                }
                finally
                {
                    pStream.Close();
                }

                return;
            }

            throw new FileNotFoundException();
        }
        public static cFFWPContainer   GenerateFFWPFromStream(Stream pStream)
        {
            cFFWPContainer pRes = new cFFWPContainer();
            pRes.ParseFFWPFromStream(pStream);

            return pRes;
        }
        /// <summary>
        /// Needs a readable and seekable stream, because parsing seeks to absolute offsets and the
        /// length checks use Length and Position. Each call replaces the header and rebuilds
        /// pImages from an empty list.
        /// </summary>
        public void ParseFFWPFromStream(Stream pStream)
        {
            pStream.Seek(0, SeekOrigin.Begin);

            cFFWPContainerMeta pMeta = cFFWPContainerMeta.ParseContainerMeta(pStream, -1);

            this.pContainerMeta = pMeta;

            // The first image starts right after the header; a header length of 0x200 puts image 0
            // at offset 0x200.
            uint uiNextImageStart = pMeta.GetFirstImageOffset();

            this.pImages = new List<cFFWPImage>();

            for (int i = 0; i < pMeta.iImagesCount; i++)
            {
                cFFWPImage pNewImage = new cFFWPImage();

                // Parses the image header and the headers of its data blobs. This leaves the
                // stream somewhere inside the image, which is why the next step seeks back to the
                // image start before the raw copy.
                pNewImage.ExtractImageMeta(pStream, (int)uiNextImageStart);

                pStream.Seek(uiNextImageStart, SeekOrigin.Begin);

                // Copies the whole image, header included, so SaveFFWP can write it back
                // unchanged. A length past the end of the stream, or one that turns negative after
                // the int cast, throws InvalidDataException here.
                pNewImage.bRawData = cLibFFWP_GlobalFunc.ReadNBytes(pStream, (int)pNewImage.pImageMeta.iImageTotalLength);

                // Guards progress through the stream. The next offset is start plus total length
                // in uint arithmetic, so a zero length gives an equal offset and a sum that wraps
                // gives a smaller one; either would reread or go backwards, so both throw. For
                // example, start 0x200 with length 0x1000 gives 0x1200 and passes.
                if (pNewImage.pImageMeta.iNextImageOffset <= uiNextImageStart)
                    throw new InvalidDataException("invalid image length: " + pNewImage.pImageMeta.iImageTotalLength);

                this.pImages.Add(pNewImage);

                uiNextImageStart = pNewImage.pImageMeta.iNextImageOffset;

            }
        }
        /// <summary>
        /// Call only after a parse, because pContainerMeta is dereferenced without a null check.
        /// The signature line shows only the algorithm, through cFFWPSignature.ToString.
        /// </summary>
        public void PrintDecodedContainerMeta()
        {
            Console.WriteLine();
            Console.WriteLine("--------------------------------------------------------------------------------------");
            Console.WriteLine(" Container Meta ");
            Console.WriteLine(" ");
            Console.WriteLine(" Preamble    : {0}", this.pContainerMeta.strPreamble);
            Console.WriteLine(" CRC32       : {0}", this.pContainerMeta.iCRC32);
            Console.WriteLine(" Hash        : {0}", this.pContainerMeta.strMD5);
            Console.WriteLine(" Signature   : {0}", this.pContainerMeta.pSignature);
            Console.WriteLine(" ContainerVersion       : {0}", this.pContainerMeta.strFFWPVersion);
            Console.WriteLine(" TotalLengthMetaField   : {0}", this.pContainerMeta.iTotalLengthContainerMeta);
            Console.WriteLine(" ContainerLength        : {0}", this.pContainerMeta.iContainerLength);

            // The release timestamp counts seconds since the Unix epoch in UTC. It is shifted into
            // the local time zone for display, so the printed value depends on the machine's zone.
            DateTime dtdate = new DateTime(1970, 01, 01, 0, 0, 0, 0, DateTimeKind.Utc);
            dtdate = dtdate.AddSeconds(this.pContainerMeta.iReleaseTimestamp).ToLocalTime();

            Console.WriteLine(" ReleaseDate            : {0}", dtdate.ToString());
            Console.WriteLine(" ImageCount             : {0}", this.pContainerMeta.iImagesCount);
            Console.WriteLine(" strDescription         : {0}", this.pContainerMeta.strDescription);
            Console.WriteLine(" strHistory             : {0}", this.pContainerMeta.strHistory);
            Console.WriteLine(" strPublisher           : {0}", this.pContainerMeta.strPublisher);

            if (this.pContainerMeta.pTLV_Values != null)
            {
                foreach (var pData in this.pContainerMeta.pTLV_Values)
                {
                    Console.WriteLine(" pTLV_Values: {0} len {1}", pData.strType, pData.iLen);

                }
            }


            if (this.pImages != null)
            {
                foreach (var pImage in this.pImages)
                {
                    Console.WriteLine(" pImage: {0}", pImage.pImageMeta.strPreamble);
                    pImage.pImageMeta.ConsolePrint();
                }
            }

        }
    }
}

/*
 * Decodes a fixed sample package both from a file and from a memory stream, and checks every
 * header field, image entry and data blob against known values. It then checks the printed report,
 * tag lookup, the CRC-32 helper, reading one blob directly at its offset, and rejection of
 * missing, truncated or damaged input. The damage tests first decode the intact sample to find
 * field offsets, then corrupt a fresh copy of its bytes. The sample is opened by a relative path,
 * so it must sit in the tests' working directory.
 */
using libFFWP.Container;
using libFFWP.Image;
using libFFWP.Image.Compatibility;
using libFFWP.Image.DataBlobs;
using System;
using System.IO;
using System.Linq;
using Xunit;

namespace libFFWP.Tests
{
    public class cFFWPContainerTests
    {
        private const string strSample = "sample.ffwp";

        private static byte[] ReadSample()
        {
            return File.ReadAllBytes(strSample);
        }

        /// <summary>
        /// Wraps the bytes in a MemoryStream so the stream decoder is tested on its own, apart from
        /// the file reader.
        /// </summary>
        private static cFFWPContainer Decode(byte[] bData)
        {
            return cFFWPContainer.GenerateFFWPFromStream(new MemoryStream(bData));
        }

        /// <summary>
        /// Shared by the file and stream tests, so both decoders are held to identical
        /// expectations.
        /// </summary>
        private static void CheckSample(cFFWPContainer pContainer)
        {
            byte[] bSample = ReadSample();
            cFFWPContainerMeta pMeta = pContainer.pContainerMeta;

            Assert.Equal("FFWP", pMeta.strPreamble);
            Assert.Equal("v1.2.3", pMeta.strFFWPVersion);
            Assert.Equal("40bd59203152d041d3d4292911193117", pMeta.strMD5);
            Assert.Equal("CONTAINER-SIG", pMeta.pSignature.strKey);
            // The container header covers bytes 0 to 163, so the first image starts at offset 164.
            Assert.Equal(164u, pMeta.iTotalLengthContainerMeta);
            Assert.Equal((uint)bSample.Length, pMeta.iContainerLength);
            Assert.Equal(2u, pMeta.iImagesCount);
            Assert.Equal("Sample FFWP package", pMeta.strDescription);
            Assert.Equal("1.2.3: first release", pMeta.strHistory);
            Assert.Equal("libFFWP example", pMeta.strPublisher);
            Assert.Equal(new byte[] { 0x11, 0x22, 0x33, 0x44 }, Assert.Single(pMeta.pTLV_Values).pData);

            Assert.Equal(2, pContainer.pImages.Count);
            cFFWPImageMeta pFirst = pContainer.pImages[0].pImageMeta;
            cFFWPImageMeta pSecond = pContainer.pImages[1].pImageMeta;

            // Image totals add up from their parts: 136 header bytes plus blobs of 44 and 36 bytes
            // gives 216.
            Assert.Equal(new uint[] { 216, 136, 80 }, new[] { pFirst.iImageTotalLength, pFirst.iImageHeaderTotalLength, pFirst.iCommonHeaderLength });
            Assert.Equal("Bootloader", pFirst.strDescription);
            Assert.Equal("first build", pFirst.strHistory);
            Assert.Equal("BOOT", Assert.Single(pFirst.pTLV_Values).strType);
            var pEntries = pFirst.pCompatibilityList.pCompatibilityList.Cast<cFFWPImageCompatibilityListEntryMCHV>().ToList();
            // The empty string in the second entry shows that an entry may carry no detail text.
            Assert.Equal(new[] { "rev B and later", "" }, pEntries.Select(e => e.strDetailledCompatString));
            Assert.Equal(new uint[] { 0x1001, 0x1002 }, pEntries.Select(e => e.cModuleCode));
            Assert.Equal(new byte[] { 0x10, 0x20, 0x30, 0x40, 0x50, 0x60 }, pFirst.pUpdateProcedureMeta.pData);
            Assert.Equal(new[] { "APP1", "CONF" }, pFirst.pDataBlobs.Select(b => b.strName));
            Assert.Equal(new uint[] { 44, 36 }, pFirst.pDataBlobs.Select(b => b.iLenOfDataBlob));

            // Second image: 132 header bytes plus one 52-byte blob gives 184, and 164 + 216 + 184
            // = 564, the file length printed below.
            Assert.Equal(new uint[] { 184, 132, 84 }, new[] { pSecond.iImageTotalLength, pSecond.iImageHeaderTotalLength, pSecond.iCommonHeaderLength });
            Assert.Equal("Application", pSecond.strDescription);
            Assert.Equal("second build", pSecond.strHistory);
            Assert.Equal("APPL", Assert.Single(pSecond.pTLV_Values).strType);
            Assert.Equal(new[] { "any region", "" }, pSecond.pCompatibilityList.pCompatibilityList.Cast<cFFWPImageCompatibilityListEntryMCHV>().Select(e => e.strDetailledCompatString));
            Assert.Equal(new byte[] { 1, 2, 3 }, pSecond.pUpdateProcedureMeta.pData);
            Assert.Equal(52u, Assert.Single(pSecond.pDataBlobs).iLenOfDataBlob);
            Assert.Equal("MAIN", pSecond.pDataBlobs[0].strName);

            // Raw image data includes the image header: image 0 is bytes 164 to 379, and image 1
            // runs from 380 to the end of the file.
            Assert.Equal(bSample.Skip(164).Take(216), pContainer.pImages[0].bRawData);
            Assert.Equal(bSample.Skip(380), pContainer.pImages[1].bRawData);
        }

        [Fact]
        public void GenerateFFWPFromFile_DecodesTheSample()
        {
            CheckSample(cFFWPContainer.GenerateFFWPFromFile(strSample));
        }

        [Fact]
        public void GenerateFFWPFromStream_DecodesTheSample()
        {
            CheckSample(Decode(ReadSample()));
        }

        [Fact]
        public void PrintDecodedContainerMeta_PrintsHeaderAndImages()
        {
            cFFWPContainer pContainer = cFFWPContainer.GenerateFFWPFromFile(strSample);
            StringWriter pWriter = new StringWriter();
            TextWriter pOut = Console.Out;

            // Console output is captured here, and restoring the original writer in finally keeps
            // a failing print from leaving Console redirected for later tests.
            Console.SetOut(pWriter);
            try
            {
                pContainer.PrintDecodedContainerMeta();
            }
            finally
            {
                Console.SetOut(pOut);
            }

            string strText = pWriter.ToString();
            Assert.Contains(" Hash        : 40bd59203152d041d3d4292911193117", strText);
            Assert.Contains("ContainerVersion       : v1.2.3", strText);
            Assert.Contains("TotalLengthMetaField   : 164", strText);
            Assert.Contains("ContainerLength        : 564", strText);
            // Module codes are printed in decimal, and 8194 is 0x2002, which is not one of the
            // first image's codes, so this line shows that the second image's list is printed too.
            Assert.Contains("cModuleCode                  : 8194", strText);
            Assert.Contains("strName                      : CONF", strText);
            Assert.Contains("strName                      : MAIN", strText);
        }

        [Fact]
        public void GetTLVValue_FindsATagOrReturnsNull()
        {
            cFFWPContainer pContainer = cFFWPContainer.GenerateFFWPFromFile(strSample);
            cFFWPImageMeta pImageMeta = pContainer.pImages[1].pImageMeta;

            // HWID is the container's only TLV entry, with four data bytes, and a tag that exists
            // only in the other scope yields null rather than an exception.
            Assert.Equal(4u, pContainer.pContainerMeta.GetTLVValue("HWID").iLen);
            Assert.Null(pContainer.pContainerMeta.GetTLVValue("BOOT"));
            Assert.Equal(new byte[] { 7, 8, 9, 10 }, pImageMeta.GetTLVValue("APPL").pData);
            Assert.Null(pImageMeta.GetTLVValue("HWID"));
        }

        [Fact]
        public void CRC32_GivesTheCheckValue()
        {
            // "123456789" is the usual CRC-32 check input, and its check value 0xCBF43926 is
            // expected here with the most significant byte first.
            byte[] bHash = new cFFWPContainer.CRC32().ComputeHash(System.Text.Encoding.ASCII.GetBytes("123456789"));

            Assert.Equal(new byte[] { 0xCB, 0xF4, 0x39, 0x26 }, bHash);
        }

        [Fact]
        public void GenerateImageBlob_ReadsTheBlobAtAnOffset()
        {
            // The offset of the first image's second blob comes from a full decode, so the direct
            // read starts at a known position.
            cFFWPImageDataBlob pExpected = cFFWPContainer.GenerateFFWPFromFile(strSample).pImages[0].pImageMeta.pDataBlobs[1];

            cFFWPImageDataBlob pBlob = cFFWPImageDataBlob.GenerateImageBlob(new MemoryStream(ReadSample()), pExpected.iFileOffsetOfDataBlob);

            Assert.Equal("CONF", pBlob.strName);
            // 8 data bytes plus a 28-byte blob header give the 36 that CheckSample expects as this
            // blob's total length.
            Assert.Equal(8u, pBlob.iLenOfData);
            Assert.Equal(28u, pBlob.iLenOfDataHeader);
            Assert.Equal("BLOB-SIG", pBlob.pSignature.strKey);
        }

        [Fact]
        public void GenerateFFWPFromFile_MissingOrTruncatedFileThrows()
        {
            string strFile = Path.GetTempFileName();
            // Keeping 550 of the 564 bytes cuts the last 14 bytes off the second image's only
            // blob.
            File.WriteAllBytes(strFile, ReadSample().Take(550).ToArray());

            try
            {
                // A path that does not exist must fail with FileNotFoundException, so it can be
                // told apart from a file that is present but too short.
                Assert.Throws<FileNotFoundException>(() => cFFWPContainer.GenerateFFWPFromFile(strFile + ".missing"));
                Assert.Throws<InvalidDataException>(() => cFFWPContainer.GenerateFFWPFromFile(strFile));
                // The repeated call checks that a second read of the same truncated file fails the
                // same way.
                Assert.Throws<InvalidDataException>(() => cFFWPContainer.GenerateFFWPFromFile(strFile));
            }
            finally
            {
                File.Delete(strFile);
            }
        }

        [Fact]
        public void GenerateFFWPFromStream_RejectsBadFields()
        {
            cFFWPImageMeta pMeta = cFFWPContainer.GenerateFFWPFromFile(strSample).pImages[0].pImageMeta;
            // This is the byte right after the first image's common header, 80 bytes past the
            // image start.
            int iFormat = (int)(pMeta.iImageOffset + pMeta.iCommonHeaderLength);
            // This is the position after the image start, a four-byte field and the image
            // signature.
            int iTotalLength = (int)pMeta.iImageOffset + 4 + pMeta.pSignature.iLength;
            int iBlobLength = pMeta.pDataBlobs[0].iFileOffsetOfDataBlob + 4 + pMeta.pDataBlobs[0].pSignature.iLength;

            byte[] bData = ReadSample();
            // Assert.Throws matches the exact type, so this unsupported value must raise Exception
            // itself and not a subclass.
            bData[iFormat] = 2;
            Assert.Throws<Exception>(() => Decode(bData));

            // Each case starts again from a fresh copy, so only one field is damaged at a time.
            bData = ReadSample();
            // Zeroing the four bytes after the first blob's signature must produce an
            // InvalidDataException whose message names the data blob.
            Array.Clear(bData, iBlobLength, 4);
            Assert.Contains("data blob", Assert.Throws<InvalidDataException>(() => Decode(bData)).Message);

            bData = ReadSample();
            // Zeroing the four bytes after the image signature must be reported as a bad image
            // length.
            Array.Clear(bData, iTotalLength, 4);
            Assert.Contains("image length", Assert.Throws<InvalidDataException>(() => Decode(bData)).Message);
        }
    }
}

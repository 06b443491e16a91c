/*
 * Opens the sample package through cLibFFWP and checks the header it exposes. It also checks that
 * saving writes an exact copy when nothing is changed. When a header field is edited before
 * saving, the saved file must decode with the edit while every image's raw bytes stay the same.
 */
using libFFWP.Container;
using System.IO;
using System.Linq;
using Xunit;

namespace libFFWP.Tests
{
    public class cLibFFWPTests
    {
        private const string strSample = "sample.ffwp";

        [Fact]
        public void Constructor_ReadsTheContainerHeader()
        {
            cFFWPContainerMeta pMeta = new cLibFFWP(strSample).pContainerMeta;

            Assert.Equal("FFWP", pMeta.strPreamble);
            Assert.Equal("v1.2.3", pMeta.strFFWPVersion);
            Assert.Equal(2u, pMeta.iImagesCount);
            Assert.Equal("libFFWP example", pMeta.strPublisher);
        }

        [Fact]
        public void SaveFFWP_WritesTheSampleBackByteForByte()
        {
            string strFile = Path.GetTempFileName();

            try
            {
                new cLibFFWP(strSample).SaveFFWP(strFile);

                // With nothing edited, saving must reproduce the source file byte for byte.
                Assert.Equal(File.ReadAllBytes(strSample), File.ReadAllBytes(strFile));
            }
            finally
            {
                File.Delete(strFile);
            }
        }

        [Fact]
        public void SaveFFWP_WritesAChangedHeader()
        {
            string strFile = Path.GetTempFileName();
            cLibFFWP pLib = new cLibFFWP(strSample);
            // The publisher is changed before saving, so the saved header differs from the sample.
            pLib.pContainerMeta.strPublisher = "another example";

            try
            {
                pLib.SaveFFWP(strFile);
                cFFWPContainer pSaved = cFFWPContainer.GenerateFFWPFromFile(strFile);
                cFFWPContainer pSample = cFFWPContainer.GenerateFFWPFromFile(strSample);

                Assert.Equal("another example", pSaved.pContainerMeta.strPublisher);
                // Comparing the images as raw bytes fails if rewriting the header shifted or
                // altered any image data.
                Assert.Equal(pSample.pImages.Select(p => p.bRawData), pSaved.pImages.Select(p => p.bRawData));
            }
            finally
            {
                File.Delete(strFile);
            }
        }
    }
}

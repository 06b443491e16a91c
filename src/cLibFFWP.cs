using libFFWP.Container;
using libFFWP.Image;
using System;

namespace libFFWP
{
    public class cLibFFWP : ILibFFWP
    {
		private cFFWPContainerMeta _pContainerMeta;
		public cFFWPContainerMeta pContainerMeta { get { return _pContainerMeta; } }
		private cFFWPContainer _pContainer;

		public cLibFFWP(string strFileName)
		{
			_pContainer = cFFWPContainer.GenerateFFWPFromFile(strFileName);
			_pContainerMeta = _pContainer.pContainerMeta;
		}

		public void SaveFFWP(string strFileName)
		{
			System.IO.Stream pStream = System.IO.File.Create(strFileName);

			byte[] bHeader = this.pContainerMeta.GenerateHeaderByteArray();

			// Write the header, then seek to the first image; the next write extends the stream,
			// so the gap reads back as zeros. The images follow one after the other.
			pStream.Write(bHeader, 0, bHeader.Length);
			pStream.Seek(this.pContainerMeta.GetFirstImageOffset(), System.IO.SeekOrigin.Begin);

			foreach (cFFWPImage pImage in _pContainer.pImages)
				pStream.Write(pImage.bRawData, 0, pImage.bRawData.Length);
			
			Console.WriteLine("len of " + pStream.Length);

			pStream.Close();
		}
		private string hex()
		{
			return "0x";
		}
    }
}

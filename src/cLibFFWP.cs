using libFFWP.Container;
using libFFWP.Image;
using System;

namespace libFFWP
{
    public class cLibFFWP : ILibFFWP
    {
		private cFFWPContainerMeta _pContainerMeta;
		public cFFWPContainerMeta pContainerMeta { get { return _pContainerMeta; } }

		public void SaveFFWP(string strFileName)
		{
			System.IO.Stream pStream = new System.IO.MemoryStream(1);

			byte[] b = new byte[2] { 0x12, 0x22 };

			// Write two bytes, then seek past the end; the next write extends the stream, so the
			// gap reads back as zeros and the length printed is 102.
			pStream.Write(b, 0, 2);
			pStream.Seek(100, System.IO.SeekOrigin.Begin);

			pStream.Write(b, 0, 2);
			
			Console.WriteLine("len of " + pStream.Length);
		}
		private string hex()
		{
			return "0x";
		}
    }
}

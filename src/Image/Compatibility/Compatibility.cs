/*
 * Declares the compatibility list read from each image header, together with its entry type.
 * ParseImageMeta fills cFFWPImageCompatibilityList and creates one MCHV entry for each announced
 * entry. Entries are printed through their shared interface.
 */
using System;
using System.Collections.Generic;

namespace libFFWP.Image.Compatibility
{		
	/* MCHV = Modulecode Change Version HW Revision
	 * list of entries containing a compatibility description string
	 * a modulecode
	 * a compatibilityversion number
	 */
		
	internal class cCompatibilityListStd
	{
		public ushort	CompatibilityFormatIdentifier { get { return this._CompatibilityFormatIdentifier; } }
		private ushort	_CompatibilityFormatIdentifier;
	
		public ushort	iLengthOfCompatibilityList { get { return this._iLengthOfCompatibilityList;  } }
		private ushort	_iLengthOfCompatibilityList;

		public ushort	iByteLengthOfCompatibilityList { get { return this._iByteLengthOfCompatibilityList; } }
		private ushort	_iByteLengthOfCompatibilityList;

		public List<IFFWPImageCompatibilityListEntry> pCompatibilityList { get { return this._pCompatibilityList; } }
		private List<IFFWPImageCompatibilityListEntry>	_pCompatibilityList;

		/// <summary>
		/// This is the only constructor, it is private, and the properties have no setters, so
		/// instances and values can come only from code inside this class.
		/// </summary>
		private cCompatibilityListStd ()
		{
			this._pCompatibilityList = new List<IFFWPImageCompatibilityListEntry> ();
		}
	}
	
	public class cFFWPImageCompatibilityList
	{
		public ushort	iCompatibilityFormatIdentifier;
		public ushort	iLengthOfCompatibilityList;
		/// <summary>
		/// Kept as a 32-bit value, matching the 4 bytes ParseImageMeta reads for it.
		/// </summary>
		public uint	    iByteLengthOfCompatibilityList;
				
		public List<IFFWPImageCompatibilityListEntry>	pCompatibilityList;
	}
	
    internal interface IFFWPImageCompatibilityList
    {
        ushort iCompatibilityFormatIdentifier { get;  set; }

        ushort iLengthOfCompatibilityList { get;  set; }

        ushort iByteLengthOfCompatibilityList { get;  set; }

        List<IFFWPImageCompatibilityListEntry> pCompatibilityList { get; }       
    }
	
    public interface IFFWPImageCompatibilityListEntry
    {
        void ConsolePrint ();
    }
		
    public class cFFWPImageCompatibilityListEntryMCHV : IFFWPImageCompatibilityListEntry
    {
        /// <summary>
        /// Covers the whole entry: its own 2 bytes plus the 8 bytes of the three numeric fields.
        /// The compatibility string therefore takes iEntryLength minus 10 bytes.
        /// </summary>
        public ushort   iEntryLength;
        public uint     cModuleCode;
        public ushort   cHWRev;
        public ushort   cSoftwareCompatVersion;
        public string   strDetailledCompatString;
        /// <summary>
        /// Zero-based position of the entry within its list, set by ParseImageMeta.
        /// </summary>
        public int      iEntryNr;

        /// <summary>
        /// Prints only the three numeric fields; the string and the entry number are left out.
        /// </summary>
        public void ConsolePrint()
        {
            Console.WriteLine("  Compatibility Entry MCHV");
            Console.WriteLine("  cModuleCode                  : {0}", this.cModuleCode);
            Console.WriteLine("  cHWRev                       : {0}", this.cHWRev);
            Console.WriteLine("  cSoftwareCompatVersion       : {0}", this.cSoftwareCompatVersion);
        }
    }
}

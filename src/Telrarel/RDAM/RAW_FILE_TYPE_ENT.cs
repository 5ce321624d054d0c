namespace Telrarel.RDAM
{
    #region structure RAW_FILE_TYPE_ENT
    /// <summary>a single entry structure of table of definition of Raw file types</summary>
    internal struct RAW_FILE_TYPE_ENT
    {
	    /// <summary>raw file type</summary>
        public RawFileType RawFileType;
        /// <summary>maker name such HDMS, Waters, ABI_Sciex, or Agilent</summary>
        public string MakerName;
        /// <summary>file type description</summary>
        public string RawFileDesc;
        /// <summary>file extension</summary>
        public string Extension;
        /// <summary>extension search pattern</summary>
        public string ExtFilter;
        /// <summary>whethre the raw file consists of folder or as a single file</summary>
        public bool IsFolder;
        /// <summary>whether the raw file is dependent on MassLynx</summary>
        public bool IsEssentialMM;
        /// <summary>whether the entry is available</summary>
        public bool IsAvailable;
        /// <summary>prog name and path of converter server for the raw file (new version)</summary>
        public string ConverterServerProg;
        /// <summary>pipe name of converter server for the raw file (new version)</summary>
        public string ConverterServerPipe;
        /// <summary>whether support separate lockmass file</summary>
        public bool IsSupportSeparateFile;

        /// <summary>consturctor</summary>
        /// <param name="type">RawFileType</param>
	    /// <param name="maker">MakerName</param>
	    /// <param name="desc">RawFileDesc</param>
	    /// <param name="ext">Extension</param>
	    /// <param name="filter">ExtFilter</param>
	    /// <param name="isFolder">IsFolder</param>
        /// <param name="isEssentialMM">IsEssentialMM</param>
        /// <param name="converterServerProg">prog name and a path of server program</param>
        /// <param name="converterServerPipe">pipe name of converter server for the raw file</param>
        /// <param name="isSupportSeparateFile">IsSupportSeparateFile</param>
        internal RAW_FILE_TYPE_ENT
	        (RawFileType type, string maker, string desc, string ext, string filter, bool isFolder, bool isEssentialMM,
             string converterServerProg, string converterServerPipe, bool isSupportSeparateFile)
        {
            // The assignments copy the arguments one to one. IsAvailable is the only field not
            // taken from a parameter.
            this.RawFileType = type;
		    this.MakerName = maker;
		    this.RawFileDesc = desc;
		    this.Extension = ext;
		    this.ExtFilter = filter;
		    this.IsFolder = isFolder;
		    this.IsEssentialMM = isEssentialMM;
            // Every entry starts unavailable regardless of the arguments. Availability has to be
            // set after construction.
            this.IsAvailable = false;
            this.ConverterServerProg = converterServerProg;
            this.ConverterServerPipe = converterServerPipe;
            this.IsSupportSeparateFile = isSupportSeparateFile;
        }
    };
    #endregion
}

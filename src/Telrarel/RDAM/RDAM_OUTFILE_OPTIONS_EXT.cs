namespace Telrarel.RDAM
{
/// <summary>
/// Extention class for the Output option styles.
/// </summary>
public static class RDAM_OUTFILE_OPTIONS_EXT {

	/// <summary>
	/// Gets whether the append flag of RDAM_OUTFILE_OPTIONS is set.
	/// </summary>
	public static bool IsAppend(this RDAM_OUTFILE_OPTIONS opt) {
        // Option bits: 1 append, 2 overwrite, 4 multi-measure, 8 annotated, 16 backup destination,
        // 32 separate files.
        return ((byte)opt & 1) == 1;
	}

	/// <summary>
	/// Gets whether the overwrite flag of RDAM_OUTFILE_OPTIONS is set.
	/// </summary>
	public static bool IsOverwrite(this RDAM_OUTFILE_OPTIONS opt) {
		return ((byte)opt & 2) == 2;
	}

	/// <summary>
	/// Gets whether the multi-measure flag of RDAM_OUTFILE_OPTIONS is set.
	/// </summary>
	public static bool IsMultiMeasure(this RDAM_OUTFILE_OPTIONS opt) {
		return ((byte)opt & 4) == 4;
	}

	/// <summary>
	/// Gets whether the annotated flag of RDAM_OUTFILE_OPTIONS is set.
	/// </summary>
	public static bool IsAnnotated(this RDAM_OUTFILE_OPTIONS opt) {
		return ((byte)opt & 8) == 8;
	}

	/// <summary>
	/// Gets whether the backup-destination flag of RDAM_OUTFILE_OPTIONS is set.
	/// </summary>
	public static bool IsBackupDest(this RDAM_OUTFILE_OPTIONS opt) {
		return ((byte)opt & 16) == 16;
	}

	/// <summary>
	/// Gets whether the separate-files flag of RDAM_OUTFILE_OPTIONS is set.
	/// </summary>
	public static bool IsSeparateFiles(this RDAM_OUTFILE_OPTIONS opt) {
		return ((byte)opt & 32) == 32;
	}

}

}

using Telrarel.RDAM;

namespace Telrarel.RDAM {
/// <summary>
/// Each check masks one bit of the byte-sized flag enums, so several flags can be set together and
/// tested independently.
/// </summary>
public static class CONVERTER_STATUS_EXT {
	
	/// <summary>
	/// Returns bool value if server reported warning.
	/// </summary>
	public static bool IsWarning(this Telrarel.RDAM.CONVERTER_STATUS_SEVERITY severe) {
		// Bit 1 marks a warning; a value of 3 counts as both warning and error.
		return ((byte)severe & 1) == 1;
	}
	
	/// <summary>
	/// Returns bool value if server reported Error.
	/// </summary>
	public static bool IsError(this Telrarel.RDAM.CONVERTER_STATUS_SEVERITY severe) {
		return ((byte)severe & 2) == 2;
	}

	/// <summary>
	/// Return whether CONVERTER_STATUS_RETVAL.Status has the value of SOURCE_FILE_NOT_FOUND, that 
	/// means the source path specifies a non exsistent file path.
	/// </summary>
	public static bool IsSrcFileNotFound(this Telrarel.RDAM.CONVERTER_STATUS_VALUES statval) {
		// Status bits: 1 source missing, 2 unknown type, 4 invalid source, 8 invalid option, 16
		// same path, 32 bad destination extension, 64 destination directory missing, 128
		// destination exists.
		return ((byte)statval & 1) == 1;
	}

	/// <summary>
	/// Return whether CONVERTER_STATUS_RETVAL.Status has the value of UNKNOWN_SRC_FILE_TYPE, that 
	/// means Can't interpret the Input ext to file type CONVERTER_STATUS_RETVAL.RawType.
	/// </summary>
	public static bool IsUnknownSrcFileType(this Telrarel.RDAM.CONVERTER_STATUS_VALUES statval) {
		return ((byte)statval & 2) == 2;
	}

	/// <summary>
	/// Return whether CONVERTER_STATUS_RETVAL.Status has the value of INVALID_SRC_FILE, that 
	/// means invalid file content.
	/// </summary>
	public static bool IsInvalidSrcFile(this Telrarel.RDAM.CONVERTER_STATUS_VALUES statval) {
		return ((byte)statval & 4) == 4;
	}

	/// <summary>
	/// Return whether CONVERTER_STATUS_RETVAL.Status has the value of INVALID_OPTION, that 
	/// means specified revision option doesn't exist.
	/// </summary>
	public static bool IsInvalidOption(this Telrarel.RDAM.CONVERTER_STATUS_VALUES statval) {
		return ((byte)statval & 8) == 8;
	}

	/// <summary>
	/// Return whether CONVERTER_STATUS_RETVAL.Status has the value of SAME_SRC_DEST_PATH, that 
	/// means the source path equals the destination path.
	/// </summary>
	public static bool IsSrcDestSamePath(this Telrarel.RDAM.CONVERTER_STATUS_VALUES statval) {
		return ((byte)statval & 16) == 16;
	}

	/// <summary>
	/// Return whether CONVERTER_STATUS_RETVAL.Status has the value of INVALID_DEST_EXT, that 
	/// means incapatible/invalid extension assigned to the converted DestPath.
	/// </summary>
	public static bool IsInvalidDestExt(this CONVERTER_STATUS_VALUES statval) {
		return ((byte)statval & 32) == 32;
	}

	/// <summary>
	/// Return whether CONVERTER_STATUS_RETVAL.Status has the value of DEST_DIR_NOT_EXISTS, that 
	/// means Directory path assigned for the destination doesn't exist. 
	/// </summary>
	public static bool IsDestDirNotExists(this Telrarel.RDAM.CONVERTER_STATUS_VALUES statval) {
		return ((byte)statval & 64) == 64;
	}

	/// <summary>
	/// Return whether CONVERTER_STATUS_RETVAL.Status has the value of DEST_FILE_ALREADY_EXISTS, 
	/// that means a destination file already exists, and Overwrite option is not true.
	/// </summary>
	public static bool IsDestFileAlreadyExists(this Telrarel.RDAM.CONVERTER_STATUS_VALUES statval) {
		// Bit 128 is the top bit of a byte; the cast to byte keeps only the low eight bits of the
		// enum value.
		return ((byte)statval & 128) == 128;
	}

}
}

using Telrarel.RDAM;

namespace Telrarel.RDAM {
/// <summary>
/// The data structure for checking the status of the conversion server operation.
/// </summary>
/// <remarks>Status and Severity are flag codes, and Message is the textual attachment.</remarks>
public struct CONVERTER_STATUS_RETVAL {

	public RawFileType RawType;
	public CONVERTER_STATUS_VALUES Status;
	public CONVERTER_STATUS_SEVERITY Severity;
	public string Message;

	/// <summary>
	/// Merging two results: differing raw types collapse to Any, flags are OR-ed, and messages are
	/// joined with a newline.
	/// </summary>
	public static CONVERTER_STATUS_RETVAL operator +(CONVERTER_STATUS_RETVAL a, CONVERTER_STATUS_RETVAL b) {
		CONVERTER_STATUS_RETVAL val = new CONVERTER_STATUS_RETVAL();
			if (a.RawType != b.RawType) {
				val.RawType = RawFileType.Any;
			} else {
				val.RawType = a.RawType;
			}
			// OR keeps every failure bit from both sides; the byte cast drops any flag above bit
			// 7.
			val.Status = (Telrarel.RDAM.CONVERTER_STATUS_VALUES)((byte)a.Status | (byte)b.Status);
			val.Severity = (Telrarel.RDAM.CONVERTER_STATUS_SEVERITY)((byte)a.Severity | (byte)b.Severity);
			// A null message turns into an empty string, so a + b with two null messages gives
			// "\n".
			val.Message = a.Message + "\n" + b.Message;
		return val;
	}

}


}

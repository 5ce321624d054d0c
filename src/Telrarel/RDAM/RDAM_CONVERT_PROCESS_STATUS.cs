namespace Telrarel.RDAM
{
	/// <summary>
	/// Status of a conversion process: the file being processed and its stage
	/// </summary>
	public struct RDAM_CONVERT_PROCESS_STATUS
	{
		public string file;
		public RDAM_CONVERT_PROCESS_STAGE stage;

		public RDAM_CONVERT_PROCESS_STATUS(string file, RDAM_CONVERT_PROCESS_STAGE stage)
		{
			this.file = file;
			this.stage = stage;
		}

		public RDAM_CONVERT_PROCESS_STATUS(string file)
		{
			this.file = file;
			// With only a file given, the stage starts as NA.
			stage = RDAM_CONVERT_PROCESS_STAGE.NA;
		}
	}
}

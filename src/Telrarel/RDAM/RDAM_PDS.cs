/*
 * Reads and writes the processed-data section of an RDAM file as a chain of sub-blocks. Each
 * sub-block opens with a marker record of length 12, holding a 4-character version marker and the
 * position where the sub-block ends. Writing goes Write_Start, then one or more Write_Elem, then
 * Write_Complete, and _PDS_WriteStatus enforces that order. Each marked sub-block first writes its
 * marker with a provisional end, then seeks back to rewrite it once the data is out. Reading
 * follows those end positions from marker to marker, yielding one RDAM_PDS_RETVAL per matching
 * sub-block.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Xml.Serialization;

using Telrarel.RDAM;

namespace Telrarel.RDAM
{
	struct RDAM_PDS_VERSION_RECORD
	{
		internal RDAM_PDS_VERSION_ID id;
		internal string marker;
		internal RDAM_PDS_VERSION_RECORD(RDAM_PDS_VERSION_ID id, string marker) { this.id = id; this.marker = marker; }
	}

	static class RDAM_PDS_VERSION
	{
		internal const int LenMarker = 4;
		internal const uint _PDSmarker_totalLen = LenMarker + 8;		// marker + EOB position
		/// <summary>
		/// Marker2ID returns the first entry whose marker matches, and PDS_VERSION_INIT has an
		/// empty marker. ID2Marker throws for an id with no entry, such as PDS_VERSION_UNK.
		/// </summary>
		private static RDAM_PDS_VERSION_RECORD[] verList = new RDAM_PDS_VERSION_RECORD[]
		{
			new RDAM_PDS_VERSION_RECORD(RDAM_PDS_VERSION_ID.PDS_VERSION_INIT, ""),
			new RDAM_PDS_VERSION_RECORD(RDAM_PDS_VERSION_ID.PDS_VERSION_SMPLSEL, "SSL1"),
			new RDAM_PDS_VERSION_RECORD(RDAM_PDS_VERSION_ID.PDS_VERSION_SPOTDTCT1, "SPD1")
		};
		internal static RDAM_PDS_VERSION_ID Marker2ID(string marker)
		{
			for (int i = 0; i < verList.Length; ++i) {
				if (verList[i].marker == marker) {
					return verList[i].id;
				}
			}
			return RDAM_PDS_VERSION_ID.PDS_VERSION_UNK;
		}
		internal static string ID2Marker(RDAM_PDS_VERSION_ID id)
		{
			for (int i = 0; i < verList.Length; ++i) {
				if (verList[i].id == id) {
					return verList[i].marker;
				}
			}
			throw new System.ArgumentException("Unknown RDAM_PDS_VERSION_ID");
		}
	}

	public struct RDAM_PDS_RETVAL
	{
		public RDAM_PDS_VERSION_ID Id;
		public Object Value;
		public bool HasValue;
		internal RDAM_PDS_RETVAL(RDAM_PDS_VERSION_ID id, Object retval) { this.Id = id; this.Value = retval; this.HasValue = true; }
		/// <summary>
		/// The argument is ignored; this builds an empty result with HasValue false.
		/// </summary>
		internal RDAM_PDS_RETVAL(Object dummy) { this.Id = RDAM_PDS_VERSION_ID.PDS_VERSION_UNK; this.Value = null; this.HasValue = false; }
	}

	// intended to be internal
	public class RDAM_PDS : RDAMfileDataBlock
	{
		public enum PDS_WRITING_STATUS
		{
			PDS_WRITE_NOT_READY = 0,
			PDS_WRITE_INIT,
			PDS_WRITE_PROC,
			PDS_WRITE_COMPLETE,
		};

		private PDS_WRITING_STATUS _PDS_WriteStatus = PDS_WRITING_STATUS.PDS_WRITE_NOT_READY;
		private string _PDSmarker_markStr = null;
		private long _PDSmarker_fpos = -1;
		private long _PDSmarker_blockEnd = -1;

		internal RDAM_PDS(RDAMfileDataAccess facc, RDAMfileDataBlock prev)
			: base(0, -1, facc, prev)
		{
		}

		internal override void UpdateFposByCurrent()
		{
			base.UpdateFposByCurrent();
			// Publishes this block's position through the static fpos_PDS shared across
			// RDAMfileDataBlock.
			RDAMfileDataBlock.fpos_PDS = this.fpos;
		}

		public override void Write()
		{
			throw new System.Exception("default Write method cannot be applicable for PDS");
		}

		// ============================================= //
		// for reading
		// ============================================= //

		// default Read()
		internal IEnumerable<RDAM_PDS_RETVAL> Read()
		{
			foreach (RDAM_PDS_RETVAL ret in this.Read(RDAM_PDS_VERSION_ID.PDS_VERSION_UNK)) {
				yield return ret;
			}
		}

		/// <summary>
		/// Runs lazily: the seek and each read happen only as the caller enumerates, and they use
		/// the shared facc position. PDS_VERSION_UNK as tgtID matches every sub-block. The walk
		/// ends at end of file, on a null read, on a record of length 0, or on a length-4 record
		/// whose four bytes at image offset 4 are zero.
		/// </summary>
		internal IEnumerable<RDAM_PDS_RETVAL> Read(RDAM_PDS_VERSION_ID tgtID)
		{
			this.LocateStart();
			this.facc.ResetRead();

			for (;;) {
				if (fpos >= facc.Length) {
					yield break;
				}
				VL_Data vc = facc.Read();
				if (vc == null)
				{
					yield break;
				}
				if (vc.DatLen == 0) {
					yield break;
				}
				if (vc.DatLen == 4) {
					byte[] img = vc.Image;
					byte[] dat = new byte[] { 0, 0, 0, 0 };     // DataLength is not same as string length
					if (BitConverter.ToInt32(img, 4) == BitConverter.ToInt32(dat, 0)) {
						yield break;
					}
				}
				vc.UnpackData();
				string versionMarker;
				vc.UnpackData(RDAM_PDS_VERSION.LenMarker, out versionMarker);
				RDAM_PDS_VERSION_ID verID = RDAM_PDS_VERSION.Marker2ID(versionMarker);
				// An unrecognised marker means this same record is parsed as the summary of the
				// unmarked layout that write_PDS_initVer produces, and the walk stops there.
				if (verID == RDAM_PDS_VERSION_ID.PDS_VERSION_UNK) {
					if (_check_PDS_ID(RDAM_PDS_VERSION_ID.PDS_VERSION_INIT, tgtID)) {
						vc.UnpackData();
						yield return new RDAM_PDS_RETVAL(RDAM_PDS_VERSION_ID.PDS_VERSION_INIT, this.read_PDS_initVer(vc));
					}
					yield break;
				}
				long loc_EOB;
				vc.UnpackData(out loc_EOB);

				if (_check_PDS_ID(verID, tgtID)) {
					switch (verID) {
						case RDAM_PDS_VERSION_ID.PDS_VERSION_SPOTDTCT1:
							yield return new RDAM_PDS_RETVAL(RDAM_PDS_VERSION_ID.PDS_VERSION_SPOTDTCT1, this.read_PDS_SpotDtct1());
							break;
						case RDAM_PDS_VERSION_ID.PDS_VERSION_SMPLSEL:
							yield return new RDAM_PDS_RETVAL(RDAM_PDS_VERSION_ID.PDS_VERSION_SMPLSEL, this.read_PDS_initVer(null));
							break;
						default:
							throw new NotImplementedException();
					}
				}

				// A -1 end is the provisional value written before a sub-block is closed. It exits
				// the loop and reaches the exception below, after any value for this sub-block has
				// been yielded. Any other value resumes reading at the next marker.
				if (loc_EOB == -1)
				{
					break;
				}
				else
				{
					this.facc.Seek(loc_EOB, System.IO.SeekOrigin.Begin);
					this.facc.ResetRead();
					continue;
				}
			}
			throw new System.Exception("internal error: loc_EOB == -1");
		}

		private bool _check_PDS_ID(RDAM_PDS_VERSION_ID currID, RDAM_PDS_VERSION_ID tgtID)
		{
			if (currID == tgtID) {
				return true;
			}
			if (tgtID == RDAM_PDS_VERSION_ID.PDS_VERSION_UNK) {
				return true;
			}
			return false;
		}

		private RDAM_SpectrumProcSD read_PDS_SpotDtct1()
		{
			VL_Data vc = this.facc.Read();		// 1st summary row
			RDAM_SpectrumProcSD sdpro = new RDAM_SpectrumProcSD(vc);
			while ((vc = this.facc.Read()) != null) {
				sdpro.Add(vc);
			}
			return sdpro;
		}

		/// <summary>
		/// When vc is given it is the summary record; otherwise the next record is. The parsed
		/// summary only feeds the debug dump, and the spectra up to the first null read make up the
		/// returned scan.
		/// </summary>
		private RDAM_Scan read_PDS_initVer(VL_Data vc)
		{
			RDAM_Scan scanPDS = new RDAM_ScanProc();
			if (vc == null) {
				vc = this.facc.Read();
			}
			RDAM_DATA_RANGE summaryFromFile = new RDAM_DATA_RANGE(vc);
			if (RDAMfileDataAccess.DEBUG) {
				Console.WriteLine("Dump of summary in RDAM file:");
				summaryFromFile.Dump();
			}

			while ((vc = this.facc.Read()) != null) {
				RDAM_Spectrum spec = new RDAM_SpectrumProc(vc);
				scanPDS.Add(spec);
			}
			return scanPDS;
		}
		#region write methods

		/// <summary>
		/// Writes one sub-block. The status checks allow this only once per instance, because
		/// nothing resets _PDS_WriteStatus after COMPLETE.
		/// </summary>
		internal void Write(Object procData, RDAM_PDS_VERSION_ID verPDS)
		{
			this.Write_Start(); this.Write_Elem(procData, verPDS); this.Write_Complete();
		}

		internal void Write_Start()
		{
			if (_PDS_WriteStatus != PDS_WRITING_STATUS.PDS_WRITE_NOT_READY) {
				throw new Exception(String.Format("PDS Write status is already started: {0}", _PDS_WriteStatus));
			}
			if (RDAMfileDataAccess.DEBUG) {
				Console.WriteLine(">> Writing RDAM_PDS {0}: Pos={1}", this.GetType(), this.fpos);
			}

			this.LocateStart();
			_PDS_WriteStatus = PDS_WRITING_STATUS.PDS_WRITE_INIT;
		}

		internal void Write_Elem(Object procData, RDAM_PDS_VERSION_ID verPDS)
		{
			if ((_PDS_WriteStatus != PDS_WRITING_STATUS.PDS_WRITE_INIT) && (_PDS_WriteStatus != PDS_WRITING_STATUS.PDS_WRITE_PROC)) {
				throw new Exception(String.Format("PDS Write status is not INIT nor PROC: {0}", _PDS_WriteStatus));
			}
			// Returns to the end of the last closed sub-block so the new element follows it.
			if (_PDSmarker_blockEnd != -1) {
				facc.Seek(_PDSmarker_blockEnd, SeekOrigin.Begin);
			}
			switch (verPDS) {
				case RDAM_PDS_VERSION_ID.PDS_VERSION_INIT:
					this.write_PDS_initVer((RDAM_Scan)procData);
					break;
				case RDAM_PDS_VERSION_ID.PDS_VERSION_SMPLSEL:
					this.write_PDS_SimpleSel((RDAM_Scan)procData);
					break;
				case RDAM_PDS_VERSION_ID.PDS_VERSION_SPOTDTCT1:
					this.write_PDS_SpotDtct1((RDAM_SpectrumProcSD)procData);
					break;
				case RDAM_PDS_VERSION_ID.PDS_VERSION_UNK:
					throw new NotImplementedException("PDS_VERSION_UNK");
				default:
					throw new NotImplementedException();
			}
			_PDS_WriteStatus = PDS_WRITING_STATUS.PDS_WRITE_PROC;
		}

		internal void Write_Complete()
		{
			if (_PDS_WriteStatus != PDS_WRITING_STATUS.PDS_WRITE_PROC) {
				throw new Exception(String.Format("PDS Write status is not PROC: {0}", _PDS_WriteStatus));
			}
			this.facc.WriteEOS();				//! V. Important: for PDS, no EOD exists, for EOS is substituted.
			// actualLen spans from the block start to just past the final EOS, covering every
			// sub-block written.
			this.actualLen = facc.Position - this.Fpos;
			_PDS_WriteStatus = PDS_WRITING_STATUS.PDS_WRITE_COMPLETE;
		}


		// ============================================= //
		// for writing
		// ============================================= //

		private void write_PDS_SpotDtct1(RDAM_SpectrumProcSD pDat)
		{
			this.write_PDSmarker(RDAM_PDS_VERSION_ID.PDS_VERSION_SPOTDTCT1);
			foreach (VL_Data vc in pDat.ToVLImage()) {
				facc.Write(vc);
			}
			this.facc.WriteEOS();
			this.write_PDSmarker();
		}

		private void write_PDS_SimpleSel(RDAM_Scan procData)
		{
			this.write_PDSmarker(RDAM_PDS_VERSION_ID.PDS_VERSION_SMPLSEL);
			write_PDS_initVer(procData);
			this.write_PDSmarker();
		}

		/// <summary>
		/// Writes no marker itself. Used alone for PDS_VERSION_INIT, it gives the unmarked layout
		/// the reader falls back to; inside write_PDS_SimpleSel it forms the body between the
		/// markers.
		/// </summary>
		private void write_PDS_initVer(RDAM_Scan procData)
		{
			VL_Data img = procData.Summary.ToVLImage();
			facc.Write(img);
			foreach (RDAM_Spectrum spc in procData.Scan) {
				img = spc.ToVLImage();
				this.facc.Write(img);
			}
			this.facc.WriteEOS();
		}

		/// <summary>
		/// Opens a sub-block: remembers where the marker goes and writes it with the current
		/// _PDSmarker_blockEnd as the provisional end. That value is -1 for the first sub-block, or
		/// the previous sub-block's end after that. A second open before the close throws.
		/// </summary>
		internal void write_PDSmarker(RDAM_PDS_VERSION_ID verID)
		{
			if (_PDSmarker_fpos != -1) {
				throw new Exception("previos PDSmarker writing has not been completed");
			}
			_PDSmarker_fpos = facc.Position;
			_PDSmarker_markStr = RDAM_PDS_VERSION.ID2Marker(verID);
			_actualWrite_PDSmarker();
		}

		internal void write_PDSmarker()
		{
			if (_PDSmarker_fpos == -1) {
				throw new Exception("PDSmarker writing has not been initialized");
			}
			
			// Records the current end, rewrites the marker in place with it, then returns to the
			// end so writing continues after the sub-block.
			_PDSmarker_blockEnd = facc.Position;
			facc.Seek(_PDSmarker_fpos, System.IO.SeekOrigin.Begin);
			_actualWrite_PDSmarker();
			_PDSmarker_fpos = -1;
			facc.Seek(_PDSmarker_blockEnd, System.IO.SeekOrigin.Begin);
		}

		private void _actualWrite_PDSmarker()
		{
			// Built at the same length for both the provisional write and the rewrite.
			VL_Data vc = new VL_Data(RDAM_PDS_VERSION._PDSmarker_totalLen);
			vc.PackData(_PDSmarker_markStr, RDAM_PDS_VERSION.LenMarker);
			vc.PackData(_PDSmarker_blockEnd);
			facc.Write(vc);
		}
		#endregion
	}



}

using System;
using System.Collections.Generic;
using System.IO;

namespace Telrarel.RDAM
{
    /// <summary>
    /// File-level merge and delete of measurements, done by opening files in turn rather than
    /// holding them open together.
    /// </summary>
    public static class RDAM_FilesOperation
    {
		/// <summary>
		/// append measurments of addFile to the tgtFile
		/// </summary>
		/// <param name="omitOption">measurement number of the addFile: 0-origin</param>
		public static void AppendFile(string tgtFile, string addFile, List<int> omitOption) {
			// check if the addFile exists
			if (!File.Exists(addFile))
				throw new ArgumentException("addFile " + addFile + " does not exist", "addFile");

			// prepare the tgtfile. If the tgtFile does not exist, then create it
			if (!File.Exists(tgtFile)) {
				// A new target takes the annotated layout only when the source carries an
				// annotation, so the source image has somewhere to go.
				if (RDAM_Annotation.HasAnnotation(addFile)) {
					// make file as RDAM_MultiMeasureAnnot
					RDAMfileDataAccess.CreateMultiMesAnnotFile(tgtFile);
				} else {

					// make file as RDAM_MultiMeasure
					RDAMfileDataAccess.CreateMultiMeasurementFile(tgtFile);
				}
			} else if (!RDAMfileDataAccess.IsRDAM_MultiMeasure(tgtFile))
				throw new ArgumentException("tgtFile " + tgtFile + " is NOT a RDAM Multi Measure File", "tgtFile");

			// generate the omit measurement number list
			Dictionary<int, object> omitList = new Dictionary<int, object>();
			if (omitOption != null) {
				// Omit indices only make sense for a multi-measurement source, so other sources
				// are rejected here.
				if (!RDAMfileDataAccess.IsRDAM_MultiMeasure(addFile))
					throw new ArgumentException("addFile " + addFile 
						+ " must be a RDAM Multi Mesure file if omitOption is specified", "addFile");
				using (RDAMfileDataAccess rdAddFile = new RDAMfileDataAccess(addFile, true)) {
					foreach (int omitIdx in omitOption) {
						// Indices are 0-origin; a duplicate index makes Dictionary.Add throw
						// ArgumentException.
						if (omitIdx < 0 || omitIdx >= rdAddFile.CountMeasurements)
							throw new ArgumentException(
								string.Format("omitList entity {0} exceeds the range: Total number of measurement in addFile is {1}",
								omitIdx, rdAddFile.CountMeasurements));
						omitList.Add(omitIdx, null);
					}
				}
			}

			// determine the annotation image to use
			AnnotationImageWithName annotImg = null;
			bool doubleCheck = false;
			if (RDAM_Annotation.HasAnnotation(tgtFile)) {
				using (RDAMfileDataAccess rdTgtFile = new RDAMfileDataAccess(tgtFile, false,
					RDAM_FILE_COMPAT.RDAM_FILE_COMPAT_XA_V1, // as default
					RDAM_FILE_COMPAT.RDAM_FILE_COMPAT_MR_V1)) {
					annotImg = rdTgtFile.ReadAnnotImageWhole();
					// A target image that deserializes as a DummyAnnotation passing Check may be
					// replaced by the source image below.
					if (annotImg.Image != null) {
						try {
							XtraDataSerializer xds = new XtraDataSerializer();
							DummyAnnotation dummy = (DummyAnnotation)xds.Read(annotImg.Image,
								typeof(DummyAnnotation));
							if (dummy.Check()) {
								doubleCheck = true;
							}
						} catch {
							;
						}
					}
				}
			}

			// take the annotation of the addFile if the tgtFile has no image or only a dummy one,
			// and append the measurements
			using (RDAMfileDataAccess rdAddFile = new RDAMfileDataAccess(addFile, true)) {
				AnnotationImageWithName annotZ = null;
				if (rdAddFile.HasXmlAnnotA)
					annotZ = rdAddFile.ReadAnnotImageWhole();
				// A target with no image takes the source image, which may itself be null.
				if (null == annotImg || annotImg.Image == null)
					annotImg = annotZ;
				else if (doubleCheck && annotZ != null) {
					annotImg = annotZ;
				}

				RDAM_MeasurementAccess rdMesAcc = new RDAM_MeasurementAccess(rdAddFile);
				// A single-measurement source with nothing to omit is copied whole; otherwise the
				// loop below skips the omitted measurements.
				if (rdAddFile.CountMeasurements == 1 && omitList.Count == 0) {
					RDAM_Measurement rm = rdMesAcc.Get(0);
					// writing the single measurement into the tgtFile
					writeMeasurement(tgtFile, rm, annotImg);
				} else { // copy the measurements which are not in the omit list
					for (int i = 0; i < rdAddFile.CountMeasurements; i++) {
						if (omitOption == null || !omitList.ContainsKey(i)) {
							RDAM_Measurement rm = rdMesAcc.Get(i);
							// writing the single measurement into the tgtFile
							writeMeasurement(tgtFile, rm, annotImg);
						}
					}
				}
			}
		}

		public static void AppendFile(string tgtFile, string addFile) {
			AppendFile(tgtFile, addFile, null);
		}

		/// <summary>
		/// Reopens the target for every measurement; the write order FHS, RDS, FLS, then MMH
		/// follows the target layout.
		/// </summary>
		private static void writeMeasurement(string tgtFile, RDAM_Measurement rdMes, AnnotationImageWithName annot) {
			// open tgtFile for writing
			using (RDAMfileDataAccess rdFileTgt = new RDAMfileDataAccess(tgtFile, false,
				RDAM_FILE_COMPAT.RDAM_FILE_COMPAT_MR_V1)) {
				RDAM_MeasurementAccess rdAccMes = new RDAM_MeasurementAccess(rdFileTgt);
				// append measurement
				rdAccMes.AppendStart();
				rdAccMes.FHS.Write(rdMes);
				// RDS records are framed: start, then per function its element header followed by
				// all its raw scans, then complete.
				rdAccMes.RDS.Write_RDS_start();
				for (int fi = 0; fi < rdMes.FunctionCount; fi++) {
					RDAM_FunctionElem rdFunc = (RDAM_FunctionElem)rdMes.GetFunction(fi);
					rdAccMes.RDS.Write_RDS_funcElem(rdFunc);
					foreach (RDAM_Spectrum scan in rdFunc.RetrieveAllScans_Raw())
						rdAccMes.RDS.Write_RDS_eachRec(scan, rdFunc);
				}
				rdAccMes.RDS.Write_RDS_complete();

				rdAccMes.FLS.Write();

				rdAccMes.WriteMMH();
				// The annotation image is rewritten after each measurement, only when the target
				// supports annotations.
				if (rdFileTgt.HasXmlAnnotA) {
					rdFileTgt.WriteAnnotImageWhole(annot);
				}
			}
		}

		/// <summary>
		/// Rebuilds the file without the listed 0-origin measurements in a temporary file beside
		/// it, then replaces the original.
		/// </summary>
		public static void DeleteMeasures(string tgtFile,  List<int> delList){
			// make a tmp file
			string tmpFile = Path.Combine(Path.GetDirectoryName(tgtFile), Path.GetRandomFileName()) + ".RDAM";
			AppendFile(tmpFile, tgtFile, delList);

			// delete tgtfile
			try {
				// The original is deleted before the move, so a failing move leaves only the
				// temporary file.
				File.Delete(tgtFile);
				File.Move(tmpFile, tgtFile);
			} catch (Exception e) {
				Console.WriteLine("Error(s) occured during renaming {0} to {1}\n{2}\nin {3}\nat {4}", tmpFile, tgtFile,
					e.Message, e.Source, e.StackTrace); 
				throw e;
			}
		}
	}
}

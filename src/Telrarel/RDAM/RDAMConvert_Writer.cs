/*
 * Writes converted measurement data into RDAM (.abf) output. It produces either one file holding
 * successive measurements or, with the separate-files option, a directory with one file per
 * measurement and function. The constructor checks the destination against the Append and
 * Overwrite options and, outside separate-files mode, opens the file at once. Callers then run
 * StartWriter, StartMeasurementHeader (filling the returned header), StartMeasurementBody, then
 * for each function StartNewFunction followed by AddSpectrumData calls, and finish with
 * CompleteWriter and Dispose. In separate-files mode the header is gathered in a stand-alone
 * object, and each new function closes the previous file and opens its own.
 */
using System;
using System.IO;
using System.Collections.Generic;

using Telrarel.Common;

namespace Telrarel.RDAM
{
    public class RDAMConvert_Writer : IDisposable
    {
        /// <summary>
        /// Static, so shared by every writer; the constructor only ever sets it to true when
        /// RDAMConvert.DEBUG is set, and never clears it.
        /// </summary>
        public static bool DEBUG = false;

        #region private variables
        /// <summary>
        /// Used only in separate-files mode: StartMeasurementHeader returns this header for
        /// filling, and StartNewFunction builds each per-file header from it.
        /// </summary>
        private RDAM_MesHeader dummyRdamMesHeader = null;
        #endregion private variables

        #region properties

        public string RDAMFilePath {
            get;
            private set;
        }
        public RDAM_OUTFILE_OPTIONS OutFileOptions {
            get;
            set;
        }
        public RDAMfileDataAccess rdam {
            get;
            private set;
        }
        public RDAM_MeasurementAccess rdMesAcc {
            get;
            private set;
        }
        public RDAM_Measurement rdMes {
            get;
            private set;
        }
        /// <summary>
        /// Throws until StartMeasurementHeader has run. Separate-files mode returns the stand-alone
        /// header; otherwise it returns the current measurement's header.
        /// </summary>
        public RDAM_MesHeader rdMesHeader {
            get {
                if (RDAM_OUTFILE_OPTIONS_EXT.IsSeparateFiles(OutFileOptions)) {
                    if (dummyRdamMesHeader == null) {
                        throw new ApplicationException("RDAM Measurement Header is NOT ready");
                    }
                    return dummyRdamMesHeader;
                }
                else {
                    if (rdMes == null) {
                        throw new ApplicationException("RDAM Measurement is NOT ready");
                    }
                    return rdMes.Header;
                }
            }
        }
        public RDAM_FunctionElem rdFnc {
            get;
            private set;
        }
        /// <summary>
        /// Incremented by each StartMeasurementHeader call and used as the measurement number in
        /// separate file names; it is publicly settable, e.g. setting 4 makes the next header
        /// measurement 5.
        /// </summary>
        public int MeasurementCount {
            get;
            set;
        }
        /// <summary>
        /// Holds the last function number passed to StartNewFunction rather than a tally;
        /// StartMeasurementHeader resets it to 0.
        /// </summary>
        public int FunctionCount {
            get;
            private set;
        }
        /// <summary>
        /// Full path of the file opened by the latest StartNewFunction in separate-files mode; null
        /// until then.
        /// </summary>
        public string SeparateRDAMFileName {
            get;
            private set;
        }
        public Dictionary<string, object> OptionParameters {
            get;
            set;
        }
        #endregion properties

        /// <summary>
        /// Validates the destination for the chosen mode and either prepares a directory (separate
        /// files) or opens the single output file; conflicting existing files or directories throw
        /// ApplicationException.
        /// </summary>
        public RDAMConvert_Writer(string destPath, RDAM_OUTFILE_OPTIONS opt) {
            RDAMFilePath = destPath;
            OutFileOptions = opt;
            OptionParameters = null;
            MeasurementCount = 0;
            FunctionCount = 0;
            SeparateRDAMFileName = null;
            if (RDAMConvert.DEBUG) {
                DEBUG = true;
            }

            if (RDAM_OUTFILE_OPTIONS_EXT.IsSeparateFiles(OutFileOptions)) {
                // Clears some option bits with a fixed byte mask; the reduced value is what every
                // later option test in this class sees.
                OutFileOptions = (RDAM_OUTFILE_OPTIONS)((byte)OutFileOptions & 226);
                // A plain file at the destination blocks using it as a directory: Overwrite
                // deletes it, otherwise this throws.
                if (File.Exists(RDAMFilePath)) {
                    if (RDAM_OUTFILE_OPTIONS_EXT.IsOverwrite(OutFileOptions)) {
                        File.Delete(RDAMFilePath);
                        if (DEBUG) {
                            Console.WriteLine("RDAMConvert_Writer: DestFile Deleted by Overwrite mode");
                        }
                    }
                    else {
                        if (DEBUG) {
                            Console.WriteLine("RDAMConvert_Writer: DestFile exists: {0}", RDAMFilePath);
                        }
                        throw new ApplicationException("File " + RDAMFilePath + " already exists though Separate Files option specified");
                    }
                }
                // An existing directory is reused: Overwrite deletes only its top-level .abf
                // files, leaving other files and subdirectories; without Overwrite it throws.
                if (Directory.Exists(RDAMFilePath)) {
                    if (RDAM_OUTFILE_OPTIONS_EXT.IsOverwrite(OutFileOptions)) {
                        string[] files = Directory.GetFiles(RDAMFilePath, @"*.abf", SearchOption.TopDirectoryOnly);
                        foreach (string file in files) {
                            File.Delete(file);
                        }
                        if (DEBUG) {
                            Console.WriteLine("RDAMConvert_Writer: DestDir/*.abf Deleted by Overwrite mode");
                        }
                    }
                    else {
                        throw new ApplicationException("Directory " + RDAMFilePath + " already exists but Overwrite option is not specified");
                    }
                }
                else {
                    Directory.CreateDirectory(RDAMFilePath);
                }
                // No file is open yet; StartNewFunction opens one per function.
                this.rdam = null;
                this.rdMesAcc = null;
                this.rdMes = null;
                this.rdFnc = null;
            }
            else {
                // Stays true unless Append reuses an existing multi-measure file.
                bool needToCreateNewFile = true;
                if (File.Exists(RDAMFilePath)) {
                    if (DEBUG) {
                        Console.WriteLine("RDAMConvert_Writer: DestFile exists: {0}", RDAMFilePath);
                    }
                    if (! (RDAM_OUTFILE_OPTIONS_EXT.IsAppend(OutFileOptions) || RDAM_OUTFILE_OPTIONS_EXT.IsOverwrite(OutFileOptions))) {
                        throw new ApplicationException("File " + RDAMFilePath + " already exists but neither Append nor Overwrite option is specified");
                    }
                    // Overwrite is tested before Append, so with both set the old file is deleted
                    // and a new one is made.
                    if (RDAM_OUTFILE_OPTIONS_EXT.IsOverwrite(OutFileOptions)) {
                        File.Delete(RDAMFilePath);
                        if (DEBUG) {
                            Console.WriteLine("RDAMConvert_Writer: DestFile Deleted by Overwrite mode");
                        }
                    }
                    else {
                        // Appending requires the existing file to be multi-measure; it is then
                        // opened without being recreated.
                        if (!RDAMfileDataAccess.IsRDAM_MultiMeasure(RDAMFilePath)) {
                            throw new ApplicationException("RDAM file " + RDAMFilePath + " is NOT a MultiMes file");
                        }
                        needToCreateNewFile = false;
                    }
                }
                // A directory at the path is removed recursively under Overwrite; otherwise this
                // throws.
                if (Directory.Exists(RDAMFilePath)) {
                    if (DEBUG) {
                        Console.WriteLine("RDAMConvert_Writer: DestDir exists: {0}", RDAMFilePath);
                    }
                    if (RDAM_OUTFILE_OPTIONS_EXT.IsOverwrite(OutFileOptions)) {
                        Directory.Delete(RDAMFilePath, true);
                        if (DEBUG) {
                            Console.WriteLine("RDAMConvert_Writer: DestDir Deleted by Overwrite mode");
                        }
                    }
                    else {
                        throw new ApplicationException("Directory " + RDAMFilePath + " already exists but Overwrite option is not specified");
                    }
                }
                rdam = createOpenActualAbf(RDAMFilePath, needToCreateNewFile);
            }
        }

        /// <summary>
        /// For multi-measure output, a new file is first created by the matching static create call
        /// (annotated or plain); it is then opened with OpenOrCreate so existing content survives
        /// an append. Single-measure files are opened with FileMode.Create, which truncates. The
        /// compat pair is MultiAnnot plus the base kind (MultiMes or SingleMes) when annotated,
        /// otherwise the base kind plus Unspecified.
        /// </summary>
        private RDAMfileDataAccess createOpenActualAbf(string destPath, bool needToCreateNewFile) {
            if (RDAM_OUTFILE_OPTIONS_EXT.IsMultiMeasure(OutFileOptions)) {
                if (needToCreateNewFile) {
                    if (RDAM_OUTFILE_OPTIONS_EXT.IsAnnotated(OutFileOptions)) {
                        RDAMfileDataAccess.CreateMultiMesAnnotFile(destPath);
                    }
                    else {
                        RDAMfileDataAccess.CreateMultiMeasurementFile(destPath);
                    }
                }
            }
            return new RDAMfileDataAccess(
                    destPath,
                    RDAM_OUTFILE_OPTIONS_EXT.IsMultiMeasure(OutFileOptions) ? FileMode.OpenOrCreate : FileMode.Create,
                    RDAM_OUTFILE_OPTIONS_EXT.IsAnnotated(OutFileOptions) ? RDAM_FILE_COMPAT.MultiAnnot : (RDAM_OUTFILE_OPTIONS_EXT.IsMultiMeasure(OutFileOptions) ? RDAM_FILE_COMPAT.MultiMes : RDAM_FILE_COMPAT.SingleMes),
                    RDAM_OUTFILE_OPTIONS_EXT.IsAnnotated(OutFileOptions) ? ( RDAM_OUTFILE_OPTIONS_EXT.IsMultiMeasure(OutFileOptions) ? RDAM_FILE_COMPAT.MultiMes :  RDAM_FILE_COMPAT.SingleMes) : RDAM_FILE_COMPAT.Unspecified
                );
        }

        #region Dispose

        /// <summary>
        /// Only the currently open file is disposed; in separate-files mode earlier files were
        /// closed by StartNewFunction, and rdam is null if no function was started.
        /// </summary>
        public void Dispose() {
            if (rdam != null) {
                rdam.Dispose();
            }
        }

        #endregion Dispose

        #region actual methods

        /// <summary>
        /// Must run before StartMeasurementHeader: outside separate-files mode it creates the
        /// measurement accessor over the open file, without which StartMeasurementHeader throws. In
        /// separate-files mode it only clears per-file state.
        /// </summary>
        public void StartWriter() {
            if (RDAM_OUTFILE_OPTIONS_EXT.IsSeparateFiles(OutFileOptions)) {
                dummyRdamMesHeader = null;
                rdMesAcc = null;
                rdMes = null;
                rdFnc = null;
            }
            else {
                rdMesAcc = new RDAM_MeasurementAccess(rdam);
            }
        }

        /// <summary>
        /// Begins a measurement and returns a new header for the caller to fill before
        /// StartMeasurementBody, or in separate-files mode before StartNewFunction builds each
        /// file's header from it.
        /// </summary>
        public RDAM_MesHeader StartMeasurementHeader() {
            MeasurementCount++;
            FunctionCount = 0;
            if (RDAM_OUTFILE_OPTIONS_EXT.IsSeparateFiles(OutFileOptions)) {
                dummyRdamMesHeader = new RDAM_MesHeader(null);
                return dummyRdamMesHeader;
            }
            else {
                if (rdMesAcc == null) {
                    throw new ApplicationException("RDAM MeasurementAccess is NOT ready");
                }
                rdMes = new RDAM_Measurement();
                return rdMes.Header;
            }
        }

        /// <summary>
        /// Order matters: AppendStart, then the fixed header, then the RDS start marker that
        /// StartNewFunction's function elements follow. In separate-files mode this does nothing,
        /// since StartNewFunction does these steps for each file.
        /// </summary>
        public void StartMeasurementBody() {
            if (!RDAM_OUTFILE_OPTIONS_EXT.IsSeparateFiles(OutFileOptions)) {
                if (rdMes == null) {
                    throw new ApplicationException("RDAM Measurement is NOT ready");
                }
                rdMesAcc.AppendStart();
                rdMesAcc.FHS.Write(rdMes);
                rdMesAcc.RDS.Write_RDS_start();
            }
        }

        /// <summary>
        /// Registers a function with the current measurement and writes its element into the RDS
        /// section. In separate-files mode each call first opens a fresh file named from
        /// MeasurementCount and functionNo padded to three digits, e.g. measurement 2, function 5
        /// gives Mes002Fnc005.abf.
        /// </summary>
        public void StartNewFunction(int functionNo, RDAM_FUNC_TYPE functionType, string functionDescription) {
            FunctionCount = functionNo;
            if (RDAM_OUTFILE_OPTIONS_EXT.IsSeparateFiles(OutFileOptions)) {
                // rdFnc is not cleared by StartMeasurementHeader, so the first function of a new
                // measurement also completes and closes the last file of the previous one.
                if (rdFnc != null) {
                    CompleteWriter();
                    rdam.Close();
                }
                SeparateRDAMFileName = Path.Combine(RDAMFilePath, string.Format("Mes{0:D3}Fnc{1:D3}.abf", MeasurementCount, FunctionCount));
                rdam = createOpenActualAbf(SeparateRDAMFileName, true);
                rdMesAcc = new RDAM_MeasurementAccess(rdam);
                rdMes = new RDAM_Measurement();
                rdMes.Header = new RDAM_MesHeader(rdMes, dummyRdamMesHeader);
                rdMesAcc.FHS.Write(rdMes);
                rdMesAcc.RDS.Write_RDS_start();
            }
            rdFnc = new RDAM_FunctionElem(rdMes, functionNo, functionType, functionDescription);
            rdMes.AddFunction(rdFnc);
            rdMesAcc.RDS.Write_RDS_funcElem(rdFnc);
        }

        /// <summary>
        /// Appends one spectrum record under the function started last; StartNewFunction must come
        /// first, since rdFnc and the open RDS section come from it.
        /// </summary>
        public void AddSpectrumData(RDAM_Spectrum spectrum) {
            rdMesAcc.RDS.Write_RDS_eachRec(spectrum, rdFnc);
        }

        /// <summary>
        /// Closes the RDS section, rewrites the fixed header from rdMes now that its functions are
        /// known, and writes the FLS block. Multi-measure files then get MMH written and rollback
        /// info cleared, and annotated files get the annotation. In separate-files mode the last
        /// function's file is completed only by a caller's call here.
        /// </summary>
        public void CompleteWriter(string annotationTypeHeader, object annotation) {
            rdMesAcc.RDS.Write_RDS_complete();
            rdMesAcc.FHS.Update_FixedHeader(rdMes);
            rdMesAcc.FLS.Write();
            if (RDAM_OUTFILE_OPTIONS_EXT.IsMultiMeasure(OutFileOptions)) {
                rdMesAcc.WriteMMH();
                rdMesAcc.ClearRollbackInfo();
            }
            if (RDAM_OUTFILE_OPTIONS_EXT.IsAnnotated(OutFileOptions)) {
                rdam.WriteAnnotation(annotationTypeHeader, annotation);
            }
        }

        /// <summary>
        /// Completes with a placeholder annotation under the type header "dummyAnnotation";
        /// StartNewFunction uses this form when closing earlier files.
        /// </summary>
        public void CompleteWriter() {
            CompleteWriter("dummyAnnotation", new DummyAnnotation());
        }

        #endregion actual methods

    }
}

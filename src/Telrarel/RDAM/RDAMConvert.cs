using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Text.RegularExpressions; 
using System.Security.Principal;

using System.ComponentModel;

using Telrarel.ABFCvt;

namespace Telrarel.RDAM
{
    public class RDAMConvert
    {
        public static int ConversionRetryLimitCount = 3;
        public static bool       DEBUG = false;

        private BackgroundWorker bkgndWkr = null;
        private RDAM_CONVERT_PROCESS_STATUS cvtStatus;
        private bool hasAdministratorPrivileges;

        public RDAM_OUTFILE_OPTIONS OutOptions { get; private set; }
        public string              DestinationPath { get; private set; }

        public Dictionary<string, object> OptionParameters { get; private set; }   // option parameters
        private RawFileTypeDict dict = new RawFileTypeDict(true);

        public int RetryCount { get; private set; }

        /// <summary>
        /// True only when the current Windows identity is in the built-in Administrators role.
        /// </summary>
        public static bool HasAdministratorPrivileges()
        {
            WindowsIdentity identity = WindowsIdentity.GetCurrent();
            WindowsPrincipal principal = new WindowsPrincipal(identity);
            return principal.IsInRole(WindowsBuiltInRole.Administrator);
        }
        
        public RDAMConvert(BackgroundWorker bw, RDAM_CONVERT_PROCESS_STATUS status)
        {
            bkgndWkr = bw;
            cvtStatus = status;
            OptionParameters = new Dictionary<string, object>();
            RetryCount = 0;
            // Evaluated once, when the converter is constructed.
            hasAdministratorPrivileges = HasAdministratorPrivileges();
        }
        /// <summary>
        /// The status object gets an empty string, and no worker is set for progress reporting.
        /// </summary>
        public RDAMConvert():
            this(null, new RDAM_CONVERT_PROCESS_STATUS(""))
        {
        }
        //////////////////////////
        public CONVERTER_STATUS_RETVAL ConvertSeparateFile(string srcPath, string destPath, bool overwrite)
        {
            RDAM_OUTFILE_OPTIONS opt = RDAM_OUTFILE_OPTIONS.SeparateFiles;
            if (overwrite) {
                opt |= RDAM_OUTFILE_OPTIONS.Overwrite;
            }
            return convert(srcPath, destPath, opt);
        }
        public CONVERTER_STATUS_RETVAL ConvertOneToOne(string srcPath, string destPath, bool overwrite)
        {
            // Used for one-to-one output: a multi-measure, annotated file.
            RDAM_OUTFILE_OPTIONS opt = RDAM_OUTFILE_OPTIONS.MultiMeasure | RDAM_OUTFILE_OPTIONS.Annotated;
            if (overwrite) {
                opt |= RDAM_OUTFILE_OPTIONS.Overwrite;
            }
            return convert(srcPath, destPath, opt);
        }
        public CONVERTER_STATUS_RETVAL ConvertOnetoAppend(string srcPath, string destPath)
        {
            // AllForSingleFile is the combined flag set for appending into one file.
            RDAM_OUTFILE_OPTIONS opt = RDAM_OUTFILE_OPTIONS.AllForSingleFile;
            return convert(srcPath, destPath, opt);
        }
        public CONVERTER_STATUS_RETVAL ConvertManyToOne(string[] srcPaths, string destPath, bool overwrite)
        {
            RDAM_OUTFILE_OPTIONS opt = RDAM_OUTFILE_OPTIONS.MultiMeasure | RDAM_OUTFILE_OPTIONS.Annotated;
            if (overwrite) {
                opt |= RDAM_OUTFILE_OPTIONS.Overwrite;
            }
            return convert(srcPaths, destPath, opt);
        }
        public CONVERTER_STATUS_RETVAL ConvertManyToAppend(string[] srcPaths, string destPath)
        {
            RDAM_OUTFILE_OPTIONS opt = RDAM_OUTFILE_OPTIONS.AllForSingleFile;
            return convert(srcPaths, destPath, opt);
        }

        //////////////////////////
        // Internal methods ///
        //////////////////////////
        internal CONVERTER_STATUS_RETVAL convert(string srcPath, string destPath, RDAM_OUTFILE_OPTIONS opt)
        {
            // A single source is wrapped in a one-element array, so single and many-file calls
            // share one path.
            return convert(new string[] { srcPath }, destPath, opt);
        }

        internal CONVERTER_STATUS_RETVAL convert(string[] srcPaths, string destPath, RDAM_OUTFILE_OPTIONS opt)
        {
            // A null source array is rejected; an empty destination string is rejected like null.
            if (srcPaths == null) {
                throw new ArgumentException("srcPaths is not specified");
            }
            if (destPath == null || destPath == "") {
                throw new ArgumentException("destPath is not specified");
            }
            OutOptions = opt;
            DestinationPath = destPath;
            CONVERTER_STATUS_RETVAL total_ret = new CONVERTER_STATUS_RETVAL();
            total_ret.Severity = CONVERTER_STATUS_SEVERITY.None;
            total_ret.Status   = CONVERTER_STATUS_VALUES.Ok;
            total_ret.Message  = "";

            // Check arguments
            try {
                // Every path is validated before any conversion starts. If any source or the
                // destination fails, nothing is converted.
                total_ret = checkFilePaths(srcPaths, destPath, opt);
            }
            catch (NotSupportedException e) {  // incompatibility in the RAW version and RDAM version
                total_ret.Severity  = CONVERTER_STATUS_SEVERITY.Error;
                total_ret.Status    = total_ret.Status | CONVERTER_STATUS_VALUES.SrcNotSupported;
                if (0 < total_ret.Message.Length) {
                    total_ret.Message = total_ret.Message + "; ";
                }
                total_ret.Message   = total_ret.Message + e.Message;
                return total_ret;
            }
            catch (RDAMCheckFileException e)
            {
                // The status carried by the check exception is returned as the result.
                return e.RetVal;
            }

            catch (ApplicationException e) {
                total_ret.Severity = CONVERTER_STATUS_SEVERITY.Error;
                total_ret.Status   = total_ret.Status | CONVERTER_STATUS_VALUES.ConversionError;
                total_ret.Message  = e.Message;
                return total_ret;
            }
            // File checking was finished

            CONVERTER_STATUS_RETVAL retVal;
            foreach (string srcTypePath in srcPaths) {
                // This is a source-only check, run again here just to get the RawType that selects
                // the client.
                retVal = CheckFiles(srcTypePath, destPath, opt, false, true);
                ABFCvtClientProc client = new ABFCvtClientProc(retVal.RawType, bkgndWkr, cvtStatus);

                // set option parameters
                if (OptionParameters.ContainsKey("PercentIntensityCutoff")) {
                    // The stored value must be a boxed float or null, otherwise the cast throws
                    // InvalidCastException. The bool options below also throw if stored with
                    // another type.
                    client.PercentIntensityCutoff = (float?)OptionParameters["PercentIntensityCutoff"];
                }
                if (OptionParameters.ContainsKey("NoMergeScanMsFuncAB") && (bool)OptionParameters["NoMergeScanMsFuncAB"]) {
                    client.ABWiff_ForceToSeparateMsFunctons = true;
                }
                if (OptionParameters.ContainsKey("NoMergeScanMsFunc") && (bool)OptionParameters["NoMergeScanMsFunc"]) {
                    client.Waters_ForceToSeparateMsFunctionsExceptTargetMonitoring = true;
                }
                if (OptionParameters.ContainsKey("NoMergePosNegMsFunc") && (bool)OptionParameters["NoMergePosNegMsFunc"]) {
                    client.Waters_ForceToSeparatePosNegMsFunctions = true;
                }
                if (OptionParameters.ContainsKey("NoAssignMsLevelFromCollisionEnergy") && (bool)OptionParameters["NoAssignMsLevelFromCollisionEnergy"]) {
                    client.Waters_ForceToSuppressMsLevelAssignmentFromCollisionEnergyForMultipleTofMsFunctions = true;
                }
                if (OptionParameters.ContainsKey("ForceAssignTentativePolarity") && (bool)OptionParameters["ForceAssignTentativePolarity"]) {
                    client.Waters_ForceTentativelyAssignPolarityToDualMsFunctions = true;
                }
                if (OptionParameters.ContainsKey("SeparateFuncsInSeparateFiles") && (bool)OptionParameters["SeparateFuncsInSeparateFiles"]) {
                    client.IsOutputFileSeparateByMeasurementFunction = true;
                }
                // Separate files are used when either the option parameter or the SeparateFiles
                // flag asks for them.
                client.IsOutputFileSeparateByMeasurementFunction |= opt.IsSeparateFiles();
                client.HasMultiMeasure = opt.IsMultiMeasure();
                client.HasAnnot        = opt.IsAnnotated();
                client.TakeBackup      = opt.IsBackupDest(); 

                ABFConverterResult result;
                // Per-function output writes plain single files, so annotation, multi-measure and
                // backup are turned off whatever the flags say.
                if (client.IsOutputFileSeparateByMeasurementFunction)
                {
                    client.HasAnnot   = false;
                    client.HasMultiMeasure = false;
                    client.TakeBackup = false;
                    result = client.ConvertOneToOne(srcTypePath, destPath, opt.IsOverwrite());
                } else if (opt.IsAppend()) {
                    result = client.ConvertOneToAppend(srcTypePath, destPath);
                } else {
                    result = client.ConvertOneToOne(srcTypePath, destPath, opt.IsOverwrite());
                }
                // Severity only escalates: Error beats Warning, and a Warning is set only while
                // nothing has been set yet.
                if (result.IsError) {
                    total_ret.Severity = CONVERTER_STATUS_SEVERITY.Error;
                } else if (result.IsWarning && total_ret.Severity == 0) {
                    total_ret.Severity = CONVERTER_STATUS_SEVERITY.Waring;
                }
                if (result.Status != ABFConverterResult.STATUS.Ok) {
                    total_ret.Status = total_ret.Status | CONVERTER_STATUS_VALUES.ConversionError;
                }
                // The sources after the first are appended to the same destination.
                opt |= RDAM_OUTFILE_OPTIONS.Append;
                // Messages from each source are joined with newlines in source order.
                if (result.Message != null && result.Message != "") {
                    if (total_ret.Message != "") {
                        total_ret.Message = total_ret.Message + "\n";
                    }
                    total_ret.Message = total_ret.Message + result.Message;
                }
            }
            return total_ret;
        }
        internal CONVERTER_STATUS_RETVAL convert(string srcPath, string destFolder, string rdamExtension, RDAM_OUTFILE_OPTIONS opt)
        {
            if (srcPath == null || srcPath == "") {
                throw new ArgumentException("srcPath is not specified");
            }
            if (rdamExtension == null || rdamExtension == "") {
                // With no extension given, ".RDAM" is used; an extension without a leading dot
                // gets one added.
                rdamExtension = ".RDAM";
            } else if (rdamExtension[0] != '.') {
                rdamExtension = "." + rdamExtension;
            }
            if (destFolder == null || destFolder == "") {
                // With no folder given, output goes next to the source file.
                destFolder = System.IO.Path.GetDirectoryName(srcPath);
            }
            // For example, source "D:\d\run1.raw" with folder null and extension "rdam" gives
            // "D:\d\run1.rdam".
            string destPath = System.IO.Path.Combine(destFolder, System.IO.Path.GetFileNameWithoutExtension(srcPath)) + rdamExtension;
            return convert(srcPath, destPath, opt);
        }
        private CONVERTER_STATUS_RETVAL checkFilePaths(string srcPath, string destPath, RDAM_OUTFILE_OPTIONS outOpt)
        {
            CONVERTER_STATUS_RETVAL ret = CheckFiles(srcPath, destPath, outOpt);
            if (ret.Severity.IsError()) {
                // Any error turns into RDAMCheckFileException, which convert catches and returns
                // as the result.
                throw new RDAMCheckFileException(ret);
            }
            return ret;
        }
        private CONVERTER_STATUS_RETVAL checkFilePaths(string[] srcPaths, string destPath, RDAM_OUTFILE_OPTIONS outOpt)
        {
            // Checking destPath first, and then each of source files
            CONVERTER_STATUS_RETVAL ret_dest = CheckFiles(srcPaths[0], destPath, outOpt, true, false);
            for (int i = 0; i < srcPaths.Length; i++) {
                // Each source's errors are merged into the destination result, so the thrown
                // status lists every failure.
                CONVERTER_STATUS_RETVAL ret_src = CheckFiles(srcPaths[i], destPath, outOpt, false, true);
                if (ret_src.Severity.IsError()) {
                    ret_dest += ret_src;
                    continue;
                }
            }
            if (ret_dest.Severity.IsError()) {
                throw new RDAMCheckFileException(ret_dest);
            }
            return ret_dest;
        }

        public CONVERTER_STATUS_RETVAL CheckFiles(string srcPath, string destPath, RDAM_OUTFILE_OPTIONS outOpt)
        {
            return CheckFiles(srcPath, destPath, outOpt, false, false);
        }

        public CONVERTER_STATUS_RETVAL CheckFiles(string srcPath, string destPath, 
                RDAM_OUTFILE_OPTIONS outOpt, bool checkDestOnly, bool checkSrcOnly)
        {
            CONVERTER_STATUS_RETVAL retVal = new CONVERTER_STATUS_RETVAL();
            System.Text.StringBuilder msgbuild = new System.Text.StringBuilder();
            retVal.Status = CONVERTER_STATUS_VALUES.Ok;
            retVal.Severity = CONVERTER_STATUS_SEVERITY.None;
            retVal.RawType = RawFileType.Undef;

            // The source is checked unless the call is dest-only without also being source-only.
            // With both flags false, the source and the destination are both checked.
            if (!(checkDestOnly)||(checkSrcOnly)) { // Check srcPath
                if (!System.IO.File.Exists(srcPath) && !System.IO.Directory.Exists(srcPath)) {
                    retVal.Status = retVal.Status | CONVERTER_STATUS_VALUES.SrcNotFound;
                    retVal.Severity = CONVERTER_STATUS_SEVERITY.Error;
                    msgbuild.AppendLine("Source file not found");
                } else { // Check the type of RAW file
                    RAW_FILE_TYPE_ENT  srcTypeInfo = dict.checkType(srcPath, false);  
                    retVal.RawType = srcTypeInfo.RawFileType;
                    if (retVal.RawType == RawFileType.Unknown || retVal.RawType == RawFileType.Unsupported || retVal.RawType == RawFileType.Undef) {
                        retVal.Status = retVal.Status | CONVERTER_STATUS_VALUES.SrcInvalidType;
                        retVal.Severity = CONVERTER_STATUS_SEVERITY.Error;
                        msgbuild.AppendLine("Unknown source file type");
                    }
                    if (outOpt.IsSeparateFiles() && !(srcTypeInfo.IsSupportSeparateFile)) {
                        retVal.Status = retVal.Status | CONVERTER_STATUS_VALUES.InvalidOPtion;
                        retVal.Severity = CONVERTER_STATUS_SEVERITY.Error;
                        msgbuild.AppendLine("Source type does not support separate files");
                    }
                }
            } 
            // Check srcPath and destPath
            if (System.IO.Path.GetFullPath(srcPath).ToLower() == System.IO.Path.GetFullPath(destPath).ToLower()) {
                retVal.Status = retVal.Status | CONVERTER_STATUS_VALUES.SrcDestSame;
                retVal.Severity = CONVERTER_STATUS_SEVERITY.Error;
                msgbuild.AppendLine("Source and destination are the same path");
            }

            if (checkDestOnly || !(checkSrcOnly)) { // Check destPath
                string dstExt = System.IO.Path.GetExtension(destPath);
                // A destination with no extension whose name ends in "_ABFs" is exempt from the
                // extension check. Any other path needs an extension that is not "." and not a
                // raw-data extension.
                if (!((dstExt == "") && Regex.IsMatch(destPath, "_ABFs$"))) {
                    if (dstExt == "" || dstExt == "." || dict.IsRawExtension(dstExt)) {
                        retVal.Status = retVal.Status | CONVERTER_STATUS_VALUES.InvalidOPtion;
                        retVal.Severity = CONVERTER_STATUS_SEVERITY.Error;
                        msgbuild.AppendLine("Invalid destination file extension");
                    }
                }

                string dstDir = System.IO.Path.GetDirectoryName(destPath);
                if (!System.IO.Directory.Exists(dstDir)) {
                    retVal.Status = retVal.Status | CONVERTER_STATUS_VALUES.DstNotFound;
                    // A missing destination folder is only a warning. Severity 0 is None, so an
                    // error already set is never lowered.
                    if (retVal.Severity == 0) {
                        retVal.Severity = CONVERTER_STATUS_SEVERITY.Waring;
                    }
                }
                if (System.IO.File.Exists(destPath)) {
                    if (!outOpt.IsAppend() && !outOpt.IsOverwrite()) {
                        retVal.Status = retVal.Status | CONVERTER_STATUS_VALUES.DestExists;
                        retVal.Severity = CONVERTER_STATUS_SEVERITY.Error;
                        msgbuild.AppendLine("Destination file already exists (w/o Append/Overwrite flag)");
                    }
                }
                // Appending, or writing into an existing file without Overwrite, is only allowed
                // when that file is already multi-measurement.
                if (System.IO.File.Exists(destPath) && !(outOpt.IsOverwrite()) && !(RDAMfileDataAccess.IsRDAM_MultiMeasure(destPath))) {
                    retVal.Status = retVal.Status | CONVERTER_STATUS_VALUES.InvalidOPtion;
                    retVal.Severity = CONVERTER_STATUS_SEVERITY.Error;
                    msgbuild.AppendLine("Destination file is not multi measurement");
                }

                // The Annotated option requires MultiMeasure; Annotated alone is rejected.
                if (outOpt.IsAnnotated() && !(outOpt.IsMultiMeasure())) {
                    retVal.Status = retVal.Status | CONVERTER_STATUS_VALUES.ConversionError;
                    retVal.Severity = CONVERTER_STATUS_SEVERITY.Error;
                    msgbuild.AppendLine("Invalid Options: MultiMes not specified with Annot option");
                }

            }

            retVal.Message = msgbuild.ToString();
            return retVal;
        }

    }

    /// <summary>
    /// Carries a CONVERTER_STATUS_RETVAL so path-check failures can be returned as a status instead
    /// of rethrown.
    /// </summary>
    public class RDAMCheckFileException : Exception
    {
        public CONVERTER_STATUS_RETVAL     RetVal { get; set; }
        public RDAMCheckFileException()
        {
        }
        public RDAMCheckFileException(string message) : base(message)
        {
        }
        public RDAMCheckFileException(string message, Exception innerException) : base(message, innerException)
        {
        }
        public RDAMCheckFileException(CONVERTER_STATUS_RETVAL retVal, string message, Exception innerException): base(message, innerException)
        {
            RetVal = retVal;
        }
        public RDAMCheckFileException(CONVERTER_STATUS_RETVAL retVal, string message) : base(message)
        {
            RetVal = retVal;
        }
        public RDAMCheckFileException(CONVERTER_STATUS_RETVAL retVal)
        {
            RetVal = retVal;
        }
   }

    //////////////////////////////////////
    // Data array that can be accessed by DataContract
    // at the same way as System.Array if the array Type is supported by DataContract
    // but which cannot be stored in .NET-managed Array with mixed multi-rank and jagged array.
    //
    // In the rank-1 array, System.Array.CreateInstance(type, lth) creates
    // an array of elements with the given type, and inserts it to the data array.
    //
    // In the jagged array where 'Rank<=1' and 'dim==null', a grandchild jagged array will be stored
    // as 'XDS_MudArray' type.
    // so, information of a jagged array cannot be changed after instanciation for those arrays.
    // Subequently a deep copy should be performed if necessary. 

    [DataContract]
    /// <summary>
    /// General N-dimentional array that mixuturally supports multi-rank 
    /// and jagged arrays as [][], while still storing original elements inside;
    /// if the original array can be stored in a .NET managed Array, using {@link System.Array} is recomended.
    /// </summary>
    public class XDS_MudArray // (Mixture of Multi rank and Jagged Array)
    {
        // Rank-one array  ['length' member of a 1-dim array data in jagged structure as a[][] => length(a)]
        // Dimentional-Rank length ['Length' member of all the array data in multi-dim data as a[][,,] => Rank(a)], and Rank(jagged) ranges from 1 to Rank(multidim).
        [DataMember]
        private int rank;

        // Total length (capacity) of the array
        [DataMember]
        private int length;

        // Length of each dimention for the multi rank array
        [DataMember]
        private int[] dim;

        // Name of the array object data type
        [DataMember]
        private string type;

        // Name of the element object data type
        [DataMember]
        private string elemType; 

        // Data: the real type of the array: Actually 'XDS_MudArray' elements or object[].
        [DataMember]
        private System.Array data; // array with the real data type (cannot be Multi-dim array).

        internal static bool DEBUG = false;

        public int Rank
        {
            get {
                return rank;
            }
        }
        public int Length
        {
            get {
                return length;
            }
        }
        public string GetDataType()
        {
            return type;
        }

        ////////////////////////////////
        // Constructor
        public XDS_MudArray(Array ary)
        {
            rank = ary.Rank;
            length = ary.Length;
            type = ary.GetType().AssemblyQualifiedName;
            elemType = ary.GetType().GetElementType().AssemblyQualifiedName;

            // Check if 'data' will be constructed as real system array type  ,which element data are typed object.
            bool isDataType = Regex.IsMatch(ary.GetType().FullName, @"^[^\[\]]+\[,*\]$"); // System.Object[]

            if (rank > 1) { // multi-rank array => but Remark that Jagged array may have inside

                ///////////////////////
                // Construct 'dim' array
                dim = new int[rank];
                for (int i = 0; i < rank; i++) {
                    dim[i] = ary.GetLength(i);
                }

                int[] baseNdx = new int[rank]; // Index to calc  i-th element ptr pos on data array
                baseNdx[rank - 1] = 1; // Base index array for 'this[i]' 
                // Row-major strides, last dimension fastest. For dim {2,3,4} this gives baseNdx
                // {12,4,1}, so element [1,2,3] lands at 1*12 + 2*4 + 3 = 23 in the flat data
                // array.
                for (int i = rank - 1; i > 0; i--) { // For earier dim, the element int value is bigger
                    baseNdx[i - 1] = baseNdx[i] * dim[i];
                }

                int[] accNdx = new int[rank]; // Accumulate index memory for reference argument

                // Construct 'data' array
                if (isDataType) { // Multi rank array storable in a System.Array
                    // The flat buffer keeps the original element type so the restored array gets
                    // the same type back; length is the product of all dims.
                    data = Array.CreateInstance(Type.GetType(elemType), length);
                } else { // Mixed array --- Aplying 'XDS_MudArray'
                    data = new object[length];
                }
                // Fills data in row-major order, using the strides above and accNdx as the running
                // index.
                mudAryNdxXpndSet(ary, accNdx, 0, baseNdx);

            } else { // rank <= 1

                // Construct 'data' array
                if (isDataType) { // Rank-1 array storable in a System.Array
                    data = Array.CreateInstance(Type.GetType(elemType), length); // Make 'data' as the original type
                } else { // Mixed array --- Aplying 'XDS_MuddAray'
                    data = new object[length];
                }

                // Transfer 'ary' into 'data'
                for (int i = 0; i < length; i++) {
                    if (ary.GetValue(i) is System.Array) { // data = XDS_MudArray[]
                        System.Array tmpAry = (System.Array)ary.GetValue(i); // Extract
                        // A nested array is wrapped in its own XDS_MudArray, so data holds a mix
                        // of those wrappers and plain values. This is why data is object[] here.
                        data.SetValue(new XDS_MudArray(tmpAry), i);  // Recursive  call for daughter array
                    } else {  // String or simple object
                        this.data.SetValue(ary.GetValue(i), i);
                    }
                }
            }
        }

        // Caution: AccDim corresponds to the rank itself.
        private void mudAryNdxXpndSet(Array ary, int[] accNdx, int accDim, int[] strNdxBase)
        {
            // Walks every index of dimension accDim. accNdx is shared and overwritten in place, so
            // it is only valid at the innermost level.
            for (int i = 0; i < dim[accDim]; i++) {
                accNdx[accDim] = i;

                // At the last dimension accNdx is a full index. Shallower levels recurse one
                // dimension deeper.
                if (accDim == ary.Rank - 1) { // ==> set value       //  Rank=2, accDim=1 ,    
                    int index = 0;
                    for (int srcAccRank = 0; srcAccRank < ary.Rank; srcAccRank++) {
                        index += strNdxBase[srcAccRank] * accNdx[srcAccRank];
                    }
                    // A nested array is wrapped as in the rank-1 case.
                    object cell = ary.GetValue(accNdx);
                    data.SetValue(cell is System.Array ? new XDS_MudArray((System.Array)cell) : cell, index);

                } else { // accDim < rank - 1, go deep
                    mudAryNdxXpndSet(ary, accNdx, accDim + 1, strNdxBase);
                }
            }
        }

        // Restore serialized version of the array
        public System.Array GetValue()
        {
            System.Array ret;
            if (rank > 1) { // Multirank array which can be stored in a System.Array
                if (dim == null) {
                    throw new System.IO.InvalidDataException("int[] dim must exist for rank > 1");
                }
                // Rebuilds the rectangular shape from dim with the stored element type.
                // Type.GetType must resolve the assembly-qualified name, or CreateInstance fails
                // on null.
                ret = Array.CreateInstance(Type.GetType(elemType), dim);

                int[] strNdxBase = new int[rank]; // Index to calc  i-th element ptr pos on data array
                strNdxBase[rank - 1] = 1; // Base index array for 'this[i]' 
                // Same stride table as the constructor. Packing and unpacking must use the same
                // order for elements to return to their cells.
                for (int i = rank - 1; i > 0; i--) { // For earier dim, the element int value is bigger
                    strNdxBase[i - 1] = strNdxBase[i] * dim[i];
                }
                int[] accNdx = new int[rank]; // Accumulate index memory for reference argument
                mudAryNdxXpndGet(ret, accNdx, 0, strNdxBase);

            } else { // rank <= 1
                ret = Array.CreateInstance(Type.GetType(elemType), length);
                for (int i = 0; i < length; i++) {
                    // Wrapped sub-arrays are unwrapped recursively, so the result nests to the
                    // same depth as the input.
                    if (data.GetValue(i) is XDS_MudArray) {  // An array containing multi rank array
                        ret.SetValue(((XDS_MudArray)data.GetValue(i)).GetValue(), i);  // Recursively
                    } else {  // String or simple object
                        ret.SetValue(data.GetValue(i), i);
                    }
                }
            }
            return ret;
        }

        // Same above
        private void mudAryNdxXpndGet(Array ary, int[] accNdx, int accDim, int[] strNdxBase)
        {
            for (int i = 0; i < dim[accDim]; i++) {
                accNdx[accDim] = i;

                if (accDim == ary.Rank - 1) { // ==> set value       //  Rank=2, accDim=1 ,    
                    int index = 0;
                    for (int dstAccRank = 0; dstAccRank < ary.Rank; dstAccRank++) {
                        index += strNdxBase[dstAccRank] * accNdx[dstAccRank];
                    }
                    // Elements that were wrapped are unwrapped on the way back; plain values are
                    // copied as they are.
                    if (data.GetValue(index) is XDS_MudArray) {  // An array containing multi rank array
                        ary.SetValue(((XDS_MudArray)data.GetValue(index)).GetValue(), accNdx);     
                    } else {  // String or simple object
                        ary.SetValue(data.GetValue(index), accNdx);
                    }

                } else { // accDim < rank - 1, go deep
                    mudAryNdxXpndGet(ary, accNdx, accDim + 1, strNdxBase);
                }
            }
        }

        public static void DUMP(string name, Array ary, bool isDumpContents)
        {
            DUMP(name, ary, 0, isDumpContents);
        }
        private static void DUMP(string name, Array ary, int level, bool isDumpContents)
        {
            // Jagged array: System.Object[] Rank=1
            // Multi=rank array : System.Object[]  Rank>=1
            // data array ([] type): System.Object[] , Rank=1
            bool isDataType = Regex.IsMatch(ary.GetType().FullName, @"^[^\[\]]+\[,*\]$");
            Console.WriteLine("{1} Level={0} {1} Rank={2} Len={3}, Type={4} {5}", level, name, ary.Rank, ary.Length, ary.GetType(), isDataType ? "<last1>" : "---");

            // A rectangular array is walked index by index; any array found in a cell is dumped
            // one level deeper.
            if (ary.Rank > 1) { // Multi wank array (which cannot include jagged arrays)
                int[] dim = new int[ary.Rank];
                for (int i = 0; i < ary.Rank; i++) {
                    dim[i] = ary.GetLength(i);
                    Console.WriteLine("  dim={0} Len={1}", i, dim[i]);
                    int[] accNdx = new int[ary.Rank];
                    subDUMP(name, ary, level, dim, accNdx, 0, isDumpContents, isDataType); // Start recursive dump inside
                }

            } else { // Rank <= 1
                if (isDataType) { // OBject data array: Dump can be terminated
                    if (isDumpContents) {
                        for (int i = 0; i < ary.Length; i++) {
                            Console.Write("  {0}", ary.GetValue(i));
                        }
                        Console.WriteLine();
                    }
                } else { // Mixed jagged array containing arrays => go deep inside
                    // Only elements that are arrays are followed; plain values in a jagged array
                    // are not printed.
                    for (int i = 0; i < ary.Length; i++) {
                        if (ary.GetValue(i) is Array) {
                            DUMP(name + MudIndexStr(i), (Array)ary.GetValue(i), level + 1, isDumpContents);
                        }
                    }
                }
            }
        }

        // In case of multi rank 
        private static void subDUMP(string name, Array ary, int level, int[] dim, int[] accNdx, int accDim, bool isDumpContents, bool isLastOneDim)
        {
            bool found = false;
            for (int i = 0; i < dim[accDim]; i++) {
                accNdx[accDim] = i;
                if (accDim == ary.Rank - 1) {    // ==> get value
                    if (ary.GetValue(accNdx) is Array) {
                        DUMP(name + MudIndexStr(accNdx), (Array)ary.GetValue(accNdx), level + 1, isDumpContents);
                    } else if (isLastOneDim) { // Assuming multi-rank 2 or more dim array
                        if (isDumpContents) {
                            Console.Write("  {0}", ary.GetValue(accNdx));
                            found = true;
                        }
                    }
                } else { // Same above
                    subDUMP(name, ary, level, dim, accNdx, accDim + 1, isDumpContents, isLastOneDim);
                }
            }
            if (found) {
                Console.WriteLine();
            }
        }
        public static string MudIndexStr(int ndx)
        {
            return string.Format("[{0}]", ndx);
        }
        public static string MudIndexStr(int[] ndx)
        {
            // For example, {1,2} formats as "[1,2]".
            return string.Format("[{0}]", string.Join(",", Array.ConvertAll(ndx, toStr)));
        }
        private static string toStr(int v)
        {
            return v.ToString();
        }

        #region Debug codes
        internal void DumpData(string msg)
        {
            Console.WriteLine("Dump data ({2}): dataRank={0} dataLen={1}", data.Rank, data.Length, msg);
            Console.WriteLine(" this rank={0} len={1} type={2} dim={3}", rank, length, type, dim);
            for (int i = 0; i < data.Length; i++) {
                Console.WriteLine("[{0}] {1}", i, data.GetValue(i));
            }
        }
        #endregion
    }
}

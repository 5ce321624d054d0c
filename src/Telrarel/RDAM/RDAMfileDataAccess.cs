/*
 * Opens or creates an RDAM file as a FileStream of length-prefixed records and builds the chain of
 * section blocks that make up its layout. The constructor chooses between reading and creating,
 * derives the file type from the compatibility code, and creates one of three block sets: a
 * multi-measurement header; an annotation locator, enclosure and section; or the FLS, FHS, RDS,
 * VLS and PDS chain. It then either writes the first header blocks or reads the existing ones
 * back. After that, annotation writes run at the end of the file, measurement access exists only
 * for files opened for reading, and ScanAllMeasurementInfo fills two MRM indexes once. Some block
 * positions are kept in static fields of RDAMfileDataBlock, which are cleared through ClearFPOS
 * when a file is opened and when it is disposed.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using Microsoft.Win32.SafeHandles;
using System.Reflection;

namespace Telrarel.RDAM
{
    public class RDAMfileDataAccess : VLdata_File, IDisposable
    {
        /// <summary>
        /// Static, so turning it on prints trace lines for every instance in the process.
        /// </summary>
        static public bool DEBUG = false;

        // refactoring 2010-08-13
        bool isCreate = false;
        /// <summary>
        /// Derived from the compat code by SetFtype; on read it is set only after FTV has been
        /// read.
        /// </summary>
        public RDAM_FILE_TYPE Ftype;
        public RDAM_FILE_TYPE XFtype;

        internal RDAM_FTV FTV; // once available store the top version location
        internal RDAM_FLS FLS; // location of mesInfo
        internal RDAM_FHS FHS; // location of funcInfo
        internal RDAM_RDS RDS; // start location of rawData
        internal RDAM_VLS VLS; // sizes
        internal RDAM_PDS PDS; // start location of procData, end of rawData

        internal RDAM_MMH MMH; // multi measurement

        // for annotation 
        internal RDAM_FTV XFTV; // enclosing
        internal RDAM_XAL XAL; // locator
        internal RDAM_XENC XENC; // enclosure => RDAM ERR when writing VLdat which is interpreted as ENC
        internal RDAM_XAS XAS; // annotation section (next to the doc-data class)

        public string FileName { get { return fileName; } }
        public bool IsCreate { get { return isCreate; } }

        /// <summary>
        /// Forwards to the FTV block, so it is only valid after FTV has been created in the
        /// constructor.
        /// </summary>
        public string RDAMversion { get { return FTV.RDAMversion; } internal set { FTV.RDAMversion = value; } }
        public string RDAM_DLL_Version
        {
            get
            {
                // Version of the assembly holding this class, not the version stored in the file.
                return Assembly.GetExecutingAssembly().GetName().Version.ToString();
            }
        }

        public RDAM_FILE_COMPAT RDAMcompat { get { return FTV.RDAMcompat; } internal set { FTV.RDAMcompat = value; } }

        /// <summary>
        /// Only the MULTI_RAW type counts as multi-measurement.
        /// </summary>
        public bool IsMultiMeasure { get { if (Ftype != RDAM_FILE_TYPE.RDAM_FILE_MULTI_RAW) return false; else return true; } }
        [Obsolete("Should use Measurements.Count")]
        public int CountMeasurements { get { if (!IsMultiMeasure) return 1; else return MMH.Count; } }

        /// <summary>
        /// True only when this file's own type is XML annotation.
        /// </summary>
        public bool HasXmlAnnot1 { get { if (Ftype != RDAM_FILE_TYPE.RDAM_FILE_XMLANNOT) return false; else return true; } }
        /// <summary>
        /// Also true when an enclosing FTV exists whose type is XML annotation, even if this file's
        /// own type differs.
        /// </summary>
        public bool HasXmlAnnotA { get { if (Ftype != RDAM_FILE_TYPE.RDAM_FILE_XMLANNOT) { if ((XFTV == null) || (XFtype != RDAM_FILE_TYPE.RDAM_FILE_XMLANNOT)) return false; } return true; } }
        /// <summary>
        /// Returns -1 when there is no annotation, so callers can tell a missing annotation from a
        /// real location.
        /// </summary>
        public long AnnotLocation { get { if (!HasXmlAnnotA) return -1; return XAS.Location; } }


        // ---- utility vars and Methods ----

        public MRMSampleTransitionIndex mrmSampleIndex = new MRMSampleTransitionIndex();
        public MRMSampleTransitionMethodIndex mrmSampleMethodIndex = new MRMSampleTransitionMethodIndex();
        string fileName = "";
        

        /// <summary>
        /// Its measurement access is attached only when a file is opened for reading.
        /// </summary>
        public RDAM_MeasurementCollection Measurements = new RDAM_MeasurementCollection();



        /// <summary>
        /// The main constructor; every other overload ends here.
        /// </summary>
        public RDAMfileDataAccess(string file, FileMode fmode, bool isReadOnly, RDAM_FILE_COMPAT compat, RDAM_FILE_COMPAT compatEnc)
            : base(file, fmode, isReadOnly) // it will throw exception if file does not exist
        {
            // Clears the shared static block positions first, so no positions from a previously
            // opened file are used for this one.
            RDAMfileDataBlock.ClearFPOS();

            // The base stream was already opened with the original OpenOrCreate, which made an
            // empty file if there was none. Here it is only decided whether to read an existing
            // layout or write a fresh one into the empty file.
            if (fmode == FileMode.OpenOrCreate)
            {
                // For example, an existing file of any non-zero length is read, and an empty one
                // gets a fresh layout.
                if (Length > 0)
                    fmode = FileMode.Open;
                else
                    fmode = FileMode.Create;
            }
            else if (fmode == FileMode.Append)
                throw new InvalidOperationException("Append operation is not supported for RDAM file");

            // Creating needs write access, so read-only is accepted only with Open; OpenOrCreate
            // on an empty file counts as Create and is rejected here.
            if (isReadOnly && (fmode != FileMode.Open))
                throw new ArgumentException("Inconsistent fmode and isReadOnly");

            fileName = file;

            // Created before either branch, because RDAMcompat and therefore the write and read
            // order come from it.
            FTV = new RDAM_FTV(this, compat);
            if (fmode != FileMode.Open)
            {
                if (DEBUG) Console.WriteLine("[[ {0} is Opened as WRITE Mode ]]", Path.GetFileNameWithoutExtension(file));

                // A new file needs a definite compat, since SetFtype would otherwise produce the
                // undefined type.
                if (compat == RDAM_FILE_COMPAT.RDAM_FILE_COMPAT_UNK)
                    throw new ArgumentException("compat must be specified to create RDAM file");
                // An annotation file encloses another layout, so the enclosed layout's compat is
                // needed as well.
                if ((compat == RDAM_FILE_COMPAT.RDAM_FILE_COMPAT_XA_V1) && (compatEnc == RDAM_FILE_COMPAT.RDAM_FILE_COMPAT_UNK))
                    throw new ArgumentException("compatEnc must be specified when compat is XA");

                isCreate = true;
                // The type must be set before MakeSubSections, which chooses the block set from
                // it.
                SetFtype(compat);
                MakeSubSections(compatEnc);
                // now correct actual writing location and order
                actualWrite();
                if (DEBUG) Console.WriteLine("%% calling actualWrite from FileDataAccess constructor");
            }
            else
            {
                if (DEBUG) Console.WriteLine("[[ {0} is Opened as READ Mode ]]", Path.GetFileNameWithoutExtension(file));

                // Measurement access is created only here, which is why GetMeasurement throws on
                // files that were created rather than opened.
                actualRead();
                mesAcc = new RDAM_MeasurementAccess(this);
                Measurements.mesAcc = mesAcc;
            }
        }
        /// <summary>
        /// Overloads taking a bool map true to Create and false to Open.
        /// </summary>
        public RDAMfileDataAccess(string file, bool isCreate, bool isReadOnly, RDAM_FILE_COMPAT compat, RDAM_FILE_COMPAT compatEnc)
            : this(file, (isCreate ? FileMode.Create : FileMode.Open), isReadOnly, compat, compatEnc)
        { }

        public RDAMfileDataAccess(string file, FileMode fmode, bool isReadOnly, RDAM_FILE_COMPAT compat)
            : this(file, fmode, isReadOnly, compat, RDAM_FILE_COMPAT.RDAM_FILE_COMPAT_UNK)
        { }
        public RDAMfileDataAccess(string file, bool isCreate, bool isReadOnly, RDAM_FILE_COMPAT compat)
            : this(file, (isCreate ? FileMode.Create : FileMode.Open), isReadOnly, compat, RDAM_FILE_COMPAT.RDAM_FILE_COMPAT_UNK)
        { }

        public RDAMfileDataAccess(string file, FileMode fmode, RDAM_FILE_COMPAT compat, RDAM_FILE_COMPAT compatEnc)
            : this(file, fmode, false, compat, compatEnc)
        { }
        public RDAMfileDataAccess(string file, bool isCreate, RDAM_FILE_COMPAT compat, RDAM_FILE_COMPAT compatEnc)
            : this(file, (isCreate ? FileMode.Create : FileMode.Open), false, compat, compatEnc)
        { }

        public RDAMfileDataAccess(string file, FileMode fmode, RDAM_FILE_COMPAT compat)
            : this(file, fmode, false, compat)
        { }
        public RDAMfileDataAccess(string file, bool isCreate, RDAM_FILE_COMPAT compat)
            : this(file, (isCreate ? FileMode.Create : FileMode.Open), false, compat)
        { }

        /// <summary>
        /// Open-only overloads pass UNK, because the compat is read from the file.
        /// </summary>
        public RDAMfileDataAccess(string file, bool isReadOnly)
            : this(file, FileMode.Open, isReadOnly, RDAM_FILE_COMPAT.RDAM_FILE_COMPAT_UNK) // default compat should be undefined w/ v1.10.100
        { }

        public RDAMfileDataAccess(string file)
            : this(file, FileMode.Open, RDAM_FILE_COMPAT.RDAM_FILE_COMPAT_UNK) // default compat should be undefined w/ v1.10.100
        { }
        /// <summary>
        /// These overloads always create, overwriting any existing file.
        /// </summary>
        public RDAMfileDataAccess(string file, RDAM_FILE_COMPAT compat, RDAM_FILE_COMPAT compatEnc)
            : this(file, FileMode.Create, compat, compatEnc)
        { }
        public RDAMfileDataAccess(string file, RDAM_FILE_COMPAT compat)
            : this(file, FileMode.Create, compat)
        { }
        /// <summary>
        /// The compat is derived from the requested file type.
        /// </summary>
        public RDAMfileDataAccess(string file, RDAM_FILE_TYPE ftype)
            : this(file, FileMode.Create, RDAM_Version.GetCompat(ftype))
        { }
        // ver1.5
        // When the file have XA, Make sub-sections with respective compat
        public RDAMfileDataAccess(string file, RDAM_FILE_TYPE ftype, bool hasAnnotation)
            : this(file, FileMode.Create, hasAnnotation ? RDAM_FILE_COMPAT.RDAM_FILE_COMPAT_XA_V1 : RDAM_Version.GetCompat(ftype),
                                          hasAnnotation ? RDAM_Version.GetCompat(ftype) : RDAM_FILE_COMPAT.RDAM_FILE_COMPAT_UNK)
        { } 

        public void Dispose()
        {
            if (DEBUG) Console.WriteLine("*** Disposing RDAMfileDataAccess ***");
            // The stream is closed first, then the static positions are cleared so the next file
            // starts with none.
            base.Dispose();
            RDAMfileDataBlock.ClearFPOS();
        }


        /// <summary>
        /// Set only in read mode.
        /// </summary>
        internal RDAM_MeasurementAccess mesAcc;
        /// <summary>
        /// For multi-measurement
        /// </summary>
        [Obsolete("Should use Measurement[-mesNdx]")]
        public RDAM_Measurement GetMeasurement(int mesNdx, bool skip_VLS)
        {
            // Null in write mode, so multi-measurement reads work only on files that were opened.
            if (mesAcc == null)
                throw new ApplicationException("RDAM_MeasurementAccess is not ready. It will not automatically set on Write mode.");
            else
                return mesAcc.Get(mesNdx, skip_VLS);
        }
        /// <summary>
        /// For multi-measurement
        /// </summary>
        [Obsolete("Should use Measurement[mesNdx]")]
        public RDAM_Measurement GetMeasurement(int mesNdx) { return GetMeasurement(mesNdx, false); }


        /*************** internal methods follow *****************/
        internal void SetFtype(RDAM_FILE_COMPAT compat)
        {
            // Maps each known compat code to its file type.
            switch (compat)
            {
                case RDAM_FILE_COMPAT.RDAM_FILE_COMPAT_RP_V1:
                    Ftype = RDAM_FILE_TYPE.RDAM_FILE_RAWPROC;
                    break;
                case RDAM_FILE_COMPAT.RDAM_FILE_COMPAT_AL_V1:
                    Ftype = RDAM_FILE_TYPE.RDAM_FILE_ALIGN;
                    break;
                case RDAM_FILE_COMPAT.RDAM_FILE_COMPAT_MR_V1:
                    Ftype = RDAM_FILE_TYPE.RDAM_FILE_MULTI_RAW;
                    break;
                case RDAM_FILE_COMPAT.RDAM_FILE_COMPAT_XA_V1:
                    Ftype = RDAM_FILE_TYPE.RDAM_FILE_XMLANNOT;
                    break;
                default: // ready for auto compat
                    Ftype = RDAM_FILE_TYPE.RDAM_FILE_UNDEF;
                    break;
            }
        }
        /// <summary>
        /// Builds exactly one block set from the file type, checked in order: multi-measurement,
        /// then annotation, then the plain layout.
        /// </summary>
        internal void MakeSubSections(RDAM_FILE_COMPAT compatEnc)
        {
            if (IsMultiMeasure)
            {
                // A multi-measurement file needs only its header block here.
                MMH = new RDAM_MMH(this, FTV);
                return;
            }
            if (HasXmlAnnot1)
            {
                // Each annotation block is given the one before it: locator after FTV, enclosure
                // after locator, annotation section after enclosure.
                XAL = new RDAM_XAL(this, FTV);
                XENC = new RDAM_XENC(this, XAL, FTV, compatEnc);
                XAS = new RDAM_XAS(this, XENC);
                return;
            }
            // Each block is given its predecessor, so the order of construction is the chain
            // order: FTV, FLS, FHS, RDS, VLS, PDS.
            FLS = new RDAM_FLS(this, FTV);
            FHS = new RDAM_FHS(this, FLS);
            VLS = new RDAM_VLS(this);
            RDS = new RDAM_RDS(this, FHS, VLS);
            PDS = new RDAM_PDS(this, VLS);
        }
        // for internal call by other constructor
        internal void MakeSubSections()
        {
            // Used on read, where no enclosed compat is known yet.
            MakeSubSections(RDAM_FILE_COMPAT.RDAM_FILE_COMPAT_UNK);
        }
        /// <summary>
        /// Writes only the leading header blocks at creation; the raw-data section and the blocks
        /// after it are written later through their own calls.
        /// </summary>
        internal void actualWrite()
        {
            switch (RDAMcompat)
            {
                case RDAM_FILE_COMPAT.RDAM_FILE_COMPAT_RP_V1:
                    FTV.Write();
                    FLS.Write();
                    break;
                case RDAM_FILE_COMPAT.RDAM_FILE_COMPAT_MR_V1:
                    FTV.Write();
                    MMH.Write();
                    break;
                case RDAM_FILE_COMPAT.RDAM_FILE_COMPAT_XA_V1:
                    throw new InvalidOperationException("internal error, this part should no longer be passed");
                case RDAM_FILE_COMPAT.RDAM_FILE_COMPAT_AL_V1:
                    throw new NotImplementedException("RDAM_FILE_COMPAT_AL_V1 is not implemented yet");
                default:
                    throw new NotSupportedException("Unsupported File Compatibility");
            }
        }
        internal void actualRead()
        {
            // FTV must be read first, because the compat it holds decides the type and thus which
            // blocks are built.
            FTV.Read();
            SetFtype(RDAMcompat);
            MakeSubSections();
            if (DEBUG) Console.WriteLine(">actualRead compat={0} pos={1}", RDAMcompat, Position);
            // The annotation path is taken only when all three annotation blocks exist; otherwise
            // the file is read by its compat.
            if (XFTV != null && XENC != null && XAS != null)
            {
                XAL.ReadUpdate(XENC, XAS);
            }
            else
            {
                if (DEBUG) Console.WriteLine(">actualRead REALLY read compat={0}", RDAMcompat);
                switch (RDAMcompat)
                {
                    case RDAM_FILE_COMPAT.RDAM_FILE_COMPAT_RP_V1:
                        // FLS is read first and is given the RDS, VLS and PDS blocks, and only
                        // then is the VLS read.
                        FLS.ReadUpdate(RDS, VLS, PDS);
                        VLS.Read();
                        break;
                    case RDAM_FILE_COMPAT.RDAM_FILE_COMPAT_MR_V1:
                        MMH.Read();
                        break;
                    case RDAM_FILE_COMPAT.RDAM_FILE_COMPAT_XA_V1:
                        throw new InvalidOperationException("internal error, this part should no longer be passed");
                    case RDAM_FILE_COMPAT.RDAM_FILE_COMPAT_AL_V1:
                        throw new NotImplementedException("RDAM_FILE_COMPAT_AL_V1 is not implemented yet");
                    default:
                        throw new NotSupportedException("Unsupported File Compatibility");
                }
            }
        }

        // ---- strictly MultiMeasurement
        public static void CreateMultiMeasurementFile(string file)
        {
            // Creates an empty multi-measurement file and closes it at once.
            using (RDAMfileDataAccess acc = new RDAMfileDataAccess(file, RDAM_FILE_TYPE.RDAM_FILE_MULTI_RAW))
            { }
        }

        // ver1.5
        [Obsolete("use CreateMultiMesAnnotFile()")]
        public static void CreateMultiMeasurementFile(string file, bool hasAnnotation)
        {
            using (RDAMfileDataAccess acc = new RDAMfileDataAccess(file, RDAM_FILE_TYPE.RDAM_FILE_MULTI_RAW, hasAnnotation))
            { }
        }

        // ver1.5
        public static bool IsRDAM_MultiMeasure(string file)
        {
            if (file == null || file == "") return false;
            // Opens the file for reading, so a missing or invalid file throws rather than
            // returning false.
            RDAMfileDataAccess tmp = new RDAMfileDataAccess(file);
            if (tmp == null) return false;
            bool ret = tmp.IsMultiMeasure;
            tmp.Dispose();
            return ret;
        }

        public static void CreateMultiMesAnnotFile(string file)
        {
            // Creates an annotation file that encloses a multi-measurement layout and writes a
            // DummyAnnotation object into it.
            using (RDAMfileDataAccess acc = new RDAMfileDataAccess(file, true, RDAM_FILE_COMPAT.RDAM_FILE_COMPAT_XA_V1, RDAM_FILE_COMPAT.RDAM_FILE_COMPAT_MR_V1))
            {
                acc.WriteAnnotation(new DummyAnnotation());
            }
        }

        // ---- XmlAnnotation
        public void WriteXAL()
        {
            // Needs annotation support, checked on either the file's own type or the enclosing
            // one.
            if (!HasXmlAnnotA) throw new InvalidOperationException("RDAM type is incompatible with Annotation");
            XAL.Write();
        }
        public void WriteAnnotation(string header, object obj, bool isBinary)
        {
            if (!HasXmlAnnotA) throw new InvalidOperationException("RDAM type is incompatible with Annotation");
            if (DEBUG) Console.WriteLine("WriteAnnot OLD fpos XAL={0} XENC={1} XAS={2}", XAL.Fpos, XENC.Fpos, XAS.Fpos);
            // Moves to the end of the file before writing, so the enclosure terminator, locator
            // and annotation section are written from there.
            this.Seek(0, SeekOrigin.End);
            XENC.WriteTerm();
            XAL.Write();
            XAS.Write(header, obj, isBinary);
            if (DEBUG) Console.WriteLine("WriteAnnot NEW fpos XAL={0} XENC={1} XAS={2}", XAL.Fpos, XENC.Fpos, XAS.Fpos);
        }
        /// <summary>
        /// When isBinary is omitted, the format already recorded in XAS is used.
        /// </summary>
        public void WriteAnnotation(string header, object obj) { WriteAnnotation(header, obj, XAS.IsBinary); }
        [Obsolete("Use WriteAnnotation with header argument")]
        public void WriteAnnotation(object obj, bool isBinary) { WriteAnnotation(null, obj, isBinary); }
        [Obsolete("Use WriteAnnotation with header argument")]
        public void WriteAnnotation(object obj) { WriteAnnotation(null, obj, XAS.IsBinary); }

        public void WriteAnnotImageWhole(AnnotationImageWithName annotationImageWithName)
        {
            if (!HasXmlAnnotA) throw new InvalidOperationException("RDAM type is incompatible with Annotation");
            if (DEBUG) Console.WriteLine("WriteAnnotImg OLD fpos XAL={0} XENC={1} XAS={2}", XAL.Fpos, XENC.Fpos, XAS.Fpos);
            this.Seek(0, SeekOrigin.End);
            XENC.WriteTerm();
            XAL.Write();
            XAS.WriteImageWhole(annotationImageWithName);
            if (DEBUG) Console.WriteLine("WriteAnnotImg NEW fpos XAL={0} XENC={1} XAS={2}", XAL.Fpos, XENC.Fpos, XAS.Fpos);
        }
        [Obsolete("Use WriteAnnotImageWhole", true)]
        public void WriteAnnotImage(byte[] img) { }
        /// <summary>
        /// Rewrites only the annotation section, without moving to the end of the file or rewriting
        /// the locator and enclosure.
        /// </summary>
        public void UpdateAnnotation(string header, object obj, bool isBinary)
        {
            if (!HasXmlAnnotA) throw new InvalidOperationException("RDAM type is incompatible with Annotation");
            XAS.Write(header, obj, isBinary);   // this operation should be superfast, since only XAS section will be rewritten, the write position management might be tricky.
        }
        public void UpdateAnnotation(string header, object obj) { UpdateAnnotation(header, obj, XAS.IsBinary); }
        [Obsolete("Use UpdateAnnotation with header argument")]
        public void UpdateAnnotation(object obj, bool isBinary) { UpdateAnnotation(null, obj, isBinary); }
        [Obsolete("Use UpdateAnnotation with header argument")]
        public void UpdateAnnotation(object obj) { UpdateAnnotation(null, obj, XAS.IsBinary); }
        [Obsolete("Use WriteImageWhole", true)]
        public void UpdateAnnotImage(byte[] img) { }

        public void UpdateAnnotImageWhole(AnnotationImageWithName annotationImageWithName)
        {
            if (!HasXmlAnnotA) throw new InvalidOperationException("RDAM type is incompatible with Annotation");
            XAS.WriteImageWhole(annotationImageWithName);   // this operation should be superfast, since only XAS section will be rewritten, the write position management might be tricky.
        }


        // read
        public string TryToReadAnnotationHeader()
        {
            if (!HasXmlAnnotA) throw new InvalidOperationException("RDAM type is incompatible with Annotation");
            return XAS.TryToReadHeader();
        }
        public object ReadAnnotation(Type objType, bool isBinary)
        {
            if (!HasXmlAnnotA) throw new InvalidOperationException("RDAM type is incompatible with Annotation");
            return XAS.Read(objType, isBinary);
        }
        /// <summary>
        /// Checks only that XAS exists; the overload it calls then also checks HasXmlAnnotA.
        /// </summary>
        public object ReadAnnotation(Type objType)
        {
            if (XAS == null) throw new InvalidOperationException("This RDAM does not have XAS");
            return ReadAnnotation(objType, XAS.IsBinary);
        }

        public AnnotationImageWithName ReadAnnotImageWhole()
        {
            if (!HasXmlAnnotA) throw new InvalidOperationException("RDAM type is incompatible with Annotation");
            return XAS.ReadImageWhole();
        }
        [Obsolete("Use ReadAnnotImageWhole", true)]
        public byte[] ReadAnnotImage() { return null; }


        /// <summary>
        /// Fills the MRM sample and method indexes from every function of every measurement.
        /// </summary>
        public void ScanAllMeasurementInfo()
        {
            // if mrmsample is once made, assume all scan has been done
            if (mrmSampleIndex.isReady) return;

            // A new access object is used here, so this works in write mode too, where mesAcc is
            // null.
            RDAM_MeasurementAccess acc = new RDAM_MeasurementAccess(this);
            if (acc.IsMultiMeasure)
            {
                // Measurements are numbered from 0, and a single-measurement file is entered as
                // measurement 0.
                for (int i = 0; i < acc.CountMeasurements; i++)
                {
                    scanMeasurementFuncInfo(acc.Get(i), i);
                }
            }
            else
            {
                scanMeasurementFuncInfo(acc.Measurement, 0);
            }
            // Both indexes are marked ready together, though only the first is checked on entry.
            mrmSampleIndex.isReady = true;
            mrmSampleMethodIndex.isReady = true;
        }
        private void scanMeasurementFuncInfo(RDAM_Measurement mes, int numMes)
        {
            RDAM_FunctionElem funcE;
            for (int i = 0; i < mes.FunctionCount; i++)
            {
                // Function indexes run from 0 to FunctionCount - 1 and are stored together with
                // the measurement index.
                funcE = (RDAM_FunctionElem)mes.GetFunction(i);
                parseFuncInfo(funcE, mes, i, numMes);
            }
        }
        private void parseFuncInfo(RDAM_FunctionElem fe, RDAM_Measurement mes, int numFunc, int numMes)
        {
            // Both indexes take the measurement's note and the function's description; the method
            // index also gets the acquisition method.
            mrmSampleIndex.Add(numMes, numFunc, mes.Header._Note, fe.Description);
            mrmSampleMethodIndex.Add(numMes, numFunc, mes.Header._Note, fe.Description, mes.Header.AcquisitionMethod);
        }

        /// <summary>
        /// Win32 call that moves the end of the file to the handle's current position.
        /// </summary>
        [DllImport("kernel32.dll", CharSet = CharSet.Auto, SetLastError = true)]
        static extern bool SetEndOfFile(SafeFileHandle hFile);

        public void WriteEndOfFile()
        {
            // Converts the last Win32 error into a .NET exception if truncation fails.
            if (!SetEndOfFile(this.SafeFileHandle)) Marshal.ThrowExceptionForHR(Marshal.GetHRForLastWin32Error());
        }

        /// <summary>
        /// For debugging
        /// </summary>
        /// <returns>Requested data</returns>
        public object GetInternalData(string block, string key)
        {
            // Unknown block names and blocks that are absent both return null; FTV is the one
            // block always present.
            switch (block)
            {
                case "FTV": return FTV.GetInternalData(key);
                case "FLS": if (FLS != null) return FLS.GetInternalData(key); break;
                case "FHS": if (FHS != null) return FHS.GetInternalData(key); break;
                case "VLS": if (VLS != null) return VLS.GetInternalData(key); break;
                case "RDS": if (RDS != null) return RDS.GetInternalData(key); break;
                case "PDS": if (PDS != null) return PDS.GetInternalData(key); break;
                case "MMH": if (MMH != null) return MMH.GetInternalData(key); break;
                case "XAS": if (XAS != null) return XAS.GetInternalData(key); break;
                default: return null;
            }
            return null;
        }


        /// <summary>
        /// Prints FTV, then the blocks of the file's layout; multi-measurement files print FTV
        /// only.
        /// </summary>
        public void Dump()
        {
            Console.WriteLine("///// Dump of RDAM file {0} /////", fileName);
            FTV.Dump();
            if (IsMultiMeasure)
            { }
            else if (HasXmlAnnot1)
            {
                XAL.Dump();
                XENC.Dump();
                XAS.Dump();
            }
            else
            {
                FLS.Dump();
                FHS.Dump();
                RDS.Dump();
                VLS.Dump();
                PDS.Dump();
            }
        }

    }
}

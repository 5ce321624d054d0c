/*
 * Declares the enums used to describe file contents and processing, plus the contract for an open
 * file. That contract exposes measurements, path, compatibility and version strings, and
 * annotation write, update and read methods. It extends IDisposable, so implementations must
 * release their resources in Dispose.
 */
using System;
using Telrarel.RDAM;

namespace Zenronex.Files {
    public enum ABFMsLevel {
        NoSelection = 0,
        MS1Only = 1,
    }

    /// <summary>
    /// The flag bits combine: Both equals Positive | Negative (1 | 2 = 3). NC is zero and carries
    /// no bit, so test for it by equality rather than HasFlag.
    /// </summary>
    [Flags()]
    public enum ABFMsPolarity {
        NC = 0,
        Positive = 1,
        Negative = 2,
        Both = 3
    }

    /// <summary>
    /// The type is stored as a byte, so every value must stay within 0–255. The analog subtypes
    /// 31–34 sit directly after Analog at 30.
    /// </summary>
    public enum ABFFunctionTypes : byte {
        Undef = 0,          // AIA Undefined type
        MS = 10,        // MS
        MS_Reference = 15,        // MS Reference
        PDA = 20,        // PDA
        Analog = 30,        // Analog

        AnalogIR = 31,        // Analog IR
        AnalogVL = 32,        // Analog VL
        AnalogUV = 33,       // Analog UV
        AnalogCCAD = 34,      // Analog ClassCAD
        Other = 99,
    }

    /// <summary>
    /// The stages are implicitly numbered 0 to 5 in declared order. Inserting a stage renumbers
    /// every stage after it.
    /// </summary>
    public enum ABFProcessProgressStage {
        NA,
        Started,
        Preparation,
        InProgress,
        PostProcess,
        Completed
    }

    public enum CutoffValueType {
        ND,
        Absolute,
        Relative,
    }

    /// <summary>
    /// Public interfaces for ABF file
    /// </summary>
    public interface IABFFile : IDisposable {

        ABFMeasurementCollection Measurements { get; }

        /// <summary>
        /// Path of ABF file
        /// </summary>
        string FilePath { get; }

        RDAM_FILE_COMPAT FileCompatibility { get; }

        string FileVersion { get; }

        string DllVersion { get; }

        void WriteAnnotation(object obj, bool isBinary);

        void WriteAnnotation(object obj);

        void UpdateAnnotation(object obj, bool isBinary);

        void UpdateAnnotation(object obj);

        /// <summary>
        /// The result is typed as object, so the caller must cast it to the type it passed in.
        /// </summary>
        object ReadAnnotation(Type objectType, bool isBinary);

        object ReadAnnotation(Type objectType);

        void ScanAllMeasurementInfo();
    }
}

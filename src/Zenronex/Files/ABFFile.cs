using System;
using Telrarel.RDAM;

namespace Zenronex.Files
{
    /// <summary>
    /// An ABF file opened through IABFFile, over RDAMfileDataAccess.
    /// </summary>
    public class ABFFile : IABFFile
    {
        private RDAMfileDataAccess rdam;

        /// <summary>opens an existing file</summary>
        /// <param name="filePath">path of the file</param>
        public ABFFile(string filePath)
        {
            rdam = new RDAMfileDataAccess(filePath);
            Measurements = (ABFMeasurementCollection)rdam.Measurements;
        }

        public ABFMeasurementCollection Measurements { get; private set; }
        public string FilePath { get { return rdam.FileName; } }
        public RDAM_FILE_COMPAT FileCompatibility { get { return rdam.RDAMcompat; } }
        public string FileVersion { get { return rdam.RDAMversion; } }
        public string DllVersion { get { return rdam.RDAM_DLL_Version; } }

        public void WriteAnnotation(object obj, bool isBinary) { rdam.WriteAnnotation(obj, isBinary); }
        public void WriteAnnotation(object obj) { rdam.WriteAnnotation(obj); }
        public void UpdateAnnotation(object obj, bool isBinary) { rdam.UpdateAnnotation(obj, isBinary); }
        public void UpdateAnnotation(object obj) { rdam.UpdateAnnotation(obj); }
        public object ReadAnnotation(Type objectType, bool isBinary) { return rdam.ReadAnnotation(objectType, isBinary); }
        public object ReadAnnotation(Type objectType) { return rdam.ReadAnnotation(objectType); }
        public void ScanAllMeasurementInfo() { rdam.ScanAllMeasurementInfo(); }

        public void Dispose()
        {
            rdam.Dispose();
        }
    }

    /// <summary>Definition of collection of Measurements for ABF interface (Read-Only)</summary>
    public class ABFMeasurementCollection
    {
        private RDAM_MeasurementCollection rdamMeasurements;

        /// <summary>cast operator for RDAM_MeasurementCollection</summary>
        public static explicit operator ABFMeasurementCollection(RDAM_MeasurementCollection measurements)
        {
            return new ABFMeasurementCollection() { rdamMeasurements = measurements };
        }
        /// <summary>get the number of measurements</summary>
        public int Count { get { return rdamMeasurements.Count; } }
        /// <summary>item to access each measurement</summary>
        public RDAM_Measurement this[int n] { get { return rdamMeasurements[n]; } }
    }

    /// <summary>A retention-time range in minutes</summary>
    public class RtRange
    {
        public double Min { get; set; }
        public double Max { get; set; }

        public RtRange(double min, double max) { Min = min; Max = max; }

        /// <summary>cast operator for RT_RANGE; null stays null</summary>
        public static explicit operator RT_RANGE(RtRange rng)
        {
            return rng == null ? null : new RT_RANGE(rng.Min, rng.Max);
        }
    }

    /// <summary>An m/z range</summary>
    public class MzRange
    {
        public double Min { get; set; }
        public double Max { get; set; }

        public MzRange(double min, double max) { Min = min; Max = max; }

        /// <summary>cast operator for MZ_RANGE; null stays null</summary>
        public static explicit operator MZ_RANGE(MzRange rng)
        {
            return rng == null ? null : new MZ_RANGE(rng.Min, rng.Max);
        }
    }

    /// <summary>
    /// An intensity cutoff: an absolute value, a relative one in [0,1] of the strongest intensity
    /// in the same ranges (found above additionalAbsoluteCutoff), or none (ND).
    /// </summary>
    public class IntensityCutoff
    {
        public CutoffValueType Type { get; set; }
        public double Value { get; set; }
        public double additionalAbsoluteCutoff;
    }
}
